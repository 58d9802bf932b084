/*
 * Extra signed attribute for the signers: an OID plus the DER bytes of an ASN.1 SET holding its
 * values.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Asn1;

    public class SignedAttribute
    {
        public DerObjectIdentifier Oid { get; set; }

        public byte[] Value { get; set; }
    }
}
