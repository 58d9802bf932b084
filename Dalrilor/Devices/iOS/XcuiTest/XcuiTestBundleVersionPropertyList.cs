/*
 * Reads the build and version strings of an XCTest bundle from a property list stream; each
 * property calls the base GetString with its key on every access.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using Dalrilor.iOS.Apps;
    using System.IO;

    public class XcuiTestBundleVersionPropertyList : PropertyList
    {
        /// <summary>
        /// Both the stream and readOnly are passed straight to the base list.
        /// </summary>
        public XcuiTestBundleVersionPropertyList(Stream stream, bool readOnly)
            : base(stream, readOnly)
        {
        }

        public string BuildAliasOf => base.GetString("BuildAliasOf");

        public string BuildVersion => base.GetString("BuildVersion");

        public string CFBundleShortVersionString => base.GetString("CFBundleShortVersionString");

        public string CFBundleVersion => base.GetString("CFBundleVersion");

        public string ProjectName => base.GetString("ProjectName");

        public string SourceVersion => base.GetString("SourceVersion");
    }
}
