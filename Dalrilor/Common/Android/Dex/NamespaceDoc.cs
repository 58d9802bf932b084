namespace Dalrilor.Common.Android.Dex
{
    /// <summary>
    /// Android Dalvik dex File Format
    /// Based on https://android.googlesource.com/platform/dalvik/+/5bc50ed3fc4b605219252ed153658dba55894f4a/libdex/DexFile.c
    /// and https://android.googlesource.com/platform/dalvik/+/5bc50ed3fc4b605219252ed153658dba55894f4a/libdex/DexFile.h
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
