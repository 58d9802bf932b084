namespace Dalrilor.iOS.CodeSigning.Requirements
{
    /// <summary>
    /// The operation codes of a compiled code requirement expression. The two high bits are
    /// flags that tell an evaluator how to treat an operation it does not know.
    /// </summary>
    public enum ExprOp : uint
    {
        False = 0,
        True = 1,
        Ident = 2,
        AppleAnchor = 3,
        AnchorHash = 4,
        InfoKeyValue = 5,
        And = 6,
        Or = 7,
        CDHash = 8,
        Not = 9,
        InfoKeyField = 10,
        CertField = 11,
        TrustedCert = 12,
        TrustedCerts = 13,
        CertGeneric = 14,
        AppleGenericAnchor = 15,
        EntitlementField = 16,
        CertPolicy = 17,
        NamedAnchor = 18,
        NamedCode = 19,
        Platform = 20,
        Notarized = 21,
        CertFieldDate = 22,
        LegacyDevID = 23,

        /// <summary>
        /// Flag: an unknown operation with this flag evaluates to false.
        /// </summary>
        GenericFalse = 0x80000000,

        /// <summary>
        /// Flag: an unknown operation with this flag is skipped.
        /// </summary>
        GenericSkip = 0x40000000,
    }
}
