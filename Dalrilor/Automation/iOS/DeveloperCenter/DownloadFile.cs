/*
 * Maps one file entry of a download from JSON and adds RemoteUri, which is computed rather than
 * deserialized. The file's format is read into a nested DownloadFileFormat object, and ToString
 * yields the file name.
 */
using Newtonsoft.Json;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DownloadFile
    {
        [JsonProperty("fileName")]
        public string FileName
        {
            get;
            set;
        }

        [JsonProperty("displayName")]
        public string DisplayName
        {
            get;
            set;
        }

        [JsonProperty("remotePath")]
        public string RemotePath
        {
            get;
            set;
        }

        /// <summary>
        /// Built anew on each read from RemotePath as a relative Uri, so a caller must combine it
        /// with a base address. A null RemotePath makes the Uri constructor throw, and absolute URI
        /// text is rejected with a UriFormatException.
        /// </summary>
        public Uri RemoteUri
        {
            get
            {
                return new Uri(this.RemotePath, UriKind.Relative);
            }
        }

        [JsonProperty("fileSize")]
        public long FileSize
        {
            get;
            set;
        }

        [JsonProperty("sortOrder")]
        public int SortOrder
        {
            get;
            set;
        }

        [JsonProperty("dateCreated")]
        public DateTime DateCreated
        {
            get;
            set;
        }

        [JsonProperty("dateModified")]
        public DateTime DateModified
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file format.
        /// </summary>
        [JsonProperty("fileFormat")]
        public DownloadFileFormat FileFormat
        {
            get;
            set;
        }

        public override string ToString()
        {
            return FileName;
        }
    }
}
