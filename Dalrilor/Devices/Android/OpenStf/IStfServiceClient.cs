using Dalrilor.Devices.Android.Mini;
using System;

namespace Dalrilor.Devices.Android.OpenStf
{
    /// <summary>
    /// A connection to the STF service on an Android device, which reports among other things
    /// the rotation of the screen.
    /// </summary>
    internal interface IStfServiceClient : IStfClient, IRotationWatcher, IDisposable
    {
    }
}
