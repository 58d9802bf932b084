using System;
using System.ComponentModel.DataAnnotations;
using Dalrilor.Common;
using Dalrilor.Runtime.Validation;

namespace Dalrilor.Runtime.UI
{
    /// <summary>
    /// Defines an Appium device targeted by the application runner.
    /// </summary>
    [Serializable]
    [AtLeastOnePropertyRequiredValidator(new string[] { "DeviceId" }, ErrorMessage = "You must specify at the Device ID.")]
    public class TargetDevice : ActiveDataObject
    {
        /// <summary>
        /// Gets or sets the device targeted by this application runner.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the LINQ expression that can be used to select the device that will be targeted.
        /// </summary>
        public string DeviceWhereCondition { get; set; }

        /// <summary>
        /// Gets or sets the LINQ expression that can be used to order the devices that can be targeted.
        /// </summary>
        public string DeviceOrderByCondition { get; set; }

        /// <summary>
        /// Gets or sets the provider of the device targeted by this application runner.
        /// </summary>
        [Required]
        public Guid? ProviderId { get; set; }

        /// <summary>
        /// Returns an <see cref="string"/> representation of this <see cref="TargetDevice"/>.
        /// </summary>
        /// <returns>
        /// The device ID.
        /// </returns>
        public override string ToString()
        {
            // The display text is just DeviceId, which is null when no device ID is set.
            return this.DeviceId;
        }
    }
}
