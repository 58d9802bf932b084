/*
 * Holds a method entry from class data: its resolved identifier, its access flags, and the code
 * offset as read from the file.
 */
namespace Dalrilor.Common.Android.Dex
{
    public class Method
    {
        public MethodIdentifier MethodIdentifier
        {
            get;
            set;
        }

        public Common.Android.Dex.AccessFlags AccessFlags
        {
            get;
            set;
        }

        public uint CodeOffset
        {
            get;
            set;
        }
    }
}
