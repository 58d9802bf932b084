/*
 * Holds an Android app's numeric version code and version name as a value, so two instances
 * compare equal, and hash alike, when both fields match.
 */
namespace Dalrilor.Runtime.Android
{
    public class AndroidApplicationVersion : IApplicationVersion
    {
        public AndroidApplicationVersion()
        {
        }

        public AndroidApplicationVersion(int versionCode, string versionName)
        {
            VersionCode = versionCode;
            VersionName = versionName;
        }

        public int VersionCode { get; set; }

        public string VersionName { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is AndroidApplicationVersion)
            {
                var other = obj as AndroidApplicationVersion;
                // string.Equals treats two null names as equal, so versions with the same code and
                // no name still match.
                return string.Equals(other.VersionName, this.VersionName) && other.VersionCode == this.VersionCode;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // For example, code 5 with a null name hashes to 5 + 31 * 0 = 5.
            return this.VersionCode + 31 * (this.VersionName == null ? 0 : this.VersionName.GetHashCode());
        }
    }
}
