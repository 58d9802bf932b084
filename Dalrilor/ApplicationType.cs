using System;

namespace Dalrilor
{
    /// <summary>
    /// The kinds of application a session automates, and the flags a licence grants. Several
    /// names stand for the same kind: the session capabilities use <see cref="App"/>,
    /// <see cref="WebApp"/> and <see cref="Device"/>, the orchestrator settings use
    /// <see cref="Native"/>, <see cref="Website"/> and <see cref="Device"/>, and the application
    /// runner <see cref="NativeApp"/>, <see cref="MobileWeb"/> and <see cref="DeviceAgent"/>.
    /// </summary>
    [Flags]
    public enum ApplicationType
    {
        /// <summary>
        /// No application type.
        /// </summary>
        None = 0,

        /// <summary>
        /// A native application, installed on the device.
        /// </summary>
        Native = 1,

        /// <summary>
        /// A native application, as the application runner names it.
        /// </summary>
        NativeApp = Native,

        /// <summary>
        /// A native application, as the session capabilities name it.
        /// </summary>
        App = Native,

        /// <summary>
        /// A web site, opened in the device's browser.
        /// </summary>
        WebApp = 2,

        /// <summary>
        /// A web site, as the orchestrator settings name it.
        /// </summary>
        Website = WebApp,

        /// <summary>
        /// A web site, as the application runner names it.
        /// </summary>
        MobileWeb = WebApp,

        /// <summary>
        /// The device itself, driven through the device agent.
        /// </summary>
        Device = 4,

        /// <summary>
        /// The device itself, as the application runner names it.
        /// </summary>
        DeviceAgent = Device,

        /// <summary>
        /// The development tools (Mach-O dumps and code signing).
        /// </summary>
        DevelopmentTools = 8,

        /// <summary>
        /// The automation of the iOS developer center.
        /// </summary>
        DalrilorAutomationIosDeveloperCenter = 16,

        /// <summary>
        /// An application type that could not be determined.
        /// </summary>
        Unknown = 32,
    }
}
