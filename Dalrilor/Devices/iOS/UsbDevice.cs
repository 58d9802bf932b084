/*
 * Exposes a usbmuxd device record as a disposable object and looks devices up through the usbmuxd
 * API. The parameterless and udid-only GetDevice overloads both end in the overload taking an
 * IUsbmuxdApi, using the shared library instance and, for the first, a null udid. Disposing only
 * sets a flag, after which each property throws ObjectDisposedException.
 */
using System;
using iMobileDevice;
using iMobileDevice.Usbmuxd;

namespace Dalrilor.Devices.iOS
{
    public class UsbDevice : IDisposable
    {
        private readonly UsbmuxdDeviceInfo info;

        private bool disposed;

        public UsbDevice(UsbmuxdDeviceInfo info)
        {
            this.info = info;
        }

        public uint Handle
        {
            get
            {
                this.EnsureNotDisposed();
                return this.info.handle;
            }
        }

        public int ProductId
        {
            get
            {
                this.EnsureNotDisposed();
                return (int)this.info.product_id;
            }
        }

        public string Udid
        {
            get
            {
                this.EnsureNotDisposed();
                return this.info.udid;
            }
        }

        public static UsbDevice GetDevice()
        {
            // A null udid is passed down unchanged to usbmuxd_get_device.
            return GetDevice(null);
        }

        public static UsbDevice GetDevice(string udid)
        {
            return GetDevice(LibiMobileDevice.Instance.Usbmuxd, udid);
        }

        public static UsbDevice GetDevice(IUsbmuxdApi usbmuxd, string udid)
        {
            if (usbmuxd == null)
            {
                throw new ArgumentNullException(nameof(usbmuxd));
            }

            UsbmuxdDeviceInfo device = new UsbmuxdDeviceInfo();
            int result = usbmuxd.usbmuxd_get_device(udid, ref device, 6);

            // A result of 1 wraps the filled-in record, 0 returns null, and any other value
            // throws.
            if (result == 1)
            {
                return new UsbDevice(device);
            }
            else if (result == 0)
            {
                return null;
            }
            else
            {
                throw new Exception();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing; it only records disposal, and repeated calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
        }

        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(UsbDevice));
            }
        }
    }
}
