/*
 * DTX message kinds with explicit byte codes 0 to 5 and 7; values come from the assignments, not
 * from the listing order.
 */
namespace Dalrilor.iOS.Instruments.Dtx
{
    public enum DtxMessageType : byte
    {
        InvokeMethodRequest = 2,
        BinaryInvokeMethodResult = 1,
        InvokeMethodResult = 3,
        CompressedInvokeMethodResult = 7,
        Error = 4,
        MethodCompleted = 0,
        CloseChannel = 5
    }
}
