using Claunia.PropertyList;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Text;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// The pairing record of a device: the identity of the host that the user trusted on the
    /// device, kept by usbmuxd. Its certificates and keys are used to start TLS with the device.
    /// </summary>
    public class PairingRecord
    {
        /// <summary>
        /// Gets or sets the ID of the host.
        /// </summary>
        public string HostId { get; set; }

        /// <summary>
        /// Gets or sets the system BUID of the host.
        /// </summary>
        public string SystemBUID { get; set; }

        /// <summary>
        /// Gets or sets the certificate of the host, which it presents to the device.
        /// </summary>
        public X509Certificate HostCertificate { get; set; }

        /// <summary>
        /// Gets or sets the private key of the host certificate.
        /// </summary>
        public AsymmetricKeyParameter HostPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets the root certificate which signed the host and device certificates.
        /// </summary>
        public X509Certificate RootCertificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate of the device.
        /// </summary>
        public X509Certificate DeviceCertificate { get; set; }

        /// <summary>
        /// Gets or sets the Wi-Fi MAC address of the device.
        /// </summary>
        public string WiFiMacAddress { get; set; }

        /// <summary>
        /// Reads a pairing record from the property list usbmuxd returns.
        /// </summary>
        /// <param name="data">
        /// The property list, XML or binary.
        /// </param>
        /// <returns>
        /// The pairing record.
        /// </returns>
        public static PairingRecord ReadFromData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var dict = (NSDictionary)PropertyListParser.Parse(data);

            return new PairingRecord
            {
                HostId = GetString(dict, "HostID"),
                SystemBUID = GetString(dict, "SystemBUID"),
                WiFiMacAddress = GetString(dict, "WiFiMACAddress"),
                HostCertificate = ReadPem(dict, "HostCertificate") as X509Certificate,
                RootCertificate = ReadPem(dict, "RootCertificate") as X509Certificate,
                DeviceCertificate = ReadPem(dict, "DeviceCertificate") as X509Certificate,
                HostPrivateKey = ReadPem(dict, "HostPrivateKey") switch
                {
                    AsymmetricCipherKeyPair pair => pair.Private,
                    AsymmetricKeyParameter key => key,
                    _ => null,
                },
            };
        }

        private static string GetString(NSDictionary dict, string key)
        {
            return dict.TryGetValue(key, out NSObject value) ? value.ToObject() as string : null;
        }

        private static object ReadPem(NSDictionary dict, string key)
        {
            if (!dict.TryGetValue(key, out NSObject value) || !(value is NSData data))
            {
                return null;
            }

            using (var reader = new StringReader(Encoding.ASCII.GetString(data.Bytes)))
            {
                return new PemReader(reader).ReadObject();
            }
        }
    }
}
