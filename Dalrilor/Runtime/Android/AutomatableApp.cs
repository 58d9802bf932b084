using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// An application that can be deployed and automated using the Dalrilor framework.
    /// </summary>
    public class AutomatableApp : Application, IAutomatableApp, IDeployedApp
    {
        /// <summary>
        /// These fields cache hashes lazily; a null hash means it is computed on the next read.
        /// </summary>
        private string fileName;
        private string applicationMd5Hash;
        private string applicationSha1Hash;
        private string testServerPath;
        private string testServerMd5Hash;
        private string testServerSha1Hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomatableApp"/> class.
        /// </summary>
        public AutomatableApp()
        {
            // A fresh configuration keeps SupportedConfigurations non-null by default.
            this.SupportedConfigurations = new DeviceConfiguration();
        }

        /// <summary>
        /// Gets or sets a value which indicates whether the application can be downloaded from the device.
        /// </summary>
        /// <remarks>
        /// Typically, for applications downloaded from the Google Play store, this value will be <c>false</c>.
        /// </remarks>
        public bool CanDownloadFromDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the full path to the locally-accessible application (<c>.apk</c>) file.
        /// </summary>
        public override string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                // Only a real change to the path clears the cached hashes; assigning the same
                // value keeps them.
                if (this.fileName != value)
                {
                    this.fileName = value;
                    // Both application hashes are cleared together so neither can describe a
                    // previous file.
                    this.applicationMd5Hash = null;
                    this.applicationSha1Hash = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the path to the test server.
        /// </summary>
        public string TestServerPath
        {
            get
            {
                return this.testServerPath;
            }

            set
            {
                if (this.testServerPath != value)
                {
                    // Changing the test server path invalidates both of its hashes for the same
                    // reason.
                    this.testServerPath = value;
                    this.testServerMd5Hash = null;
                    this.testServerSha1Hash = null;
                }
            }
        }

        /// <summary>
        /// Gets the MD5 hash of the test server.
        /// </summary>
        public string TestServerMD5Hash
        {
            get
            {
                // The hash is computed once per path on first read; later changes to the file on
                // disk are not seen until the path changes.
                if (this.testServerMd5Hash == null)
                {
                    this.testServerMd5Hash = ApkTools.MD5Hash(this.TestServerPath);
                }

                return this.testServerMd5Hash;
            }

            // The internal setter lets code in this assembly supply a known hash and skip reading
            // the file.
            internal set
            {
                this.testServerMd5Hash = value;
            }
        }

        /// <summary>
        /// Gets the MD5 hash of the application.
        /// </summary>
        public string ApplicationMD5Hash
        {
            get
            {
                if (this.applicationMd5Hash == null)
                {
                    // Reading this with no file set throws from the hashing code, because the path
                    // check fails.
                    this.applicationMd5Hash = ApkTools.MD5Hash(this.FileName);
                }

                return this.applicationMd5Hash;
            }

            internal set
            {
                this.applicationMd5Hash = value;
            }
        }

        /// <summary>
        /// Gets the SHA-1 hash of the test server.
        /// </summary>
        public string TestServerSha1Hash
        {
            get
            {
                if (this.testServerSha1Hash == null)
                {
                    this.testServerSha1Hash = ApkTools.Sha1Hash(this.TestServerPath);
                }

                return this.testServerSha1Hash;
            }

            internal set
            {
                this.testServerSha1Hash = value;
            }
        }

        /// <summary>
        /// Gets the SHA-1 hash of the application.
        /// </summary>
        public string ApplicationSha1Hash
        {
            get
            {
                if (this.applicationSha1Hash == null)
                {
                    this.applicationSha1Hash = ApkTools.Sha1Hash(this.FileName);
                }

                return this.applicationSha1Hash;
            }

            internal set
            {
                this.applicationSha1Hash = value;
            }
        }

        /// <summary>
        /// Gets or sets a list of activity names that can be used to launch the application.
        /// </summary>
        public IReadOnlyCollection<LauncherActivity> ActivityNames { get; set; }

        /// <summary>
        /// Gets or sets the package name of the test server application.
        /// </summary>
        public string TestServerPackageName { get; set; }

        /// <summary>
        /// Gets or sets the configurations which are supported by this app.
        /// </summary>
        public DeviceConfiguration SupportedConfigurations { get; set; }

        /// <summary>
        /// Gets or sets the test server version.
        /// </summary>
        /// <remarks>
        /// The test server version should be equal to the client version.
        /// </remarks>
        public string TestServerVersion { get; set; }

        /// <summary>
        /// Gets or sets the path to the executable automated application.
        /// </summary>
        public string ExecutablePath { get; set; }

        /// <summary>
        /// Gets the hash of the application file.
        /// </summary>
        /// <param name="algorithm">The hashing algorithm to use.</param>
        /// <returns>The hash of the application file using the specified hashing algorithm.</returns>
        public string GetApplicationHash(HashAlgorithm algorithm)
        {
            // Only SHA1 and MD5 are handled; any other value falls through to the exception.
            switch (algorithm)
            {
                case HashAlgorithm.Sha1:
                    return this.ApplicationSha1Hash;

                case HashAlgorithm.MD5:
                    return this.ApplicationMD5Hash;
            }

            throw new ArgumentOutOfRangeException("algorithm");
        }

        /// <summary>
        /// Gets the hash of the test server file.
        /// </summary>
        /// <param name="algorithm">The hashing algorithm to use.</param>
        /// <returns>The hash of the test server file using the specified hashing algorithm.</returns>
        public string GetTestServerHash(HashAlgorithm algorithm)
        {
            // Same dispatch as for the application, reading the test server caches instead.
            switch (algorithm)
            {
                case HashAlgorithm.Sha1:
                    return this.TestServerSha1Hash;

                case HashAlgorithm.MD5:
                    return this.TestServerMD5Hash;
            }

            throw new ArgumentOutOfRangeException("algorithm");
        }
    }
}
