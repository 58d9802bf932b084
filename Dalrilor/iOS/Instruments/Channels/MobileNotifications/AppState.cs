/*
 * Wraps the dictionary from one application-state notification. Each property looks up its key on
 * every read, so a missing key throws KeyNotFoundException and a value boxed as a different type
 * throws InvalidCastException only when that property is read.
 */
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Channels.MobileNotifications
{
    public class AppState
    {
        /// <summary>
        /// The dictionary is stored as given, with no null check.
        /// </summary>
        public AppState(Dictionary<string, object> dictionary)
        {
            this.Dictionary = dictionary;
        }
        public Dictionary<string, object> Dictionary { get; private set; }

        public int State => (int) this.Dictionary["state"];

        public string StateDescription => (string)this.Dictionary["state_description"];

        public string ElevatedStateDescription => (string) this.Dictionary["elevated_state_description"];

        public string DisplayID => (string) this.Dictionary["displayID"];

        /// <summary>
        /// Unboxing to long needs a value boxed as long; an int-boxed value would throw
        /// InvalidCastException.
        /// </summary>
        public long MachAbsoluteTime => (long) this.Dictionary["mach_absolute_time"];

        public string AppName => (string) this.Dictionary["appName"];

        public string ExecName => (string) this.Dictionary["execName"];

        public int ElevatedState => (int) this.Dictionary["elevated_state"];

        public string Name => (string) this.Dictionary["name"];

        public int Pid => (int) this.Dictionary["pid"];
    }
}
