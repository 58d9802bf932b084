using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dalrilor.Runtime;
using System;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.FlickMethod POST.
    /// </summary>
    public class FlickRequest : TouchRequest
    {
        /// <summary>
        /// Gets or sets the xoffset value to flick with.
        /// </summary>
        [JsonProperty("xoffset")]
        public int? XOffset { get; set; }

        /// <summary>
        /// Gets or sets the yoffset value to flick with.
        /// </summary>
        [JsonProperty("yoffset")]
        public int? YOffset { get; set; }

        /// <summary>
        /// Gets or sets the x value to flick to.
        /// </summary>
        [JsonProperty("xCoordinate")]
        public int? XCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the y value to flick to.
        /// </summary>
        [JsonProperty("yCoordinate")]
        public int? YCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the speed value to use when flicking.
        /// </summary>
        [JsonProperty("speed")]
        public int? Speed { get; set; }

        /// <summary>
        /// Gets or sets the direction value to use when flicking.
        /// </summary>
        [JsonProperty("direction")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Direction? Direction { get; set; }

        /// <summary>
        /// Gets or sets the delta value to use when flicking.
        /// </summary>
        [JsonProperty("delta")]
        public int? Delta { get; set; }

        /// <summary>
        /// Ensures that a <see cref="FlickRequest"/> is valid.
        /// </summary>
        /// <param name="request">The request to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        public static void EnsureValid(FlickRequest request, string parameterName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // The coordinate and speed checks apply only when no direction is given; a request
            // with a direction passes without them.
            if (!request.Direction.HasValue)
            {
                // A null coordinate compares as false, so a missing coordinate is not rejected;
                // only a negative one is.
                if (request.XCoordinate < 0)
                {
                    throw new ArgumentOutOfRangeException(parameterName, $"The X value {request.XCoordinate} must be positive");
                }

                // As with X, a null Y value passes and only a negative one throws.
                if (request.YCoordinate < 0)
                {
                    throw new ArgumentOutOfRangeException(parameterName, $"The Y value {request.YCoordinate} must be positive");
                }

                // A missing speed and a speed of zero are both rejected; negative speeds pass.
                if (request.Speed == null || request.Speed == 0)
                {
                    throw new ArgumentOutOfRangeException(parameterName, $"The speed value {request.Speed} must not be zero");
                }
            }
        }
    }
}
