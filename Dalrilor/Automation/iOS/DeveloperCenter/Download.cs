/*
 * Describes one downloadable item as deserialized by Newtonsoft.Json, including its categories and
 * files, which bind to DownloadCategory and DownloadFile objects. The ToString override returns
 * the item's name, so a list of downloads prints by name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class Download
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        [JsonProperty("isReleased")]
        public bool IsReleased
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a JSON null here deserializes without error. DateCreated and DateModified
        /// are non-nullable and keep their default value when their key is absent.
        /// </summary>
        [JsonProperty("datePublished")]
        public DateTime? DatePublished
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

        [JsonProperty("categories")]
        public IEnumerable<DownloadCategory> Categories
        {
            get;
            set;
        }

        [JsonProperty("files")]
        public IEnumerable<DownloadFile> Files
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
