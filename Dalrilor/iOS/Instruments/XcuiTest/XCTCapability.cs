/*
 * Three capability names as const strings; other assemblies embed these values when they compile.
 */
namespace Dalrilor.iOS.Instruments.XcuiTest
{
    public static class XCTCapability
    {
        public const string TestTimeout = "test timeout capability";

        public const string SkippedTest = "skipped test capability";

        public const string XCTIssue = "XCTIssue capability";
    }
}
