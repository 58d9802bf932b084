using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dalrilor.Common
{
    /// <summary>
    /// Modifies CLR methods.
    /// </summary>
    public static class ClrInjection
    {
        /// <summary>
        /// Replaces the method at the specified position by a <see cref="MethodInfo"/> instance.
        /// </summary>
        /// <param name="source">A <see cref="MethodInfo"/> which points to the source method. The contents of this method are copied to the <paramref name="dest"/> method.</param>
        /// <param name="dest">A <see cref="MethodInfo"/> which points to the destination method. The contents of the <paramref name="source"/> method are copied to this method.</param>
        public static void ReplaceMethod(MethodInfo source, MethodInfo dest)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }

            // Compares calling convention, return type and parameter types in order. Parameter
            // names are not compared.
            if (!MethodSignaturesEqual(source, dest))
            {
                throw new ArgumentException("The method signatures are not the same.", "source");
            }

            // Writes the source's compiled code address into the destination's slot, so calls to
            // dest run source's body.
            ReplaceMethod(
                GetMethodAddress(source),
                GetMethodAddressRef(dest));
        }

        /// <summary>
        /// Exchanges the code addresses in both methods' slots so each runs the other's body.
        /// </summary>
        public static unsafe void SwitchMethods(MethodInfo first, MethodInfo second)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second");
            }

            if (!MethodSignaturesEqual(first, second))
            {
                throw new ArgumentException("The method signatures are not the same.", "source");
            }

            // All four addresses are read before either write. Reading after the first write would
            // pick up the value just written.
            IntPtr firstAddress = GetMethodAddress(first);
            IntPtr firstAddressRef = GetMethodAddressRef(first);
            IntPtr secondAddress = GetMethodAddress(second);
            IntPtr secondAddressRef = GetMethodAddressRef(second);

            // The slot width follows pointer size: 8 bytes in a 64-bit process, 4 in a 32-bit one.
            if (IntPtr.Size == 8)
            {
                ulong* initRef = (ulong*)firstAddressRef.ToPointer();
                ulong* destRef = (ulong*)secondAddressRef.ToPointer();

                ulong init = (ulong)firstAddress.ToInt64();
                ulong dest = (ulong)secondAddress.ToInt64();

                *initRef = dest;
                *destRef = init;
            }
            else
            {
                uint* initRef = (uint*)firstAddressRef.ToPointer();
                uint* destRef = (uint*)secondAddressRef.ToPointer();

                uint init = (uint)firstAddress.ToInt32();
                uint dest = (uint)secondAddress.ToInt32();

                *initRef = dest;
                *destRef = init;
            }
        }

        /// <summary>
        /// Copies the address of a method to a destination.
        /// </summary>
        /// <param name="sourceAddress">A pointer to the beginning of the source memory address.</param>
        /// <param name="destAddress">A pointer to the beginning of the destination memory address.</param>
        public static unsafe void ReplaceMethod(IntPtr sourceAddress, IntPtr destAddress)
        {
            // Nothing is checked: destAddress must point to writable, pointer-sized memory.
            if (IntPtr.Size == 8)
            {
                ulong* tarRef = (ulong*)destAddress.ToPointer();
                *tarRef = (ulong)sourceAddress.ToInt64();
            }
            else
            {
                uint* tarRef = (uint*)destAddress.ToPointer();
                *tarRef = (uint)sourceAddress.ToInt32();
            }
        }

        /// <summary>
        /// Gets the address of the pointer to a method.
        /// </summary>
        /// <param name="method">The method for which to get the address.</param>
        /// <returns>A pointer to the reference to the address of <paramref name="method"/>.</returns>
        private static unsafe IntPtr GetMethodAddressRef(MethodInfo method)
        {
            // Compiles the method before its handle memory is read or written; GetMethodAddress
            // does the same.
            RuntimeHelpers.PrepareMethod(method.MethodHandle);
            // Offset is two int-sized steps, i.e. 8 bytes past the handle value, on both 32- and
            // 64-bit.
            return new IntPtr((int*)method.MethodHandle.Value.ToPointer() + 2);
        }

        /// <summary>
        /// Gets the address of a method.
        /// </summary>
        /// <param name="method">The method for which to get the address.</param>
        /// <returns>A pointer to the address of <paramref name="method"/>.</returns>
        private static IntPtr GetMethodAddress(MethodInfo method)
        {
            RuntimeHelpers.PrepareMethod(method.MethodHandle);
            return method.MethodHandle.GetFunctionPointer();
        }

        /// <summary>
        /// Checks whether two methods have the same signature.
        /// </summary>
        /// <param name="x">The first method for which to compare the signature.</param>
        /// <param name="y">The second method for which to compare the signature.</param>
        /// <returns><c>true</c> if both methods have the same signature; otherwise, <c>false</c>.</returns>
        private static bool MethodSignaturesEqual(MethodBase x, MethodBase y)
        {
            // The calling convention includes the HasThis flag, so a static method never matches
            // an instance method.
            if (x.CallingConvention != y.CallingConvention)
            {
                return false;
            }

            Type xRetType = GetMethodReturnType(x);
            Type yRetType = GetMethodReturnType(y);
            if (xRetType != yRetType)
            {
                return false;
            }

            ParameterInfo[] xParams = x.GetParameters();
            ParameterInfo[] yParams = y.GetParameters();
            if (xParams.Length != yParams.Length)
            {
                return false;
            }

            for (int i = 0; i < xParams.Length; i++)
            {
                if (xParams[i].ParameterType != yParams[i].ParameterType)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the return type of a method.
        /// </summary>
        /// <param name="method">The method for which to get the address.</param>
        /// <returns>The return type of the method.</returns>
        private static Type GetMethodReturnType(MethodBase method)
        {
            // Anything that is not a MethodInfo, such as a constructor, throws instead of
            // returning false.
            MethodInfo meth = method as MethodInfo;
            if (meth == null)
            {
                throw new ArgumentException("Unsupported MethodBase : " + method.GetType().Name, "method");
            }

            return meth.ReturnType;
        }
    }
}
