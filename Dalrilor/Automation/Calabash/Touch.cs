/*
 * Describes one touch within a gesture, serialised with snake_case names: position, offset, wait,
 * duration, release flag and an optional query.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class Touch
    {
        /// <summary>
        /// Each read builds a new instance, so a caller can change it without affecting others:
        /// position 50,50, no offset or wait, time 0.2, release true and no query.
        /// </summary>
        public static Touch Default
        {
            get
            {
                return new Touch
                {
                    X = 50,
                    Y = 50,
                    OffsetX = 0,
                    OffsetY = 0,
                    Wait = 0f,
                    Time = 0.2f,
                    Release = true,
                    Query = null,
                };
            }
        }

        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }

        [JsonProperty("offset_x")]
        public int OffsetX { get; set; }

        [JsonProperty("offset_y")]
        public int OffsetY { get; set; }

        [JsonProperty("wait")]
        public float Wait { get; set; }

        [JsonProperty("time")]
        public float Time { get; set; }

        [JsonProperty("release")]
        public bool Release { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }
    }
}
