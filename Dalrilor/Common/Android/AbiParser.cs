using System;
using Dalrilor.Primitives;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Reads Android ABI names (the folder names under <c>lib/</c> of a package, such as
    /// <c>armeabi-v7a</c>).
    /// </summary>
    public static class AbiParser
    {
        /// <summary>
        /// Gets the processor type an ABI name stands for.
        /// </summary>
        /// <param name="abi">
        /// The ABI name, such as <c>arm64-v8a</c>.
        /// </param>
        /// <returns>
        /// The processor type, or <see cref="CpuType.Unknown"/> for an ABI this type does not know
        /// (such as <c>mips</c>).
        /// </returns>
        public static CpuType Parse(string abi)
        {
            if (abi == null)
            {
                throw new ArgumentNullException(nameof(abi));
            }

            switch (abi.Trim().ToLowerInvariant())
            {
                case "armeabi":
                    return CpuType.ARM32v5TEJ;
                case "armeabi-v7a":
                    return CpuType.ARM32v7;
                case "arm64-v8a":
                    return CpuType.ARM64;
                case "x86":
                    return CpuType.x86_32;
                case "x86_64":
                    return CpuType.x86_64;
                default:
                    return CpuType.Unknown;
            }
        }

        /// <summary>
        /// Gets the processors that can run code built for the given processor types: newer ARM
        /// processors run older ARM code, and 64-bit x86 processors run 32-bit x86 code.
        /// </summary>
        /// <param name="cpuType">
        /// The processor types the code is built for.
        /// </param>
        /// <returns>
        /// The processors that can run the code.
        /// </returns>
        public static CpuType ExpandApplicationAbi(CpuType cpuType)
        {
            CpuType result = cpuType;

            if ((cpuType & CpuType.ARM32v5TEJ) == CpuType.ARM32v5TEJ)
            {
                result |= CpuType.ARM32v7 | CpuType.ARM64;
            }

            if ((cpuType & CpuType.ARM32v7) == CpuType.ARM32v7)
            {
                result |= CpuType.ARM64;
            }

            if ((cpuType & CpuType.x86_32) == CpuType.x86_32)
            {
                result |= CpuType.x86_64;
            }

            return result;
        }

        /// <summary>
        /// Gets the processor types whose code a processor can run: 64-bit ARM processors run
        /// 32-bit ARM code, ARMv7 processors run ARMv5 code, and 64-bit x86 processors run 32-bit
        /// x86 code.
        /// </summary>
        /// <param name="cpuType">
        /// The processor types of the device.
        /// </param>
        /// <returns>
        /// The processor types whose code the device can run.
        /// </returns>
        public static CpuType ExpandProcessorAbi(CpuType cpuType)
        {
            CpuType result = cpuType;

            if ((cpuType & CpuType.ARM64) == CpuType.ARM64)
            {
                result |= CpuType.ARM32v7 | CpuType.ARM32v5TEJ;
            }

            if ((cpuType & CpuType.ARM32v7) == CpuType.ARM32v7)
            {
                result |= CpuType.ARM32v5TEJ;
            }

            if ((cpuType & CpuType.x86_64) == CpuType.x86_64)
            {
                result |= CpuType.x86_32;
            }

            return result;
        }
    }
}
