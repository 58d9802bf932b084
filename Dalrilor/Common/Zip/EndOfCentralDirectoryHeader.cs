/*
 * Fields of a zip end-of-central-directory record; a record read from disk is valid when Signature
 * equals Magic.
 */
namespace Dalrilor.Common.Zip
{
    internal struct EndOfCentralDirectoryHeader
    {
        public const uint Magic = 0x06054b50;

        public uint Signature;

        public ushort DiskNumber;

        public ushort CentralDirectoryStartDiskNumber;

        public ushort CentralDirectoryRecordsOnDisk;

        public ushort CentralDirectoryRecords;

        /// <summary>
        /// Size of the central directory in bytes.
        /// </summary>
        public uint Size;

        public uint CentralDirectoryOffset;
    }
}
