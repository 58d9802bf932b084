/*
 * Gives typed access to an install-options property list. Each property reads or writes the
 * dictionary entry whose key is its own name, through the Int32, Boolean and String accessors of
 * the PropertyList base.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS.Instruments.Managed.StreamingZipConduit
{
    public class InstallOptions : PropertyList
    {
        /// <summary>
        /// Hands the dictionary and the readOnly flag straight to the base, which holds all the
        /// values.
        /// </summary>
        public InstallOptions(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// InvalidateOnDetach and CloseOnInvalidate go through the Int32 accessors, not the Boolean
        /// ones the other flags use, so callers set them as numbers.
        /// </summary>
        public int InvalidateOnDetach { get => this.GetInt32("InvalidateOnDetach"); set => this.SetInt32("InvalidateOnDetach", value); }

        public bool IsUserInitiated { get => this.GetBoolean("IsUserInitiated"); set => this.SetBoolean("IsUserInitiated", value); }

        public string CFBundleIdentifier { get => this.GetString("CFBundleIdentifier"); set => this.SetString("CFBundleIdentifier", value); }

        public string PackageType { get => this.GetString("PackageType"); set => this.SetString("PackageType", value); }

        public bool DisableDeltaTransfer { get => this.GetBoolean("DisableDeltaTransfer"); set => this.SetBoolean("DisableDeltaTransfer", value); }

        public bool PreferWifi { get => this.GetBoolean("PreferWifi"); set => this.SetBoolean("PreferWifi", value); }

        public int CloseOnInvalidate { get => this.GetInt32("CloseOnInvalidate"); set => this.SetInt32("CloseOnInvalidate", value); }

        public string InstallDeltaTypeKey { get => this.GetString("InstallDeltaTypeKey"); set => this.SetString("InstallDeltaTypeKey", value); }
    }
}
