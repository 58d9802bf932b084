using Claunia.PropertyList;
using System;
using System.Buffers.Binary;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents a
    /// <see href="https://developer.apple.com/library/mac/documentation/Cocoa/Conceptual/Archiving/Archiving.html#//apple_ref/doc/uid/10000047i">keyed archive file</see>
    /// that can be serialized and deserialized.
    /// </summary>
    public class NSKeyedArchive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NSKeyedArchive"/> class.
        /// </summary>
        public NSKeyedArchive()
            : this(new NSDictionary(), NSKeyedArchiveOrder.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NSKeyedArchive"/> class.
        /// </summary>
        /// <param name="archive">The existing archive to build on.</param>
        /// <param name="order">The order to use.</param>
        public NSKeyedArchive(NSDictionary archive, NSKeyedArchiveOrder order = NSKeyedArchiveOrder.Default)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            this.Archive = archive;

            // An existing version is kept; only a new archive gets 100000.
            if (!this.Archive.ContainsKey("$version"))
            {
                this.Version = 100000;
            }

            // The order in which the keys are created decides the order they are written, so Vato
            // puts $archiver and $top before $objects.
            if (order == NSKeyedArchiveOrder.Vato)
            {
                this.EnsureArchiver();
                this.EnsureTop();
                this.EnsureObjects();
            }
            else
            {
                this.EnsureObjects();
                this.EnsureArchiver();
                this.EnsureTop();
            }
        }

        /// <summary>
        /// Gets the underlying <see cref="NSDictionary"/> representing this archive.
        /// </summary>
        public NSDictionary Archive { get; private set; }

        /// <summary>
        /// Gets or sets the version of the archive file.
        /// </summary>
        public int Version
        {
            get
            {
                return ((NSNumber)this.Archive["$version"]).ToInt();
            }

            set
            {
                this.Archive["$version"] = new NSNumber(value);
            }
        }

        public string Archiver
        {
            get
            {
                return ((NSString)this.Archive["$archiver"]).Content;
            }

            set
            {
                this.Archive["$archiver"] = new NSString(value);
            }
        }

        public NSDictionary Top
        {
            get
            {
                return (NSDictionary)this.Archive["$top"];
            }
        }

        public NSArray Objects
        {
            get
            {
                return (NSArray)this.Archive["$objects"];
            }

            private set
            {
                this.Archive["$objects"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a function that determines whether a particular value should be deduplicated
        /// when it is added to the archive. The function returns <see langword="true"/> if a value
        /// should be deduplicated, and <see langword="false"/> if it should not be deduplicated.
        /// When no function is set, all values are deduplicated.
        /// </summary>
        public Func<NSObject, bool>? DeduplicateValues { get; set; }

        /// <summary>
        /// Adds an object to this archive, and returns the uid which refers to the object.
        /// </summary>
        /// <param name="value">The value to add.</param>
        /// <returns>The uid of the object.</returns>
        public UID AddObject(NSObject value)
        {
            var objects = this.Objects;
            int index;

            // If deduplication is enabled for a particular object, and we already
            // know about it, re-use the existing uid
            if ((this.DeduplicateValues == null || this.DeduplicateValues(value)) && objects.Contains(value))
            {
                // Contains and IndexOf use the NSArray equality of the plist library, not the
                // comparers in this namespace.
                index = objects.IndexOf(value);
            }
            else
            {
                index = this.Objects.Count;
                this.Objects.Add(value);
            }

            byte[]? bytes = null;

            // The UID uses as few big-endian bytes as the index needs: 5 takes 1 byte, 300 takes 2
            // bytes (0x01 0x2C), and 70000 takes 4.
            if (index <= byte.MaxValue)
            {
                bytes = [(byte)index];
            }
            else if (index <= ushort.MaxValue)
            {
                bytes = new byte[2];
                BinaryPrimitives.WriteUInt16BigEndian(bytes, (ushort)index);
            }
            else
            {
                bytes = new byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)index);
            }

            return new UID(bytes);
        }

        /// <summary>
        /// Ensures that the archive contains a '$objects' array, which initially
        /// holds the "$null" value.
        /// </summary>
        private void EnsureObjects()
        {
            if (!this.Archive.ContainsKey("$objects"))
            {
                // Index 0 always holds the "$null" marker, so UID 0 stands for null.
                this.Archive["$objects"] = new NSArray(new NSObject[]
                {
                    new NSString("$null"),
                });
            }
        }

        private void EnsureArchiver()
        {
            if (!this.Archive.ContainsKey("$archiver"))
            {
                // Only set when missing, so an archive that is loaded keeps its own archiver name.
                this.Archiver = "NSKeyedArchiver";
            }
        }

        private void EnsureTop()
        {
            if (!this.Archive.ContainsKey("$top"))
            {
                this.Archive["$top"] = new NSDictionary();
            }
        }
    }
}
