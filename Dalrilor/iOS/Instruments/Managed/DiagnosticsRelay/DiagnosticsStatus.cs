/*
 * Three status codes numbered from one, so the default zero has no name.
 */
namespace Dalrilor.iOS.Instruments.Managed.DiagnosticsRelay
{
    public enum DiagnosticsStatus
    {
        Success = 1,
        Failure = 2,
        UnknownRequest = 3
    }
}
