using Newtonsoft.Json;
using Dalrilor.Automation.Android;
using Dalrilor.Common.Android;
using Dalrilor.Common.IO;
using Dalrilor.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Builds Test Server packages for Android.
    /// </summary>
    internal static class TestServerBuilder
    {
        /// <summary>
        /// Determines whether an existing instrumentation is up to date.
        /// </summary>
        /// <param name="store">
        /// The keystore used to resign test applications.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to check applications.
        /// </param>
        /// <param name="testApplicationPath">
        /// The path to the test application.
        /// </param>
        /// <param name="originalApplicationStream">
        /// A <see cref="Stream"/> representing the original application.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testApplicationPath"/> and <paramref name="originalApplicationStream"/>
        /// refer to the same application package both with the same key, except for a new version name `; otherwise <c>false</c>.
        /// </returns>
        public static bool IsApplicationUpToDate(Keystore store, string alias, string testApplicationPath, Stream originalApplicationStream)
        {
            // Both packages are opened with the alignment and signing checks switched on. The test
            // application file is closed when the comparison returns.
            using (Stream testApplicationStream = File.OpenRead(testApplicationPath))
            using (ApkPackage testApplication = new ApkPackage(testApplicationStream, readOnly: true))
            using (ApkPackage original = new ApkPackage(originalApplicationStream, readOnly: true))
            {
                return TestServerBuilder.IsApplicationUpToDate(store, alias, testApplication, original);
            }
        }

        /// <summary>
        /// Determines whether an existing instrumentation is up to date.
        /// </summary>
        /// <param name="store">
        /// The keystore used to resign test applications.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to check applications.
        /// </param>
        /// <param name="testApplicationPath">
        /// The path to the test application.
        /// </param>
        /// <param name="originalPath">
        /// The path to the original application.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testApplicationPath"/> and <paramref name="originalPath"/>
        /// refer to the same application package both with the same key, except for a new version name `; otherwise <c>false</c>.
        /// </returns>
        public static bool IsApplicationUpToDate(Keystore store, string alias, string testApplicationPath, string originalPath)
        {
            // Same as the stream overload, but both files are opened read-only and closed when the
            // comparison returns.
            using (Stream testApplicationStream = File.OpenRead(testApplicationPath))
            using (Stream originalStream = File.OpenRead(originalPath))
            using (ApkPackage testApplication = new ApkPackage(testApplicationStream, readOnly: true))
            using (ApkPackage original = new ApkPackage(originalStream, readOnly: true))
            {
                return TestServerBuilder.IsApplicationUpToDate(store, alias, testApplication, original);
            }
        }

        /// <summary>
        /// Determines whether an existing instrumentation is up to date.
        /// </summary>
        /// <param name="store">
        /// The keystore used to resign test applications.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to check applications.
        /// </param>
        /// <param name="testApplication">
        /// The test application.
        /// </param>
        /// <param name="original">
        /// The original application.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testApplication"/> and <paramref name="original"/>
        /// refer to the same application package both with the same key, except for a new version name `; otherwise <c>false</c>.
        /// </returns>
        public static bool IsApplicationUpToDate(Keystore store, string alias, ApkPackage testApplication, ApkPackage original)
        {
            // The signer is checked first. A package signed with a key other than the one under
            // alias counts as not up to date, even if its content is identical.
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = testApplication.GetSigningCertificate();

            if (store.PrivateKeys[alias].GetCertificateWithKey().Thumbprint != certificate.Thumbprint)
            {
                return false;
            }

            // ignoreManifest is false because this compares the app under test, not the test
            // server.
            if (!testApplication.IsSamePackageResigned(original, ignoreManifest: false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether an existing test server is built from the latest test server template.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="testServerPath">
        /// The fully qualified path to the test server.
        /// </param>
        /// <param name="templateStream">
        /// A <see cref="Stream"/> representing the test server template.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testServerPath"/> and <paramref name="templateStream"/>
        /// refer to the same test server package, version name not taken into account; otherwise <c>false</c>.
        /// </returns>
        public static bool IsTestServerUpToDate(Keystore store, string alias, string packageName, string testServerPath, Stream templateStream)
        {
            using (Stream testServerStream = File.OpenRead(testServerPath))
            using (ApkPackage testServer = new ApkPackage(testServerStream, readOnly: true))
            using (ApkPackage template = new ApkPackage(templateStream, readOnly: true))
            {
                return TestServerBuilder.IsTestServerUpToDate(store, alias, packageName, testServer, template);
            }
        }

        /// <summary>
        /// Determines whether an existing test server is built from the latest test server template.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="testServerPath">
        /// The fully qualified path to the test server.
        /// </param>
        /// <param name="templatePath">
        /// The fully qualified path to the test server template.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testServerPath"/> and <paramref name="templatePath"/>
        /// refer to the same test server package, version name not taken into account; otherwise <c>false</c>.
        /// </returns>
        public static bool IsTestServerUpToDate(Keystore store, string alias, string packageName, string testServerPath, string templatePath)
        {
            using (Stream testServerStream = File.OpenRead(testServerPath))
            using (Stream templateStream = File.OpenRead(templatePath))
            using (ApkPackage testServer = new ApkPackage(testServerStream, readOnly: true))
            using (ApkPackage template = new ApkPackage(templateStream, readOnly: true))
            {
                return TestServerBuilder.IsTestServerUpToDate(store, alias, packageName, testServer, template);
            }
        }

        /// <summary>
        /// Determines whether an existing test server is built from the latest test server template.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="testServer">
        /// The test server.
        /// </param>
        /// <param name="template">
        /// The test server template.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="testServer"/> and <paramref name="template"/>
        /// refer to the same test server package, version name not taken into account; otherwise <c>false</c>.
        /// </returns>
        public static bool IsTestServerUpToDate(Keystore store, string alias, string packageName, ApkPackage testServer, ApkPackage template)
        {
            // An unsigned test server, or one signed with a certificate other than the key under
            // alias, has to be rebuilt.
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = testServer.GetSigningCertificate();

            if (certificate == null || (store.PrivateKeys[alias].GetCertificateWithKey().Thumbprint != certificate.Thumbprint))
            {
                return false;
            }

            // Example: for packageName "com.example.app" the test server package must be
            // "com.example.app.test", and every instrumentation entry must target
            // "com.example.app". A manifest with no instrumentation entries passes, because Any is
            // then false.
            if (testServer.Manifest.Package != packageName + ".test" ||
                testServer.Manifest.Instrumentation.Any(i => i.TargetPackage != packageName))
            {
                return false;
            }

            // The content is compared with the template last. This is where a newer template makes
            // an existing test server stale.
            if (!testServer.IsSamePackageResigned(template, ignoreManifest: true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the embedded test server template, and creates a new test server package by updating
        /// the <c>AndroidManifest.xml</c> file in the <c>testServerTemplate</c>.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key in the keystore used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="targetFileName">
        /// The full path to the file that should be created.
        /// </param>
        /// <param name="versionName">
        /// The version name of the test server.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task Build(Keystore store, string alias, string packageName, string targetFileName, string versionName)
        {
            // The embedded template stream is disposed once the build has finished.
            using (Stream testServerTemplate = EmbeddedResources.TestServerApk)
            {
                await TestServerBuilder.Build(store, alias, packageName, targetFileName, versionName, testServerTemplate).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Takes the embedded test server template, and creates a new test server package by updating
        /// the <c>AndroidManifest.xml</c> file in the <c>testServerTemplate</c>.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key in the keystore used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="target">
        /// A <see cref="Stream"/> where the test server package will be written.
        /// </param>
        /// <param name="versionName">
        /// The version name of the test server.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task Build(Keystore store, string alias, string packageName, Stream target, string versionName)
        {
            using (Stream testServerTemplate = EmbeddedResources.TestServerApk)
            {
                await TestServerBuilder.Build(store, alias, packageName, target, versionName, testServerTemplate).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates a new test server package by updating the <c>AndroidManifest.xml</c> file in the <c>testServerTemplate</c>.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key in the keystore used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="targetFileName">
        /// The full path to the file that should be created.
        /// </param>
        /// <param name="versionName">
        /// The version name of the test server.
        /// </param>
        /// <param name="testServerTemplate">
        /// A <see cref="Stream"/> representing a template to use to build the new test server package.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task Build(Keystore store, string alias, string packageName, string targetFileName, string versionName, Stream testServerTemplate)
        {
            // FileMode.Create truncates an existing file. ReadWrite is needed because the package
            // is read back, rewritten and signed through this same stream.
            using (FileStream stream = File.Open(targetFileName, FileMode.Create, FileAccess.ReadWrite))
            {
                await TestServerBuilder.Build(store, alias, packageName, stream, versionName, testServerTemplate).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates a new test server package by updating the <c>AndroidManifest.xml</c> file in the <c>testServerTemplate</c>.
        /// </summary>
        /// <param name="store">
        /// The keystore used to sign the test server.
        /// </param>
        /// <param name="alias">
        /// The alias of the key in the keystore used to sign the test server.
        /// </param>
        /// <param name="packageName">
        /// The name of the package that the test server instruments.
        /// </param>
        /// <param name="target">
        /// A <see cref="Stream"/> where the test server package will be written.
        /// </param>
        /// <param name="versionName">
        /// The version name of the test server.
        /// </param>
        /// <param name="testServerTemplate">
        /// A <see cref="Stream"/> representing a template to use to build the new test server package.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task Build(Keystore store, string alias, string packageName, Stream target, string versionName, Stream testServerTemplate)
        {
            // All argument checks run before anything is written, so a null argument leaves target
            // untouched.
            if (store == null)
            {
                throw new System.ArgumentNullException(nameof(store));
            }

            if (alias == null)
            {
                throw new System.ArgumentNullException(nameof(alias));
            }

            if (packageName == null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            if (target == null)
            {
                throw new System.ArgumentNullException(nameof(target));
            }

            if (versionName == null)
            {
                throw new ArgumentNullException(nameof(versionName));
            }

            using (TempDirectory tempDirectory = new TempDirectory())
            {
                // Sign the test server package. Note that we should not modify classes.dex, res.arsc or
                // any of the content in the res/ folder:
                // https://github.com/appium/selendroid/blob/229c7db6545b305de239d7cdde0a6c26e668d909/selendroid-standalone/src/main/java/io/selendroid/standalone/server/model/SelendroidStandaloneDriver.java#L284
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                // Tokens in the compiled manifest are replaced with real values. Example:
                // packageName "com.example.app" and versionName "1.2" give test package
                // "com.example.app.test", target package "com.example.app", version name "1.2",
                // and "instrumentation_backend" becomes "Dalrilor for com.example.app". The ".test"
                // suffix must match the one IsTestServerUpToDate expects, or a freshly built
                // server would be reported as stale.
                replacements.Add("mobi.dalrilor.token.testPackage", packageName + ".test");
                replacements.Add("mobi.dalrilor.token.targetPackage", packageName);
                replacements.Add("mobi.dalrilor.token.versionName", versionName);
                replacements.Add("instrumentation_backend", "Dalrilor for " + packageName);

                byte[] compiledManifest;

                using (Stream sourceStream = EmbeddedResources.CompiledAndroidManifest)
                using (MemoryStream targetStream = new MemoryStream())
                {
                    // Only strings inside the manifest are rewritten. The result is kept in memory
                    // and placed into the package in a single assignment below.
                    await ManifestUpdater.UpdateStringsInPackage(sourceStream, targetStream, replacements).ConfigureAwait(false);
                    compiledManifest = targetStream.ToArray();
                }

                // Write the embedded TestServer.apk file to disk so we can update it later
                target.Position = 0;
                // target may already hold an older, longer package. Without SetLength(0), its
                // leftover bytes would trail the copied template.
                target.SetLength(0);
                // CopyToAsync copies from the template's current position, so the template must be
                // positioned at its start.
                await testServerTemplate.CopyToAsync(target).ConfigureAwait(false);

                // Rewound so that ApkPackage reads the copied template from its first byte.
                target.Position = 0;
                // The copied template is opened writable, so its manifest can be replaced. Signing
                // comes after the manifest is replaced, so the signature covers the new manifest.
                using (ApkPackage package = new ApkPackage(target, readOnly: false))
                {
                    package.ManifestData = compiledManifest;
                }

                // Mark the package as signed
                await ApkSigner.SignAsync(target, store, alias).ConfigureAwait(false);
            }
        }
    }
}
