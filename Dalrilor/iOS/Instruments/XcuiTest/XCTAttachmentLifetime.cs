
namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Defines values that specify when XCTest should automatically save and export attachments to the Xcode test report.
    /// </summary>
    public enum XCTAttachmentLifetime
    {
        /// <summary>
        /// The attachment is only exported if the test fails.
        /// </summary>
        DeleteOnSuccess = 1,

        /// <summary>
        /// The attachment is always exported.
        /// </summary>
        KeepAlways = 0,

        /// <summary>
        /// The attachment is never exported.
        /// </summary>
        DeleteAlways = 2
    }
}
