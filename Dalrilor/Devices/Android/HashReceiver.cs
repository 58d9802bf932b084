using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using System.Text.RegularExpressions;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Sends commands to a device the get MD5 hash of a specific file using the md5sum utility.
    /// </summary>
    internal class HashReceiver : InfoReceiver
    {
        /// <summary>
        /// index of md5 has parser
        /// </summary>
        private static string hashPropertyName = "MD5Hash";
        private string Path { get; set; }
        public string Hash { get => (string)GetPropertyValue(hashPropertyName); }
        public HashReceiver()
        {
            AddPropertyParser(hashPropertyName, GetMD5Hash);
        }

        /// <summary>
        /// Executes the MD5 hash code command.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="hashUtilPath">the full path + name of the hash retrieving util.</param>
        /// <param name="path">The path of the file.</param>
        public void ReceiveHash(DeviceData device, IAdbClient client, string hashUtilPath, string path)
        {
            // Set before the command runs, because GetMD5Hash reads it to find the hash in each
            // output line.
            Path = path;
            // Each ' in the path is written as '\'' inside single quotes, so the shell gets one
            // argument: it's becomes 'it'\''s'. A null path is sent as ''.
            client.ExecuteShellCommand(device, hashUtilPath + " '" + (path ?? string.Empty).Replace("'", "'\\''") + "'", this);
        }

        /// <summary>
        /// Parses the hash code and returns it
        /// </summary>
        /// <param name="line">Output of md5sum</param>
        /// <returns>The Hash, part of the output</returns>
        private string GetMD5Hash(string line)
        {
            // In md5sum output "<hash>  <path>", the group ends at the space before the path, and
            // Trim drops the other separator space. Lines without the path give null.
            string regex = string.Format("(.*) {0}", Regex.Escape(Path ?? string.Empty));
            Match m = Regex.Match(line, regex);
            if (m.Success)
            {
                return m.Groups[1].Value.Trim();
            }
            return null;
        }
    }
}
