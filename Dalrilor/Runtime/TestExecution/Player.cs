using Dalrilor.Common.Logging;
using Dalrilor.Primitives;
using System;

namespace Dalrilor.Runtime.TestExecution
{
    /// <summary>
    /// Provides core support for executing mobile tests.
    /// </summary>
    public class Player
    {
        private readonly IDeviceProviderFactory deviceProviderFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="device">The device against which the tests will be executed.</param>
        /// <param name="driver">The driver that will perform auto mated actions on the device.</param>
        public Player(IDevice device, IAutomationDriver driver, IDeviceProviderFactory deviceProviderFactory)
            : this(device, driver, deviceProviderFactory, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="device">The device against which the tests will be executed.</param>
        /// <param name="driver">The driver that will perform auto mated actions on the device.</param>
        /// <param name="replay"><c>true</c> if the tests are to be replayed; otherwise, <c>false</c>.</param>
        /// <param name="fullyQualifiedTestClassName">The fully qualified name of the test class that's currently being executed.</param>
        public Player(IDevice device, IAutomationDriver driver, IDeviceProviderFactory deviceProviderFactory, bool replay, string fullyQualifiedTestClassName)
            : this(device, driver, deviceProviderFactory, replay, fullyQualifiedTestClassName, (type, methodName, block) => new Tracer(type, methodName, block))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="device">The device against which the tests will be executed.</param>
        /// <param name="driver">The driver that will perform auto mated actions on the device.</param>
        /// <param name="replay"><c>true</c> if the tests are to be replayed; otherwise, <c>false</c>.</param>
        /// <param name="fullyQualifiedTestClassName">The fully qualified name of the test class that's currently being executed.</param>
        /// <param name="tracer">The tracer to use to trace actions to the log file.</param>
        public Player(IDevice device, IAutomationDriver driver, IDeviceProviderFactory deviceProviderFactory, bool replay, string fullyQualifiedTestClassName, Func<Type, string, string, Tracer> tracer)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            this.Device = device;
            this.Driver = driver;
            this.Replay = replay;
            this.FullyQualifiedTestClassName = fullyQualifiedTestClassName;
            this.Tracer = tracer;
            this.deviceProviderFactory = deviceProviderFactory;
        }

        /// <summary>
        /// Gets or sets the current test <see cref="Player"/>.
        /// </summary>
        public static Player Instance { get; set; }

        /// <summary>
        /// Gets a value indicating whether executed tests should be replayed.
        /// </summary>
        /// <value>
        /// <c>true</c> if executed tests should be replayed, if applicable; otherwise, <c>false</c>.
        /// </value>
        public bool Replay { get; private set; }

        /// <summary>
        /// Gets a value representing a factory that returns instances of a type that implement the <see cref="IDeviceProvider"/>
        /// interface.
        /// </summary>
        public IDeviceProviderFactory DeviceProviderFactory
        {
            get { return this.deviceProviderFactory; }
        }

        /// <summary>
        /// Gets the fully-qualified name of the test class which is currently being executed.
        /// </summary>
        public string FullyQualifiedTestClassName { get; private set; }

        /// <summary>
        /// Gets the device against which the tests will be executed.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets the driver that will perform auto mated actions on the device.
        /// </summary>
        public IAutomationDriver Driver { get; private set; }

        /// <summary>
        /// Gets the tracer used to trace actions performed during a run to the log file.
        /// </summary>
        public Func<Type, string, string, Tracer> Tracer { get; private set; }

        // Gets the device provider for the device
        public IDeviceProvider GetDeviceProvider()
        {
            return this.deviceProviderFactory.GetProvider(this.Device, false);
        }
    }
}
