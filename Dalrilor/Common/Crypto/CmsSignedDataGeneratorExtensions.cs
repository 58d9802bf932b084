/*
 * Lets callers pass certificates straight to a CmsSignedDataGenerator by wrapping them in a Bouncy
 * Castle collection store, the form the generator's own AddCertificates accepts. Calling it with
 * no certificates adds an empty store.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Store;
    using System;
    using System.Collections.ObjectModel;

    public static class CmsSignedDataGeneratorExtensions
    {
        public static void AddCertificates(this CmsSignedDataGenerator generator, params X509Certificate[] certificates)
        {
            if (generator == null)
            {
                throw new ArgumentNullException(nameof(generator));
            }

            Collection<X509Certificate> certColl = new Collection<X509Certificate>();

            foreach (X509Certificate certificate in certificates)
            {
                certColl.Add(certificate);
            }

            X509CollectionStoreParameters parameters = new X509CollectionStoreParameters(certColl);
            IX509Store x509CollectionCertStore = X509StoreFactory.Create("CERTIFICATE/COLLECTION", parameters);
            generator.AddCertificates(x509CollectionCertStore);
        }
    }
}
