using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents a Mobile Mate notification.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class.
        /// </summary>
        /// <param name="notificationType">
        /// The type of notification
        /// </param>
        /// <param name="data">
        /// Additional data to include in the notification.
        /// </param>
        public Notification(NotificationType notificationType, object data)
        {
            this.NotificationType = notificationType;
            // A null data value is allowed, and in that case the notification carries only its
            // type.
            this.NotificationData = data;
        }

        /// <summary>
        /// Gets or sets the type of notification to send.
        /// </summary>
        [JsonProperty("notificationType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// Gets or sets the additional data to send. If this value is <see langword="null"/>, the notification will only
        /// have a type.
        /// </summary>
        [JsonProperty("notificationData")]
        public object NotificationData { get; set; }
    }
}
