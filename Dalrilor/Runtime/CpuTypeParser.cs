/*
 * Maps a processor model name, or an ABI string, to a CpuType. The static constructor fills a
 * case-insensitive table of known model names once. ParseProcessorName compacts the incoming name
 * by dropping spaces, hyphens and any parenthesised suffix, then looks it up in that table, while
 * ParseAbi hands the ABI string straight to AbiParser.
 */
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Parses a processor type. See https://en.wikipedia.org/wiki/List_of_ARM_microarchitectures,
    /// https://developer.android.com/ndk/guides/abis.html#v7a
    /// </summary>
    public static class CpuTypeParser
    {
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "cortexa9" and "CortexA9" are the same entry;
        /// keys are stored in the compacted form that ParseProcessorName produces, with no spaces
        /// or hyphens.
        /// </summary>
        private static Dictionary<string, CpuType> processors = new Dictionary<string, CpuType>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once before the class is first used and is the only writer of the table.
        /// Dictionary.Add throws on a duplicate key, judged case-insensitively here, so a new name
        /// differing from an existing one only by case would make the type initializer fail and
        /// every later call into this class throw.
        /// </summary>
        static CpuTypeParser()
        {
            processors.Add("ARMv6", CpuType.ARM);

            // Apple processors
            processors.Add("AppleA5", CpuType.ARMv7);
            processors.Add("AppleA6", CpuType.ARMv7);
            processors.Add("AppleA7", CpuType.ARM64);
            processors.Add("AppleA8", CpuType.ARM64);
            processors.Add("AppleA8X", CpuType.ARM64);

            // ARM processors
            // See https://en.wikipedia.org/wiki/Comparison_of_ARM_processors#MMU-less_.28Cortex-M.29
            processors.Add("BCM23550", CpuType.ARMv7);

            // ARMv7
            processors.Add("HisilicomK3V2", CpuType.ARMv7);
            processors.Add("Krait", CpuType.ARMv7);
            processors.Add("S4Pro", CpuType.ARMv7);
            processors.Add("Scorpion", CpuType.ARMv7);
            processors.Add("U8500", CpuType.ARMv7);

            // ARM Cortex
            processors.Add("CortexA15", CpuType.ARMv7);
            processors.Add("CortexA5", CpuType.ARMv7);
            processors.Add("CortexA7", CpuType.ARMv7);
            processors.Add("CortexA8", CpuType.ARMv7);
            processors.Add("CortexA9", CpuType.ARMv7);

            // Exynos
            processors.Add("S5PC110", CpuType.ARMv7);
            processors.Add("Exynos4210", CpuType.ARMv7);
            processors.Add("Exynos4412", CpuType.ARMv7);
            processors.Add("Exynos5", CpuType.ARMv7);
            processors.Add("Exynos5Octa5422", CpuType.ARMv7);
            processors.Add("Exynos7Octa7420", CpuType.ARM64);

            // Qualcomm
            processors.Add("MSM7225", CpuType.ARMv7);
            processors.Add("MSM7230", CpuType.ARMv7);
            processors.Add("MSM8226", CpuType.ARMv7);
            processors.Add("MSM8230", CpuType.ARMv7);
            processors.Add("MSM8255", CpuType.ARMv7);
            processors.Add("MSM8260", CpuType.ARMv7);
            processors.Add("MSM8655T", CpuType.ARMv7);
            processors.Add("MSM8660", CpuType.ARMv7);
            processors.Add("MSM8926", CpuType.ARMv7);
            processors.Add("MSM8928", CpuType.ARMv7);
            processors.Add("MSM8930", CpuType.ARMv7);
            processors.Add("MSM8960", CpuType.ARMv7);
            processors.Add("MSM8974", CpuType.ARMv7);
            processors.Add("MSM8974AC", CpuType.ARMv7);
            processors.Add("MSM8974AB", CpuType.ARMv7);
            processors.Add("MSM8660A", CpuType.ARMv7);
            processors.Add("MSM7225AA", CpuType.ARMv7);
            processors.Add("MSM7225A", CpuType.ARMv7);
            processors.Add("MSM8260A", CpuType.ARMv7);
            processors.Add("MSM7627T", CpuType.ARMv7);
            processors.Add("MSM8916", CpuType.ARM64);

            // Qualcomm Snapdragon
            processors.Add("Snapdragon400", CpuType.ARMv7);
            processors.Add("Snapdragon800", CpuType.ARMv7);

            // Qualcomm APQ
            processors.Add("APQ8060", CpuType.ARMv7);
            processors.Add("APQ8064", CpuType.ARMv7);
            processors.Add("APQ8064T", CpuType.ARMv7);
            processors.Add("APQ8084", CpuType.ARMv7);
            processors.Add("APQ8074", CpuType.ARMv7);
            // Several parts appear under more than one key, with and without a vendor prefix,
            // because lookup is exact after compaction: "Qualcomm APQ8064" becomes
            // "QualcommAPQ8064", which does not match "APQ8064".
            processors.Add("QualcommAPQ8064", CpuType.ARMv7);

            // Qualcomm Krait
            processors.Add("Krait400", CpuType.ARMv7);

            // MediaTek
            processors.Add("MT6577T", CpuType.ARMv7);
            processors.Add("MT6589T", CpuType.ARMv7);
            processors.Add("MT8135", CpuType.ARMv7);
            processors.Add("MTK6577T", CpuType.ARMv7);
            processors.Add("MTK6589", CpuType.ARMv7);
            processors.Add("MT6577", CpuType.ARMv7);

            // Nvidia
            processors.Add("Tegra250", CpuType.ARMv7);
            processors.Add("Tegra3", CpuType.ARMv7);
            processors.Add("Tegra3AP37", CpuType.ARMv7);
            processors.Add("TegraK1", CpuType.ARMv7);
            processors.Add("NvidiaTegra3", CpuType.ARMv7);

            // Texas Instruments
            processors.Add("OMAP3630", CpuType.ARMv7);
            processors.Add("OMAP4", CpuType.ARMv7);
            processors.Add("OMAP4430", CpuType.ARMv7);
            processors.Add("OMAP4460", CpuType.ARMv7);

            // PowerVR
            processors.Add("VRSGX544", CpuType.ARMv7);
            processors.Add("PowerVRSGX544", CpuType.ARMv7);

            // Intel
            processors.Add("AtomZ3580", CpuType.x86);
        }

        /// <summary>
        /// Delegates entirely to AbiParser; the name table plays no part in this path.
        /// </summary>
        public static CpuType ParseAbi(string abi)
        {
            return AbiParser.Parse(abi);
        }

        /// <summary>
        /// Returns CpuType.Unknown rather than throwing for any name not in the table; only a null
        /// name throws.
        /// </summary>
        public static CpuType ParseProcessorName(string processorName)
        {
            if (processorName == null)
            {
                throw new ArgumentNullException(nameof(processorName));
            }

            string name = processorName;
            // Only space and hyphen characters are removed, so "Cortex-A9" and "Cortex A9" both
            // become "CortexA9"; tabs and other separators are kept and prevent a match.
            name = name.Replace(" ", string.Empty);
            name = name.Replace("-", string.Empty);

            // Text from the first '(' onward is cut off: "Exynos 4412 (Quad)" becomes
            // "Exynos4412(Quad)" above and then "Exynos4412". The test is > 0, so a name starting
            // with '(' is left whole and yields Unknown.
            if (name.IndexOf('(') > 0)
            {
                name = name.Split('(')[0];
            }

            // Keys.Contains resolves to the key collection's own Contains, which uses the
            // dictionary's case-insensitive comparer.
            if (!processors.Keys.Contains(name))
            {
                return CpuType.Unknown;
            }

            return processors[name];
        }
    }
}
