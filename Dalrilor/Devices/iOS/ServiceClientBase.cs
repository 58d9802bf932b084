using iMobileDevice;
using iMobileDevice.Lockdown;
using iMobileDevice.Plist;
using System;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Base for wrappers around a lockdown service client handle of type T. It records whether it
    /// owns the handle and the lockdown client, and Dispose releases only what it owns.
    /// </summary>
    public abstract class ServiceClientBase<T> : IDisposable
        where T : System.Runtime.InteropServices.SafeHandle
    {
        private readonly T handle;
        private readonly bool ownsHandle;
        private readonly bool ownsLockdown;

        private readonly ILibiMobileDevice api;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceClientBase{T}"/> class.
        /// </summary>
        /// <param name="client">
        /// The lockdown client which owns the lockdown service represented by this object.
        /// </param>
        /// <param name="serviceName">
        /// The name of the lockdown service represented by this object.
        /// </param>
        public ServiceClientBase(ILockdownClient client, string serviceName)
            : this(client, serviceName, LibiMobileDevice.Instance)
        {
        }

        public ServiceClientBase(ILockdownClient client, string serviceName, ILibiMobileDevice api)
            : this(client, serviceName, api, false)
        {
        }

        /// <summary>
        /// Starts the named service through lockdown and builds the client handle from its
        /// descriptor. The descriptor is disposed as soon as the handle exists, and the handle is
        /// always owned on this path. With ownsLockdown true, disposing this object also disposes
        /// the lockdown client.
        /// </summary>
        public ServiceClientBase(ILockdownClient client, string serviceName, ILibiMobileDevice api, bool ownsLockdown)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // An empty name is rejected the same way as null.
            if (string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            ServiceClientBaseEventSource.Instance.CreatingServiceClientBase(serviceName, ownsLockdown);
            this.Client = client;
            this.api = api;

            // WithEscrowBag and CreateServiceClient are virtual calls made during the base
            // constructor. Overrides therefore run before any subclass constructor body or field
            // initializer has completed.
            using (var service = this.Client.StartService(serviceName, this.WithEscrowBag))
            {
                this.handle = this.CreateServiceClient(service.Handle);
                this.ownsHandle = true;
            }

            this.ownsLockdown = ownsLockdown;
        }

        /// <summary>
        /// Wraps an existing handle instead of starting a service. ownsLockdown stays false on this
        /// path, so the lockdown client is never disposed by this object.
        /// </summary>
        public ServiceClientBase(
            ILockdownClient client,
            string serviceName,
            ILibiMobileDevice api,
            T handle,
            bool ownsHandle)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            // A closed or invalid handle is refused up front, because no service could be reached
            // through it.
            if (handle.IsInvalid || handle.IsClosed)
            {
                throw new ArgumentOutOfRangeException(nameof(handle));
            }

            ServiceClientBaseEventSource.Instance.CreatingServiceClientBaseFromHandle(serviceName, ownsHandle);
            this.Client = client;
            this.api = api;
            this.handle = handle;
            this.ownsHandle = ownsHandle;
        }

        public ILockdownClient Client { get; private set; }

        public T Handle
        {
            get { return this.handle; }
        }

        protected ILibiMobileDevice Api
        {
            get { return this.api; }
        }

        /// <summary>
        /// Overrides return true to start the service with the escrow bag.
        /// </summary>
        protected virtual bool WithEscrowBag
        {
            get { return false; }
        }

        /// <summary>
        /// <p>
        /// Create the actual instance of the service client that you're wrapping in .NET.
        /// </p>
        /// <p>
        ///     This base class calls the method as part of its constructor. Therefore, objects that
        ///     extend this class must not have internal state that is initialized at new() time;
        ///     the created class will not properly initialize the property until after this base class
        ///     constructor returns.
        /// </p>
        /// </summary>
        /// <param name="serviceHandle">
        /// A handle to the lockdownd service that the constructor wants is going to talk to.
        /// </param>
        /// <returns>
        /// A safe handle to the service client.
        /// </returns>
        protected abstract T CreateServiceClient(LockdownServiceDescriptorHandle serviceHandle);

        /// <summary>
        /// The handle is released before the lockdown client, and each only when owned.
        /// </summary>
        public virtual void Dispose()
        {
            ServiceClientBaseEventSource.Instance.Disposing(this.GetType().FullName);
            if (this.ownsHandle)
            {
                ServiceClientBaseEventSource.Instance.DisposingHandle(this.GetType().FullName);
                this.handle.Dispose();
            }

            if (this.ownsLockdown)
            {
                ServiceClientBaseEventSource.Instance.DisposingLockdown(this.GetType().FullName);
                this.Client.Dispose();
            }
        }
    }
}
