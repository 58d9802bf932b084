using System;
using System.ComponentModel;
using System.Net;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Device as reported by the muxer. Raises events when its trust state changes.
    /// </summary>
    public class MuxerDevice : INotifyPropertyChanged, IMuxerDevice
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current device is trusted, or not.
        /// </summary>
        private bool isTrusted;

        /// <summary>
        /// Gets or sets a value indicating the way how the device is connected.
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the unique device identifier of the current device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets a value indicatin the UDID of the current device.
        /// </summary>
        public string Udid { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the current device.
        /// </summary>
        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current device is trusted, or not.
        /// </summary>
        public bool IsTrusted
        {
            get
            {
                return this.isTrusted;
            }

            set
            {
                // Events fire only on an actual change. Setting the current value again raises
                // nothing.
                if (this.isTrusted != value)
                {
                    this.isTrusted = value;
                    // Each handler is copied to a local before the null check, so a handler
                    // removed by another thread in between cannot cause a null invocation.
                    EventHandler trusted = Trusted;

                    if (trusted != null)
                    {
                        // Trusted is raised before PropertyChanged. Both fire for a change in
                        // either direction, including becoming untrusted.
                        trusted.Invoke(this, EventArgs.Empty);
                    }

                    PropertyChangedEventHandler propertyChanged = PropertyChanged;
                    if (propertyChanged != null)
                    {
                        propertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsTrusted)));
                    }
                }
            }
        }

        public event EventHandler? Trusted;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Returns a string representation of the current device.
        /// </summary>
        /// <returns>
        /// A string representation of the current device, in this case: its Udid.
        /// </returns>
        public override string ToString()
        {
            return this.Udid;
        }
    }
}
