/*
 * Signs an APK in place with JAR signing. It builds a manifest with a SHA-1 digest for each
 * package entry, a signature file that digests the manifest and each of its sections, and a PKCS#7
 * block over the signature file. Sign(Keystore, alias) runs the steps in order: it removes the
 * existing signature, stores MANIFEST.MF, then the .SF file, then the .RSA file, and each step
 * needs the bytes of the step before. Entry digests are cached in hashes, so the signature file
 * reuses the digests already computed for the manifest. Long "Name:" headers are wrapped to the
 * manifest line limit, and GetEntryName joins the wrapped lines again when sections are read back.
 */
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.Crypto;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrilor.Automation.Android
{
    internal class JarSigner
    {
        public JarSigner(ApkPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            this.sha = SHA1.Create();
            this.Package = package;
        }

        /// <summary>
        /// Manifest line limit in bytes, counting the line break; ExceedsMaxLineLength subtracts
        /// the break and, for continuation lines, the leading space.
        /// </summary>
        public const int MaxLineLength = 72;
        private static readonly Encoding ManifestEncoding = Encoding.UTF8;
        /// <summary>
        /// Every ComputeHash overload goes through this one SHA1 object.
        /// </summary>
        private SHA1 sha;
        /// <summary>
        /// Base64 SHA-1 of each entry's content, keyed by entry name and kept for the instance's
        /// lifetime, so an entry changed after its first hash keeps its old digest.
        /// </summary>
        private readonly Dictionary<string, string> hashes = new Dictionary<string, string>();

        public ApkPackage Package { get; protected set; }

        /// <summary>
        /// Opened read-write because signing rewrites the package in place.
        /// </summary>
        public static void Sign(string path, Keystore store, string alias)
        {
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                Sign(stream, store, alias);
            }
        }

        public static void Sign(Stream stream, Keystore store, string alias)
        {
            using (ApkPackage package = new ApkPackage(stream, false))
            {
                JarSigner signer = new JarSigner(package);
                signer.Sign(store, alias);
            }
        }

        public string GenerateManifestFile()
        {
            StringBuilder manifestBuilder = new StringBuilder();

            manifestBuilder.AppendLineW("Manifest-Version: 1.0");
            manifestBuilder.AppendLineW("Created-By: 1.8.0_31 (Oracle Corporation)");
            manifestBuilder.AppendLineW();

            foreach (string entryName in this.Package.GetEntries())
            {
                manifestBuilder.Append(this.GetManifestFileBlock(entryName));
            }

            return manifestBuilder.ToString();
        }

        public string GenerateSignatureFile()
        {
            byte[] serializedManifest = this.Package.JavaManifest;
            return this.GenerateSignatureFile(serializedManifest);
        }

        public string GenerateSignatureFile(byte[] manifest)
        {
            StringBuilder signatureFileBuilder = new StringBuilder();
            signatureFileBuilder.AppendLineW("Signature-Version: 1.0");

            string serializedManifest = ManifestEncoding.GetString(manifest);
            // Sections are expected to be separated by a blank CRLF line: the first piece is the
            // main section and the rest are per-entry sections. An empty manifest yields no
            // pieces, and lines[0] then throws.
            string[] lines = serializedManifest.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Restore the section separator which was removed by the split
            serializedManifest = lines[0] + "\r\n\r\n";

            byte[] header = ManifestEncoding.GetBytes(serializedManifest);
            byte[] headerHash = this.ComputeHash(header);

            signatureFileBuilder.Append("SHA1-Digest-Manifest-Main-Attributes: ");
            signatureFileBuilder.Append(Convert.ToBase64String(headerHash));
            signatureFileBuilder.AppendLineW();

            byte[] manifestHash = this.ComputeHash(manifest);

            signatureFileBuilder.Append("SHA1-Digest-Manifest: ");
            signatureFileBuilder.AppendLineW(Convert.ToBase64String(manifestHash));
            signatureFileBuilder.AppendLineW("Created-By: 1.8.0_31 (Oracle Corporation)");
            signatureFileBuilder.AppendLineW();

            foreach (string section in lines.Skip(1))
            {
                string entryName = GetEntryName(section);

                foreach (string name in SplitEntryName("Name: " + entryName))
                {
                    signatureFileBuilder.AppendLineW(name);
                }

                signatureFileBuilder.Append("SHA1-Digest: ");
                // The digest is taken over a block rebuilt from the archive by
                // GetManifestFileBlock, not over the section text. It therefore matches only a
                // manifest that GenerateManifestFile produced for the same entries.
                signatureFileBuilder.Append(this.GetManifestFileBlockHash(entryName));
                signatureFileBuilder.AppendLineW();
                signatureFileBuilder.AppendLineW();
            }

            return signatureFileBuilder.ToString();
        }

        public void VerifySignature(string signatureName)
        {
            using (Stream p7sStream = this.Package.OpenSignature(signatureName))
            using (MemoryStream p7sCopy = new MemoryStream())
            using (Stream signatureStream = this.Package.OpenSignatureFile(signatureName))
            using (MemoryStream signatureCopy = new MemoryStream())
            {
                p7sStream.CopyTo(p7sCopy);
                byte[] p7s = p7sCopy.ToArray();

                signatureStream.CopyTo(signatureCopy);

                // The .SF bytes are supplied as the signed content, so the .RSA data is treated as
                // a signature detached from that content.
                CmsSignedData data = new CmsSignedData(new CmsProcessableByteArray(signatureCopy.ToArray()), p7s);
                data.CheckSignature(false);
            }
        }

        public void Sign(Keystore store, string alias)
        {
            // Example: alias "mykeyalias" becomes MYKEYALI, which names both the .SF and the .RSA
            // entries.
            string signatureName = alias.Substring(0, Math.Min(8, alias.Length)).ToUpper();

            // Runs before GenerateManifestFile, so the manifest lists the package as it stands
            // after the removal.
            this.Package.RemoveSignature();

            // Generate a manifest file
            string manifest = this.GenerateManifestFile();

            // Serialize and store the manifest
            byte[] serializedManifest = ManifestEncoding.GetBytes(manifest);
            // The manifest bytes are stored first because the .SF file digests exactly these
            // bytes.
            this.Package.AddSignatureEntry("MANIFEST.MF", serializedManifest);

            // Generate a signature file
            string signature = this.GenerateSignatureFile(serializedManifest);

            // Serialize and store the signature file
            byte[] serializedSignature = ManifestEncoding.GetBytes(signature);
            this.Package.AddSignatureEntry($"{signatureName}.SF", serializedSignature);

            // Retrieve the certificate and private key for the specified alias
            X509Certificate2 cert = store.PrivateKeys[alias].GetCertificateWithKey();

            // Create a pk7 signature
            byte[] p7s = new BouncyCastleSigner2().Sign(cert, null, DateTime.Now, serializedSignature, null);

            // Store the pk7 signature
            Package.AddSignatureEntry($"{signatureName}.RSA", p7s);
        }

        internal static string GetEntryName(string entry)
        {
            StringBuilder name = new StringBuilder();
            bool first = true;

            using (StringReader reader = new StringReader(entry))
            {
                while (reader.Peek() > 0)
                {
                    string line = reader.ReadLine();

                    if (first)
                    {
                        // Name is in the form "Name: [entry name]"
                        string value = line.Split(new string[] { ": " }, StringSplitOptions.None)[1];
                        // Only the text between the first and second ": " is kept, so a name that
                        // contains ": " is cut off there.
                        name.Append(value);

                        first = false;
                    }
                    else
                    {
                        // Continuation lines start with one space, and the first line without that
                        // space, such as SHA1-Digest, ends the name. Example: "Name: res/a"
                        // followed by " bc.png" yields res/abc.png.
                        if (line[0] != ' ')
                        {
                            break;
                        }

                        name.Append(line.Substring(1));
                    }
                }
            }

            return name.ToString();
        }

        /// <summary>
        /// Wraps a header into lines that fit the limit. Example: an 86-byte ASCII "Name: ..." line
        /// becomes a 70-character first line plus a continuation made of a space and the remaining
        /// 16 characters.
        /// </summary>
        internal static string[] SplitEntryName(string entryName)
        {
            if (!ExceedsMaxLineLength(entryName, true))
            {
                return new string[] { entryName };
            }

            IList<string> lines = new List<string>();

            while (entryName.Length > 0)
            {
                // Takes the longest prefix whose UTF-8 byte count fits, using the first-line limit
                // only while lines is still empty.
                string next = new string(entryName.TakeWhile((s, i) => !ExceedsMaxLineLength(entryName.Substring(0, i + 1), lines.Count == 0)).ToArray());

                if (lines.Count > 0)
                {
                    lines.Add(" " + next);
                }
                else
                {
                    lines.Add(next);
                }

                entryName = entryName.Substring(next.Count());
            }

            return lines.ToArray();
        }

        internal static bool ExceedsMaxLineLength(string line, bool firstLine)
        {
            // Counts UTF-8 bytes rather than characters, so multibyte names wrap sooner; 72 minus
            // the 2-byte CRLF leaves 70 bytes for a first line.
            int maxLineLength = MaxLineLength - ManifestEncoding.GetByteCount("\r\n");

            if (!firstLine)
            {
                // A continuation line gets one byte less, 69, because the space added in
                // SplitEntryName is not part of the checked text.
                maxLineLength -= ManifestEncoding.GetByteCount(" ");
            }

            return ManifestEncoding.GetByteCount(line) > maxLineLength;
        }

        /// <summary>
        /// Produces the text written to MANIFEST.MF and also the input to the .SF per-entry digest,
        /// so both calls must return identical text; the cached file hash keeps the digest line the
        /// same.
        /// </summary>
        private string GetManifestFileBlock(string entryName)
        {
            StringBuilder entryHeader = new StringBuilder();

            foreach (string name in SplitEntryName("Name: " + entryName))
            {
                entryHeader.AppendLineW(name);
            }

            entryHeader.Append("SHA1-Digest: ");
            entryHeader.Append(this.GetFileHash(entryName));
            entryHeader.AppendLineW();
            entryHeader.AppendLineW();

            return entryHeader.ToString();
        }

        private string GetFileHash(string entryName)
        {
            if (!hashes.ContainsKey(entryName))
            {
                byte[] hash = null;

                using (Stream stream = this.Package.Archive.GetEntryStream(entryName))
                {
                    hash = this.ComputeHash(stream);
                }

                this.hashes.Add(entryName, Convert.ToBase64String(hash));
            }

            return hashes[entryName];
        }

        private string GetManifestFileBlockHash(string entryName)
        {
            string manifestBlock = this.GetManifestFileBlock(entryName);
            byte[] bytes = ManifestEncoding.GetBytes(manifestBlock);
            return Convert.ToBase64String(this.ComputeHash(bytes));
        }

        private byte[] ComputeHash(byte[] data) => this.ComputeHash<byte[]>((sha, d) => sha.ComputeHash(d), data);

        private byte[] ComputeHash(Stream stream) => this.ComputeHash<Stream>((sha, s) => sha.ComputeHash(s), stream);

        /// <summary>
        /// Lets the byte-array and stream overloads share the single SHA1 instance.
        /// </summary>
        private byte[] ComputeHash<T>(Func<SHA1, T, byte[]> hasher, T input)
        {
            return hasher.Invoke(this.sha, input);
        }
    }
}
