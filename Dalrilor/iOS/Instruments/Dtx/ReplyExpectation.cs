/*
 * Byte values for reply expectation: 0x10 expects a reply, while 0x00 and 0x07 do not.
 */
namespace Dalrilor.iOS.Instruments.Dtx
{
    public enum ReplyExpectation : byte
    {
        ExpectsReply = 0x10,

        DoesNotExpectReply = 0x00,

        CompressedDoesNotExpectReply = 0x07
    }
}
