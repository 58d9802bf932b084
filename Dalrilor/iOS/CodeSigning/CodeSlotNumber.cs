namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The slots of an embedded code signature. The values 1 to 7 double as the special slots of
    /// a code directory, whose hashes are stored in front of the hashes of the code pages.
    /// </summary>
    public enum CodeSlotNumber : uint
    {
        /// <summary>
        /// The (first) code directory.
        /// </summary>
        CodeDirectory = 0,

        /// <summary>
        /// The hash of the Info.plist of the bundle.
        /// </summary>
        InfoSlot = 1,

        /// <summary>
        /// The requirements blob.
        /// </summary>
        RequirementsSlot = 2,

        /// <summary>
        /// The hash of the resource seal, <c>_CodeSignature/CodeResources</c>.
        /// </summary>
        ResourceDirSlot = 3,

        /// <summary>
        /// The application-specific slot.
        /// </summary>
        ApplicationSlot = 4,

        /// <summary>
        /// The entitlements blob (an XML property list).
        /// </summary>
        EntitlementSlot = 5,

        /// <summary>
        /// The entitlements in DER form.
        /// </summary>
        DerEntitlementSlot = 7,

        /// <summary>
        /// The first alternate code directory, which uses another hash type.
        /// </summary>
        CodeDirectory2 = 0x1000,

        /// <summary>
        /// The CMS signature over the code directory.
        /// </summary>
        BlobWrapper = 0x10000,
    }
}
