/*
 * Takes the device rotation for the base Android remote controller from a rotation watcher,
 * reading its latest value on each call.
 */
using Dalrilor.Primitives;
using System;

namespace Dalrilor.Devices.Android.Mini
{
    internal class MiniTouchRemoteController : AndroidRemoteController
    {
        private readonly IRotationWatcher rotationWatcher;

        public MiniTouchRemoteController(IAndroidTouchProtocol protocol, IDevice device, IRotationWatcher rotationWatcher)
            : base(protocol, device)
        {
            this.rotationWatcher = rotationWatcher ?? throw new ArgumentNullException(nameof(rotationWatcher));
        }

        internal override int GetRotation()
        {
            // Until the watcher has reported a rotation, zero is returned, the unrotated case.
            if (!this.rotationWatcher.Rotation.HasValue)
            {
                return 0;
            }

            return this.rotationWatcher.Rotation.Value;
        }
    }
}
