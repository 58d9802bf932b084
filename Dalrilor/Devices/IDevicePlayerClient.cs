using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace Dalrilor.Devices
{
    /// <summary>
    /// Tracks at most one player process per device; GetPlayer returns a single Process or null.
    /// </summary>
    public interface IDevicePlayerClient
    {
        /// <summary>
        /// Starts a player connected to the specified <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device for which to start a player.
        /// </param>
        /// <returns>
        /// A <see cref="Process"/> which describes the player process.
        /// </returns>
        Process StartPlayer(IDevice device);

        /// <summary>
        /// Stops a player connected to the specified <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device for which to stop the player.
        /// </param>
        void StopPlayer(IDevice device);

        /// <summary>
        /// Gets the <see cref="Process"/> for the specified device.
        /// </summary>
        /// <param name="device">
        /// The device for which to stop the player.
        /// </param>
        /// <returns>
        /// The <see cref="Process"/> for the specified device, or <see langword="null"/>
        /// if no player is running for this device.
        /// </returns>
        Process GetPlayer(IDevice device);

        /// <summary>
        /// Gets a list of window handles associated with the specified <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device for which to retrieve the associated window handles.
        /// </param>
        /// <returns>
        /// A list of window handles associated with the specified <see cref="IDevice"/>.
        /// </returns>
        IEnumerable<IntPtr> GetWindowHandles(IDevice device);

        /// <summary>
        /// Gets the window rectangle for an <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device for which to retrieve the known resolutions.
        /// </param>
        /// <returns>
        /// The <see cref="Rectangle"/> that defines the size and location of the window corresponding to <see cref="IDevice"/>.
        /// </returns>
        Rectangle GetWindowRectangle(IDevice device);

        /// <summary>
        /// Gets the window rectangle for a window associated with an <see cref="IDevice"/>.
        /// </summary>
        /// <param name="deviceHandle">
        /// The device for which to retrieve the known resolutions.
        /// </param>
        /// <returns>
        /// The <see cref="Rectangle"/> that defines the size and location of a window <paramref name="deviceHandle"/>.
        /// </returns>
        Rectangle GetWindowRectangle(IntPtr deviceHandle);
    }
}
