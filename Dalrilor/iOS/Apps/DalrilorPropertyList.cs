using System;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Provides access to the contents of a Dalrilor.plist file.
    /// </summary>
    public class DalrilorPropertyList : PropertyList
    {
        /// <summary>
        /// This single-argument constructor creates a read-only instance, so every setter below
        /// throws.
        /// </summary>
        public DalrilorPropertyList(System.IO.Stream stream) : base(stream) { }
        public DalrilorPropertyList(System.IO.Stream stream, bool readOnly) : base(stream, readOnly) { }
        public DalrilorPropertyList(Claunia.PropertyList.NSDictionary dict, bool readOnly) : base(dict, readOnly) { }

        public Guid ProvisioningProfileId
        {
            get
            {
                // Stored as a string. An absent key reads as Guid.Empty, and a malformed value
                // makes the Guid constructor throw FormatException.
                var id = this.GetString("DalrilorProvisioningProfileId");

                if (id == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(id);
                }
            }

            set
            {
                // Written in the default "D" format. Guid.Empty is stored as its string rather
                // than removing the key, and reads back as Guid.Empty.
                this.SetString("DalrilorProvisioningProfileId", value.ToString());
            }
        }

        public Guid TestPackageBuild
        {
            get
            {
                var id = this.GetString("DalrilorTestPackageBuild");

                if (id == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(id);
                }
            }

            set
            {
                this.SetString("DalrilorTestPackageBuild", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether video recording should be prestarted or not.
        /// </summary>
        public bool RecordingPrestart
        {
            get
            {
                // An absent key reads as false, the same as a stored false.
                var value = this.GetNullableBoolean("DalrilorRecordingPrestart");
                return value ?? false;
            }

            set
            {
                // A bool argument always converts to a non-null value, so the setter always writes
                // the key and never removes it.
                this.SetNullableBoolean("DalrilorRecordingPrestart", value);
            }
        }

        /// <summary>
        /// Gets or sets the Git commit hash of the version of the Dalrilor.dylib file that's bundled
        /// with this test package.
        /// </summary>
        public string DylibCommitHash
        {
            get
            {
                return this.GetString("DalrilorDylibCommitHash");
            }

            set
            {
                // Null removes the key.
                this.SetString("DalrilorDylibCommitHash", value);
            }
        }
    }
}
