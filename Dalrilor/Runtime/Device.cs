/*
 * Keeps the descriptive properties of one device and tells listeners when they change. Each
 * notifying setter goes through Set, which stores a value and raises PropertyChanged with that
 * property's name only when the value differs from the stored one. State also raises StateChanged
 * after its PropertyChanged. ViewPort is recomputed from Resolution and DeviceRotation on every
 * read and raises no event of its own. ProviderId, UniqueId, SerialNumber and Type are plain
 * properties and raise nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Dalrilor.Primitives;
using Dalrilor.Runtime.Spy;
using Nito.AsyncEx;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A device as a device provider keeps it. Setting a property raises
    /// <see cref="PropertyChanged"/> when the value changes, and setting <see cref="State"/>
    /// raises <see cref="StateChanged"/> as well.
    /// </summary>
    public class Device : IDevice
    {
        /// <summary>
        /// The backing fields of the notifying properties; writing them directly, not through Set,
        /// would skip the events.
        /// </summary>
        private string name;
        private string manufacturer;
        private string model;
        private DeviceState state;
        private DeviceConfiguration configuration;
        private Rectangle resolution;
        private DeviceRotation deviceRotation;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc/>
        public event EventHandler StateChanged;

        /// <inheritdoc/>
        public Guid ProviderId { get; set; }

        /// <inheritdoc/>
        public string UniqueId { get; set; }

        /// <inheritdoc/>
        public string SerialNumber { get; set; }

        /// <inheritdoc/>
        public DeviceType Type { get; set; }

        /// <inheritdoc/>
        public AsyncLock Lock { get; } = new AsyncLock();

        /// <inheritdoc/>
        public string Name
        {
            get => this.name;
            set => this.Set(ref this.name, value);
        }

        /// <inheritdoc/>
        public string Manufacturer
        {
            get => this.manufacturer;
            set => this.Set(ref this.manufacturer, value);
        }

        /// <inheritdoc/>
        public string Model
        {
            get => this.model;
            set => this.Set(ref this.model, value);
        }

        /// <inheritdoc/>
        public DeviceConfiguration Configuration
        {
            get => this.configuration;
            set => this.Set(ref this.configuration, value);
        }

        /// <inheritdoc/>
        public Rectangle Resolution
        {
            get => this.resolution;
            set => this.Set(ref this.resolution, value);
        }

        /// <inheritdoc/>
        public DeviceRotation DeviceRotation
        {
            get => this.deviceRotation;
            set => this.Set(ref this.deviceRotation, value);
        }

        /// <inheritdoc/>
        public Rectangle ViewPort => CoordinateTransformations.RotateViewPort(this.Resolution, this.DeviceRotation);

        /// <inheritdoc/>
        public DeviceState State
        {
            get
            {
                return this.state;
            }

            set
            {
                // Set returns true only on a real change, so assigning the current state again
                // raises neither event.
                if (this.Set(ref this.state, value))
                {
                    this.StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // For example, Name "Lab 1" and SerialNumber "A12" give "Lab 1 (A12)"; a null Name
            // gives " (A12)".
            return $"{this.Name} ({this.SerialNumber})";
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the Model
        /// setter reports "Model".
        /// </summary>
        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals treats two nulls as equal and compares a boxed Rectangle by its
            // value.
            if (Equals(field, value))
            {
                return false;
            }

            // The field is stored before the event, so handlers that read the property see the new
            // value.
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
