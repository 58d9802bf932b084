/*
 * Marks a locked device or a timeout as transient, so retry logic tries the operation again; other
 * exceptions are not retried.
 */
namespace Dalrilor.Devices.iOS
{
    using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
    using System;

    class DeviceLockedErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {
            return ex is DeviceLockedException ||
                ex is TimeoutException;
        }
    }
}
