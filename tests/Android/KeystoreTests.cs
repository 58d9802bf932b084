/*
 * Opens the debug keystore embedded as a resource, first through DefaultKeystore with its password
 * and then directly. A wrong password has to throw. A null password opens the keystore without
 * checking its integrity signature, so SignaturesMatch reports false, yet the key entry and its
 * one-certificate chain are still read.
 */
using System.Security.Cryptography;
using Dalrilor.Automation.Calabash.Android;
using Dalrilor.Common.Android;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    public class KeystoreTests
    {
        [Fact]
        public void TheDebugKeystoreOpensWithItsPasswordAndItsKeyDecrypts()
        {
            Keystore keystore = DefaultKeystore.Open();

            // With the right password the keystore's integrity signature is checked and matches.
            Assert.True(keystore.SignaturesMatch());
            var certificate = keystore.PrivateKeys["androiddebugkey"].GetCertificateWithKey();
            Assert.True(certificate.HasPrivateKey);
            Assert.Equal("CN=Android Debug, O=Android, C=US", certificate.Subject);
        }

        [Fact]
        public void AWrongPasswordIsRejectedAndNoPasswordSkipsTheCheck()
        {
            using (var stream = typeof(Keystore).Assembly.GetManifestResourceStream("Dalrilor.Automation.RootDir.Automation.Android.settings.debug.keystore"))
            {
                Assert.Throws<CryptographicException>(() => Keystore.Open(stream, "wrong"));
            }

            // The resource is opened again because the first stream was disposed by its using
            // block.
            using (var stream = typeof(Keystore).Assembly.GetManifestResourceStream("Dalrilor.Automation.RootDir.Automation.Android.settings.debug.keystore"))
            {
                Keystore keystore = Keystore.Open(stream, null);
                Assert.False(keystore.SignaturesMatch());
                Assert.Single(keystore.PrivateKeys["androiddebugkey"].Chain);
            }
        }
    }
}
