using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// The licence of this installation: reads the licence files, verifies each against the
    /// licence public key, and checks what the valid licence allows.
    /// </summary>
    /// <remarks>
    /// A licence file is a JSON object whose <c>license</c> property holds the licence body (the
    /// JSON of a <see cref="License"/>, base64-encoded) and whose <c>signature</c> property holds
    /// the RSA SHA-256 signature of that body, base64-encoded.
    /// </remarks>
    public class LicenseInformation
    {
        /// <summary>
        /// The kind of licence named in the validation errors that are logged.
        /// </summary>
        private const string LicenseType = "Dalrilor";

        private readonly string[] licensePaths;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInformation"/> class that holds
        /// a licence which has already been read.
        /// </summary>
        /// <param name="license">The licence, or <see langword="null"/> if there is none.</param>
        /// <remarks>It has no licence files, so <see cref="Load"/> leaves it without a licence.</remarks>
        public LicenseInformation(License license)
        {
            this.licensePaths = Array.Empty<string>();
            this.Current = license;
            this.LicenseErrors = Array.Empty<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInformation"/> class and loads the
        /// licence from the licence files.
        /// </summary>
        /// <param name="licensePaths">The paths of the licence files, in order of preference.</param>
        public LicenseInformation(IEnumerable<string> licensePaths)
        {
            if (licensePaths == null)
            {
                throw new ArgumentNullException(nameof(licensePaths));
            }

            this.licensePaths = licensePaths.ToArray();
            this.Load();
        }

        /// <summary>
        /// Gets the valid licence, or <see langword="null"/> if no licence file holds one.
        /// </summary>
        public License Current { get; private set; }

        /// <summary>
        /// Gets the reasons why licence files failed to validate, one for each file.
        /// </summary>
        public string[] LicenseErrors { get; private set; }

        /// <summary>
        /// Reads the licence files again. The first file that validates becomes the
        /// <see cref="Current"/> licence; each file that fails adds its reason to
        /// <see cref="LicenseErrors"/>.
        /// </summary>
        public void Load()
        {
            License current = null;
            List<string> errors = new List<string>();

            foreach (string path in this.licensePaths.Where(File.Exists))
            {
                string error;
                License license = Read(path, out error);

                if (license == null)
                {
                    LicenseEventSource.Instance.ValidationError(LicenseType, path, error);
                    errors.Add($"The license at {path} is not valid: {error}");
                }
                else if (current == null)
                {
                    current = license;
                }
            }

            this.Current = current;
            this.LicenseErrors = errors.ToArray();
        }

        /// <summary>
        /// Determines whether the grace period, in which sessions may run without a licence,
        /// lasts. No grace period is granted: nothing records a date from which one could run.
        /// </summary>
        /// <returns><see langword="false"/>.</returns>
        public bool InGracePeriod()
        {
            return false;
        }

        /// <summary>
        /// Ensures that the licence allows an application type on a kind of device.
        /// </summary>
        /// <param name="applicationType">The application types, each of which the licence must grant.</param>
        /// <param name="deviceType">The kind of device the licence must cover.</param>
        /// <exception cref="LicenseException">There is no licence, or it does not allow this.</exception>
        public void EnsureLicensed(ApplicationType applicationType, DeviceType deviceType)
        {
            License license = this.Current;

            if (license == null
                || (license.SupportedApplicationTypes & applicationType) != applicationType
                || (license.DeviceType != DeviceType.All && license.DeviceType != deviceType))
            {
                throw new LicenseException($"Your license does not allow you to use {applicationType} for {deviceType} devices.");
            }
        }

        /// <summary>
        /// Reads and verifies one licence file.
        /// </summary>
        /// <returns>The licence, or <see langword="null"/> with the reason in <paramref name="error"/>.</returns>
        private static License Read(string path, out string error)
        {
            SignedLicense file;

            try
            {
                file = JsonConvert.DeserializeObject<SignedLicense>(File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                LicenseEventSource.Instance.LicenseOpenError(ex.Message);
                error = "The file could not be read as a license. " + ex.Message;
                return null;
            }

            byte[] body;
            byte[] signature;

            try
            {
                body = Convert.FromBase64String(file?.License ?? string.Empty);
                signature = Convert.FromBase64String(file?.Signature ?? string.Empty);
            }
            catch (FormatException)
            {
                body = signature = Array.Empty<byte>();
            }

            if (body.Length == 0 || signature.Length == 0)
            {
                error = "The file holds no signed license.";
                return null;
            }

            using (Stream publicKey = IO.EmbeddedResources.LicensePublicKey)
            {
                if (publicKey == null)
                {
                    error = "The license public key is not available, so the signature cannot be verified.";
                    return null;
                }

                using (RSA rsa = RSA.Create())
                using (StreamReader reader = new StreamReader(publicKey))
                {
                    rsa.ImportFromPem(reader.ReadToEnd());

                    if (!rsa.VerifyData(body, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        error = "The signature does not match the license.";
                        return null;
                    }
                }
            }

            License license = JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(body));

            if (license.Expires < DateTimeOffset.Now)
            {
                error = $"The license expired on {license.Expires:d}.";
                return null;
            }

            if (IsRevoked(license.LicenseToken))
            {
                error = "The license has been revoked.";
                return null;
            }

            error = null;
            return license;
        }

        /// <summary>
        /// Determines whether the revocation list names a licence token.
        /// </summary>
        private static bool IsRevoked(Guid licenseToken)
        {
            using (Stream list = IO.EmbeddedResources.LicenseRevocationList)
            {
                if (list == null)
                {
                    LicenseEventSource.Instance.RevocationListOpenError("The list is not available.");
                    return false;
                }

                using (StreamReader reader = new StreamReader(list))
                {
                    return JsonConvert.DeserializeObject<Guid[]>(reader.ReadToEnd()).Contains(licenseToken);
                }
            }
        }

        /// <summary>
        /// The content of a licence file.
        /// </summary>
        private class SignedLicense
        {
            [JsonProperty("license")]
            public string License { get; set; }

            [JsonProperty("signature")]
            public string Signature { get; set; }
        }
    }
}
