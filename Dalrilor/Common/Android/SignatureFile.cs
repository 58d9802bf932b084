using System.Collections.Generic;
using System.IO;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Reads Android signature information from META-INF/CERT.SF.
    /// </summary>
    public class SignatureFile
    {
        /// <summary>
        /// The NameTag which is shown in the SF file.
        /// </summary>
        private const string NameTag = "Name";

        /// <summary>
        /// The SHATag which is shown in the SF file.
        /// </summary>
        private const string SHATag = "SHA1-Digest";

        /// <summary>
        /// Gets entries will be sha digest and names
        /// </summary>
        public Dictionary<string, string> DigestEntries { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureFile"/> class.
        /// </summary>
        /// <param name="stream"> Stream that reads file. </param>
        public SignatureFile(Stream stream)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException(nameof(stream));
            }

            using (TextReader reader = new StreamReader(stream))
            {
                string currentLine;
                string currentLineName = string.Empty;
                while ((currentLine = reader.ReadLine()) != null)
                {
                    // Try to get name of digest
                    if (this.IsNameLine(currentLine))
                    {
                        currentLineName = this.GetValue(currentLine);
                    }

                    // Collect the multi part string
                    if (!this.IsShaDigestLine(currentLine) && !this.IsNameLine(currentLine) && currentLineName != string.Empty)
                    {
                        currentLineName = currentLineName + currentLine.Trim();
                    }

                    // When we meet the sha digest tag, add collected digest names and ready to collect next name
                    if (this.IsShaDigestLine(currentLine) && currentLineName != string.Empty && !this.DigestEntries.ContainsKey(currentLineName))
                    {
                        this.DigestEntries.Add(currentLineName, this.GetValue(currentLine));
                        currentLineName = string.Empty;
                    }
                }
            }
        }

        private bool IsShaDigestLine(string line)
        {
            if (line.TrimStart().StartsWith(SHATag))
            {
                return true;
            }

            return false;
        }

        private bool IsNameLine(string line)
        {
            if (line.TrimStart().StartsWith(NameTag))
            {
                return true;
            }

            return false;
        }

        private string GetValue(string line)
        {
            return line.Split(':')[1].Trim();
        }
    }
}
