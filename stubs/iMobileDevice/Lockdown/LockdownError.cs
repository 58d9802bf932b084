// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.Lockdown): the result codes
// of libimobiledevice's lockdownd_* functions, their exception and ThrowOnError.
namespace iMobileDevice.Lockdown
{
    using System;

    /// <summary>
    /// Result codes of the lockdownd_* functions (lockdownd_error_t).
    /// </summary>
    public enum LockdownError
    {
        Success = 0,
        InvalidArg = -1,
        InvalidConf = -2,
        PlistError = -3,
        PairingFailed = -4,
        SslError = -5,
        DictError = -6,
        ReceiveTimeout = -7,
        MuxError = -8,
        NoRunningSession = -9,
        InvalidResponse = -10,
        MissingKey = -11,
        MissingValue = -12,
        GetProhibited = -13,
        SetProhibited = -14,
        RemoveProhibited = -15,
        ImmutableValue = -16,
        PasswordProtected = -17,
        UserDeniedPairing = -18,
        PairingDialogResponsePending = -19,
        MissingHostId = -20,
        InvalidHostId = -21,
        SessionActive = -22,
        SessionInactive = -23,
        MissingSessionId = -24,
        InvalidSessionId = -25,
        MissingService = -26,
        InvalidService = -27,
        ServiceLimit = -28,
        MissingPairRecord = -29,
        SavePairRecordFailed = -30,
        InvalidPairRecord = -31,
        InvalidActivationRecord = -32,
        MissingActivationRecord = -33,
        ServiceProhibited = -34,
        EscrowLocked = -35,
        PairingProhibitedOverThisConnection = -36,
        FmipProtected = -37,
        McProtected = -38,
        McChallengeRequired = -39,
        UnknownError = -256,
    }

    /// <summary>
    /// Thrown for a lockdownd_* result other than <see cref="LockdownError.Success"/>.
    /// </summary>
    public class LockdownException : Exception
    {
        public LockdownException(LockdownError errorCode)
            : base($"A lockdown error occurred. The error code was {errorCode}.")
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the result code.
        /// </summary>
        public LockdownError ErrorCode { get; private set; }
    }

    /// <summary>
    /// Turns a failing result code into an exception.
    /// </summary>
    public static class LockdownErrorExtensions
    {
        /// <summary>
        /// Throws a <see cref="LockdownException"/> unless <paramref name="value"/> is
        /// <see cref="LockdownError.Success"/>.
        /// </summary>
        public static void ThrowOnError(this LockdownError value)
        {
            if (value != LockdownError.Success)
            {
                throw new LockdownException(value);
            }
        }
    }
}
