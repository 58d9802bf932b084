namespace Dalrilor.Common.Android.Dex
{
    /// <summary>
    /// The type of the items a <see cref="MapItem"/> points to, as stored in the map list of a dex
    /// file.
    /// </summary>
    internal enum ItemType : ushort
    {
        HeaderItem = 0x0000,
        StringIdentifierItem = 0x0001,
        TypeIdentifierItem = 0x0002,
        PrototypeIdentifierItem = 0x0003,
        FieldIdentifierItem = 0x0004,
        MethodIdentifierItem = 0x0005,
        ClassDefinitionItem = 0x0006,
        CallSiteIdentifierItem = 0x0007,
        MethodHandleItem = 0x0008,
        MapList = 0x1000,
        TypeList = 0x1001,
        AnnotationSetReferenceList = 0x1002,
        AnnotationSetItem = 0x1003,
        ClassDataItem = 0x2000,
        CodeItem = 0x2001,
        StringDataItem = 0x2002,
        DebugInfoItem = 0x2003,
        AnnotationItem = 0x2004,
        EncodedArrayItem = 0x2005,
        AnnotationsDirectoryItem = 0x2006,
    }
}
