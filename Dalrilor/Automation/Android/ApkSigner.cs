using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.IO;
using Dalrilor.Common.Zip;

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Android
{
    /// <summary>
    /// Virtual representation of the Apksigner class.
    /// </summary>
    internal class ApkSigner
    {
        /// <summary>
        /// Determines whether this <paramref name="package"/> is signed with a specified <paramref name="store"/>.
        /// </summary>
        /// <param name="package">
        /// The package to check.
        /// </param>
        /// <param name="store">
        /// The keystore to use.
        /// </param>
        /// <returns>
        /// <c>true</c> is this <paramref name="package"/> is signed with the specified <paramref name="store"/>;
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool HasPrivateKey(ApkPackage package, Keystore store)
        {
            // True exactly when some key in store has a first chain certificate matching the
            // package's signing certificate.
            return ApkSigner.GetPrivateKeyAlias(package, store) != null;
        }

        /// <summary>
        /// Gets the alias of the private key used to sign this <paramref name="package"/>.
        /// </summary>
        /// <param name="package">
        /// The package.
        /// </param>
        /// <param name="store">
        /// The keystore to use.
        /// </param>
        /// <returns>
        /// The alias of the private key used to sign this <paramref name="package"/>;
        /// or <c>null</c> if this <paramref name="package"/> was not signed with the specified
        /// <paramref name="store"/>.
        /// </returns>
        public static string GetPrivateKeyAlias(ApkPackage package, Keystore store)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            // An unsigned package gives null rather than an exception.
            X509Certificate2 certificate = package.GetSigningCertificate();

            if (certificate == null)
            {
                return null;
            }

            // Matches against the first certificate of each key's chain and ignores thumbprint
            // case. If several keys match, the first in the store's enumeration order wins.
            KeyEntry key = store.PrivateKeys.Values.FirstOrDefault(k =>
            {
                return string.Equals(k.Chain.First().Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase);
            });

            if (key == null)
            {
                return null;
            }

            return key.Alias;
        }

        /// <summary>
        /// Relative paths resolve against the current directory. The file must already exist,
        /// because FileMode.Open is used and the package is signed in place.
        /// </summary>
        public static async Task SignAsync(string packagePath, Keystore store, string alias)
        {
            string fullPackagePath = Path.GetFullPath(packagePath);

            using (FileStream packageStream = File.Open(fullPackagePath, FileMode.Open, FileAccess.ReadWrite))
            {
                await SignAsync(packageStream, store, alias).ConfigureAwait(false);
            }
        }

        public static Task SignAsync(Stream package, Keystore store, string alias)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            // Signing is refused unless ZipArchiveFactory reports an implementation that keeps
            // entries aligned. In that case nothing is written to package.
            if (!ZipArchiveFactory.IsAligned())
            {
                throw new NotSupportedException("You must use a ZipArchive implementation which guarantees aligment of the zip files.");
            }

            // Signing runs synchronously and the returned task is already completed, so exceptions
            // are thrown directly instead of through the task.
            JarSigner.Sign(package, store, alias);

            return Task.CompletedTask;
        }

        public static void Sign(string packagePath, Keystore store, string alias)
        {
            // A blocking wait on an async method, so any failure arrives wrapped in an
            // AggregateException.
            ApkSigner.SignAsync(packagePath, store, alias).Wait();
        }

        /// <summary>
        /// Runs zipalign with 4-byte alignment. verifyOnly uses -c to check the file in place.
        /// Otherwise the aligned output goes to a temp file that then replaces the package.
        /// </summary>
        private static async Task ZipAlign(string zipAlignPath, string fullPackagePath, bool verifyOnly = false)
        {
            // We'll move the temp file to the actual .apk file, so the signed files will always have the same name.
            using (TempFile tempFile = new TempFile())
            {
                string args;

                if (verifyOnly)
                {
                    args = $"-c -v 4 \"{fullPackagePath}\"";
                }
                else
                {
                    args = $"-v -f 4 \"{fullPackagePath}\" \"{tempFile.FileName}\"";
                }

                ProcessExecutor zipAlignCommand = new ProcessExecutor(zipAlignPath, args);
                await zipAlignCommand.RunAsync().ConfigureAwait(false);

                // Any non-zero exit code throws. The message includes the command line and both
                // output streams.
                if (zipAlignCommand.Process.ExitCode != 0)
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && zipAlignCommand.Process.ExitCode == 127)
                    {
                        // The ZipAlign process depends on libc++.so, which is not part of modern versions
                        // of Ubuntu. On Ubuntu, we need to install it as follows:
                        //
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-ar to provide /usr/bin/llvm-ar (llvm-ar) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-as to provide /usr/bin/llvm-as (llvm-as) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/bugpoint to provide /usr/bin/bugpoint (bugpoint) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llc to provide /usr/bin/llc (llc) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-dis to provide /usr/bin/llvm-dis (llvm-dis) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/lli to provide /usr/bin/lli (lli) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-link to provide /usr/bin/llvm-link (llvm-link) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-mc to provide /usr/bin/llvm-mc (llvm-mc) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-nm to provide /usr/bin/llvm-nm (llvm-nm) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-objdump to provide /usr/bin/llvm-objdump (llvm-objdump) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-ranlib to provide /usr/bin/llvm-ranlib (llvm-ranlib) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-readobj to provide /usr/bin/llvm-readobj (llvm-readobj) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-rtdyld to provide /usr/bin/llvm-rtdyld (llvm-rtdyld) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-size to provide /usr/bin/llvm-size (llvm-size) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/opt to provide /usr/bin/opt (opt) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/verify-uselistorder to provide /usr/bin/verify-uselistorder (verify-uselistorder) in auto mode
                        // update-alternatives: using /usr/lib/llvm-3.6/bin/llvm-config to provide /usr/bin/llvm-config (llvm-config) in auto mode
                        // /usr/lib/jvm/java-7-openjdk-amd64/bin/java.jinfo: error while loading shared libraries: libc++.so.1: cannot open shared object file: No such file or directory
                        //
                        // Therefore, we generate an informational exception here.
                        throw new Exception($"The '{zipAlignCommand.FileName} {zipAlignCommand.Arguments}' command failed. The error code was {zipAlignCommand.Process.ExitCode}. Make sure libc++.so is available on your system. On Ubuntu, install libc++-dev. The process output was: {zipAlignCommand.StandardError} (error) {zipAlignCommand.StandardOutput} (out).");
                    }

                    throw new Exception($"The '{zipAlignCommand.FileName} {zipAlignCommand.Arguments}' command failed. The error code was {zipAlignCommand.Process.ExitCode}. The process output was: {zipAlignCommand.StandardError} (error) {zipAlignCommand.StandardOutput} (out).");
                }

                // Only move if we are not in verifyOnly mode
                // 0 means "data is aligned at all offsets", even non 4-byte aligned
                if (!verifyOnly)
                {
                    // If the signing operation succeeded, move the .apk file to the output directory
                    File.Delete(fullPackagePath);
                    // The package is deleted first because File.Move throws when the destination
                    // already exists.
                    File.Move(tempFile.FileName, fullPackagePath);
                }
            }
        }
    }
}
