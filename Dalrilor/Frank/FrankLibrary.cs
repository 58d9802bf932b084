/*
 * Serves a native dylib embedded in this assembly as a stream.
 */
using System.IO;
using System.Reflection;

namespace Dalrilor.Frank
{
    public class FrankLibrary
    {
        public static Stream Dylib
        {
            get
            {
                string resourceName = $"Dalrilor.Frank.libfrank.extensions.dylib";
                // Each read opens a new stream; null if no resource has this exact name.
                return typeof(FrankLibrary).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
            }
        }
    }
}
