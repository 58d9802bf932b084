using Dalrilor.Common.Android;
using System;
using System.IO;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// An Android application that is locally or remotely available for use.
    /// </summary>
    public class Application : IApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Application"/> class.
        /// </summary>
        /// <param name="fileName">The full path to the <c>.apk</c> file to open.</param>
        public Application(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("path");
            }

            // The extension check runs before the existence check, so a missing file with the
            // wrong extension reports the extension as the fault.
            if (!string.Equals(string.Concat(".", this.FileExtension), Path.GetExtension(fileName), System.StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentOutOfRangeException("path");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException();
            }

            // The stream stays open only while the package is read; identity and version are
            // copied out before both are disposed.
            using (var stream = File.OpenRead(fileName))
            using (var package = new ApkPackage(stream))
            {
                this.AppId = package.Manifest.Package;
                this.Version = package.Version;
                this.VersionDisplayName = package.VersionDisplayName;
            }

            // FileName is set last, so a constructor that throws while reading the package leaves
            // no path recorded.
            this.FileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Application"/> class.
        /// </summary>
        public Application()
        { }

        /// <summary>
        /// Gets the file extension of Android application package files (<c>.apk</c>),
        /// without the leading <c>.</c>.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return "apk";
            }
        }

        /// <summary>
        /// Gets or sets the full path to the locally-accessible application (<c>.apk</c>) file.
        /// </summary>
        public virtual string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the package name of the application.
        /// </summary>
        public string AppId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file version, as specified on the Android property sheet.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file version, as specified in the application's AndroidManifest.xml file.
        /// </summary>
        public string VersionDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Converts the Android application to its string representation.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.</returns>
        public override string ToString()
        {
            // May return null when the instance was built without a file.
            return AppId;
        }
    }
}
