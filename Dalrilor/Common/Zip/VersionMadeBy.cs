namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// The system which made a zip entry: the upper byte of "version made by" (zip file format,
    /// section 4.4.2).
    /// </summary>
    internal enum VersionMadeBy : byte
    {
        MsDos = 0,
        Amiga = 1,
        OpenVms = 2,
        Unix = 3,
        VmCms = 4,
        AtariSt = 5,
        Os2 = 6,
        Macintosh = 7,
        ZSystem = 8,
        CPM = 9,
        WindowsNtfs = 10,
        Mvs = 11,
        Vse = 12,
        AcornRisc = 13,
        VFat = 14,
        AlternateMvs = 15,
        BeOS = 16,
        Tandem = 17,
        Os400 = 18,
        OSX = 19
    }
}
