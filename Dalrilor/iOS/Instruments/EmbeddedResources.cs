/*
 * Loads JavaScript files compiled into this assembly and returns each one as text. Every property
 * read opens and reads its resource again, with no caching.
 */
using System.Reflection;

namespace Dalrilor.iOS.Instruments
{
    internal class EmbeddedResources
    {
        public static string Json2 => GetResourceAsString("Dalrilor.iOS.Instruments.Instruments.json2.min.js");

        public static string Log => GetResourceAsString("Dalrilor.iOS.Instruments.Instruments.log.js");

        public static string OnAlert => GetResourceAsString("Dalrilor.iOS.Instruments.Instruments.on_alert.js");

        public static string RunLoopBasic => GetResourceAsString("Dalrilor.iOS.Instruments.Instruments.run_loop_basic.js");

        /// <summary>
        /// Disposes both the reader and the stream. A name that is not embedded yields a null
        /// stream, which the StreamReader constructor rejects with ArgumentNullException.
        /// </summary>
        private static string GetResourceAsString(string name)
        {
            using (var stream = GetResource(name))
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static System.IO.Stream GetResource(string name)
        {
            var info = typeof(EmbeddedResources).GetTypeInfo();
            return info.Assembly.GetManifestResourceStream(name);
        }
    }
}
