/*
 * Parses a seekable dex stream into lookup lists and then into class definitions. Each Read method
 * fills one list, and each relies on the lists before it, so ReadHeader must run first, followed
 * by strings, types, prototypes, method identifiers and class definitions; Load performs them in
 * that order. Later tables refer to earlier ones by index into those lists, and each lookup
 * indexes them directly. Each Read method clears its own list before refilling it, so repeating a
 * call replaces the results rather than appending to them. ReadMap and ValidateHeader are separate
 * steps that Load does not call.
 */
using ICSharpCode.SharpZipLib.Checksum;
using Dalrilor.Common.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.Common.Android.Dex
{
    /// <summary>
    /// Loads info from a dex (Dalvik Executable) file into .NET structures.
    /// For documentation of the .dex format, see:
    /// http://source.android.com/tech/dalvik/dex-format.html
    /// </summary>
    public class DexReader
    {
        /// <summary>
        /// The dex magic number.
        /// </summary>
        private static readonly byte[] DexMagic = new byte[] { 0x64, 0x65, 0x78, 0x0a, 0x30, 0x33, 0x35, 0x00 };

        /// <summary>
        /// ReadHeader compares the header's EndianTag with this value to decide whether the header
        /// has to be read again in the other byte order.
        /// </summary>
        public const uint EndianConstant = 0x12345678;
        public const uint ReverseEndianConstant = 0x78563412;

        /// <summary>
        /// Remains null until ReadHeader runs, and is then true only when the tag matched
        /// EndianConstant exactly.
        /// </summary>
        private bool? isLittleEndian;

        /// <summary>
        /// Each list is indexed by the position of its entry in the matching dex table, so entry i
        /// stands for table index i. Class definitions are keyed by their type descriptor instead.
        /// </summary>
        private List<MapItem> map;
        private List<string> strings;
        private List<string> typeIdentifiers;
        private List<PrototypeIdentifier> prototypeIdentifiers;
        private List<MethodIdentifier> methodIdentifiers;
        private Dictionary<string, ClassDefinition> classDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="DexReader"/> class.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> which contains the contents of a dex file;
        /// for instance an <see cref="FileStream"/> which points to a dex file.
        /// </param>
        public DexReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.Stream = stream;
            // The reader is created with leaveOpen set to true, so disposing it does not close the
            // stream; the caller keeps ownership of the stream.
            this.Reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);

            this.map = new List<MapItem>();
            this.strings = new List<string>();
            this.typeIdentifiers = new List<string>();
            this.prototypeIdentifiers = new List<PrototypeIdentifier>();
            this.methodIdentifiers = new List<MethodIdentifier>();
            this.classDefinitions = new Dictionary<string, ClassDefinition>();
        }

        public Stream Stream { get; private set; }

        public BinaryReader Reader { get; private set; }

        /// <summary>
        /// Gets an index of the strings which are used in the dex file.
        /// </summary>
        /// <value>
        /// The strings used in the dex file.
        /// </value>
        public IReadOnlyList<string> Strings => this.strings;

        /// <summary>
        /// Gets an index of the types which are defined in the dex file.
        /// </summary>
        /// <value>
        /// The types defined in the dex file.
        /// </value>
        public IReadOnlyList<string> TypeIdentifiers => this.typeIdentifiers;

        /// <summary>
        /// Gets an index of the prototypes which are defined in the dex file.
        /// </summary>
        public IReadOnlyList<PrototypeIdentifier> PrototypeIdentifiers => this.prototypeIdentifiers;

        public IReadOnlyList<MethodIdentifier> MethodIdentifiers => this.methodIdentifiers;

        public IReadOnlyDictionary<string, ClassDefinition> ClassDefinitions => this.classDefinitions;

        /// <summary>
        /// Stays null until ReadHeader has passed all its checks; every other Read method, and
        /// ValidateHeader, throws InvalidOperationException while it is null.
        /// </summary>
        internal DexHeader? Header { get; private set; }

        /// <summary>
        /// Gets the map which describes the layout of the dex file. The map is not
        /// guranteed to be complete.
        /// </summary>
        internal IReadOnlyList<MapItem> Map => this.map;

        /// <summary>
        /// Loads the DEX file. Loads the file header, the strings and all
        /// other information which is contained in the file.
        /// </summary>
        public void Load()
        {
            // The order matters because each step's guards check that the earlier lists are
            // filled. For example, calling ReadMethodIdentifiers before ReadPrototypeIdentifiers
            // throws InvalidOperationException unless the file has no prototypes.
            this.ReadHeader();
            this.ReadStrings();
            this.ReadTypeIdentifiers();
            this.ReadPrototypeIdentifiers();
            this.ReadMethodIdentifiers();
            this.ReadClassDefinitions();
        }

        /// <summary>
        /// Reads the DEX file header.
        /// </summary>
        /// <exception cref="DexFormatException">
        /// The dex file header is corrupted.
        /// </exception>
        public void ReadHeader()
        {
            this.Reader.BaseStream.Seek(0, SeekOrigin.Begin);

            // The header is first read with the default overload, and its endian tag decides
            // whether that read was valid.
            DexHeader header = this.Reader.ReadStruct<DexHeader>();
            this.isLittleEndian = header.EndianTag == EndianConstant;

            if (!this.isLittleEndian.Value)
            {
                this.Reader.BaseStream.Seek(0, SeekOrigin.Begin);
                // When the tag does not match, the header is read again from offset 0 through the
                // overload that takes the endianness flag, here passed as true.
                header = this.Reader.ReadStruct<DexHeader>(!this.isLittleEndian.Value);
            }

            // Only the first four bytes and the eighth byte of the magic are compared, so bytes
            // four to six may differ from DexMagic without failing the check.
            if (!header.Magic.Take(4).SequenceEqual(DexMagic.Take(4)) || !header.Magic.Skip(7).SequenceEqual(DexMagic.Skip(7)))
            {
                throw new DexFormatException();
            }

            // The declared header size must equal the marshaled size of DexHeader, and the
            // declared file size must equal the stream length; otherwise the offsets read later
            // cannot be relied on.
            if (header.HeaderSize != (uint)System.Runtime.InteropServices.Marshal.SizeOf<DexHeader>())
            {
                throw new DexFormatException();
            }

            if (header.FileSize != this.Reader.BaseStream.Length)
            {
                throw new DexFormatException();
            }

            this.Header = header;
        }

        /// <summary>
        /// Recomputes the Adler-32 checksum of the file and throws DexFormatException if it differs
        /// from the header's value. ReadHeader must run first, and the stream is left positioned at
        /// its end.
        /// </summary>
        public void ValidateHeader()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            DexHeader header = this.Header.Value;

            ICSharpCode.SharpZipLib.Checksum.Adler32 checksum = new ICSharpCode.SharpZipLib.Checksum.Adler32();

            // Offset 12 skips the eight magic bytes and the four checksum bytes, because the
            // checksum covers the rest of the file only.
            this.Reader.BaseStream.Seek(12, SeekOrigin.Begin);
            byte[] buffer = new byte[4096];

            int read;
            while ((read = this.Reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                checksum.Update(new ArraySegment<byte>(buffer, 0, read));
            }

            if (header.Checksum != checksum.Value)
            {
                throw new DexFormatException();
            }
        }

        /// <summary>
        /// Reads the map which describes the structure of the dex file.
        /// </summary>
        public void ReadMap()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            // The map is cleared before reading, so a repeated call does not duplicate items. The
            // map list at MapOffset starts with a count, and that many MapItem structs follow it.
            this.map.Clear();

            this.Reader.BaseStream.Seek(this.Header.Value.MapOffset, SeekOrigin.Begin);

            MapList mapList = this.Reader.ReadStruct<MapList>();
            for (int i = 0; i < mapList.Count; i++)
            {
                MapItem mapItem = this.Reader.ReadStruct<MapItem>();
                this.map.Add(mapItem);
            }
        }

        /// <summary>
        /// Reads the DEX strings. These strings are used througout the DEX file.
        /// </summary>
        public void ReadStrings()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            this.strings.Clear();

            var header = this.Header.Value;
            if (header.StringIdentifiersSize == 0)
            {
                return;
            }

            this.Reader.BaseStream.Seek(header.StringIdentifiersOffset, SeekOrigin.Begin);

            // All the identifier items are read first, because each of them points elsewhere;
            // reading them in one sequential pass avoids seeking back into the identifier table
            // after every string.
            List<StringIdentifierItem> stringIdentifiers = new List<StringIdentifierItem>();

            for (int i = 0; i < header.StringIdentifiersSize; i++)
            {
                StringIdentifierItem stringIdentifier = this.Reader.ReadStruct<StringIdentifierItem>();
                stringIdentifiers.Add(stringIdentifier);
            }

            foreach (StringIdentifierItem stringIdentifier in stringIdentifiers)
            {
                this.Reader.BaseStream.Seek(stringIdentifier.StringDataOffset, SeekOrigin.Begin);

                // Each string's data starts with a ULEB128 length, and that many characters are
                // then read using the reader's UTF-8 encoding.
                uint length = this.Reader.ReadUleb128();
                char[] value = this.Reader.ReadChars((int)length);

                this.strings.Add(new string(value));
            }
        }

        public void ReadTypeIdentifiers()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            var header = this.Header.Value;
            // This check confirms that ReadStrings has filled the string list; without it, the
            // descriptor lookup below would fail with an index error.
            if (this.strings.Count < header.StringIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            this.typeIdentifiers.Clear();
            if (header.TypeIdentifiersSize == 0)
            {
                return;
            }

            this.Reader.BaseStream.Seek(header.TypeIdsOffset, SeekOrigin.Begin);

            List<TypeIdentifierItem> typeIdentifiers = new List<TypeIdentifierItem>();

            for (int i = 0; i < header.TypeIdentifiersSize; i++)
            {
                TypeIdentifierItem typeIdentifier = this.Reader.ReadStruct<TypeIdentifierItem>();
                typeIdentifiers.Add(typeIdentifier);
            }

            foreach (TypeIdentifierItem typeIdentifier in typeIdentifiers)
            {
                // A type identifier is just the index of its descriptor string.
                string descriptor = this.strings[(int)typeIdentifier.DescriptorIndex];
                this.typeIdentifiers.Add(descriptor);
            }
        }

        public void ReadPrototypeIdentifiers()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            DexHeader header = this.Header.Value;
            if (this.strings.Count < header.StringIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            // This check requires that type identifiers are loaded, because return and parameter
            // types are looked up in that list.
            if (this.typeIdentifiers.Count < header.TypeIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            this.prototypeIdentifiers.Clear();
            if (header.PrototypeIdentifiersSize == 0)
            {
                return;
            }

            this.Reader.BaseStream.Seek(header.PrototypeIdentifiersOffset, SeekOrigin.Begin);

            for (int i = 0; i < header.PrototypeIdentifiersSize; i++)
            {
                PrototypeIdentifierItem prototypeIdentifier = this.Reader.ReadStruct<PrototypeIdentifierItem>();

                PrototypeIdentifier prototype = new PrototypeIdentifier()
                {
                    Shorty = strings[(int)prototypeIdentifier.ShortyIndex],
                    ReturnType = this.TypeIdentifiers[(int)prototypeIdentifier.ReturntypeIndex],
                };

                // Read prototype parameters
                if (prototypeIdentifier.ParametersOffset > 0)
                {
                    // A parameter offset of zero means the prototype takes no parameters.
                    // Otherwise the position is saved, because prototype items are contiguous and
                    // the next one must be read from where this one ended.
                    long position = this.Stream.Position;
                    this.Stream.Seek(prototypeIdentifier.ParametersOffset, SeekOrigin.Begin);

                    TypeList typeList = this.Reader.ReadStruct<TypeList>();
                    for (int j = 0; j < typeList.Count; j++)
                    {
                        TypeItem type = this.Reader.ReadStruct<TypeItem>();
                        prototype.ParameterTypes.Add(this.TypeIdentifiers[(int)type.TypeIndex]);
                    }

                    this.Stream.Seek(position, SeekOrigin.Begin);
                }

                this.prototypeIdentifiers.Add(prototype);
            }
        }

        public void ReadMethodIdentifiers()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            DexHeader header = this.Header.Value;

            if (this.strings.Count < header.StringIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            if (this.typeIdentifiers.Count < header.TypeIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            if (this.prototypeIdentifiers.Count < header.PrototypeIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            this.methodIdentifiers.Clear();
            if (header.MethodIdentifiersSize == 0)
            {
                return;
            }

            // Setting Position has the same effect as Seek from the beginning.
            this.Stream.Position = header.MethodIdentifiersOffset;

            for (int i = 0; i < header.MethodIdentifiersSize; i++)
            {
                MethodIdentifierItem methodItem = this.Reader.ReadStruct<MethodIdentifierItem>();
                // The class, prototype and name are all resolved at this point, so each
                // MethodIdentifier holds direct references to its resolved class, prototype and
                // name.
                MethodIdentifier methodIdentifier = new MethodIdentifier()
                {
                    TypeIndex = methodItem.ClassIndex,
                    Type = this.typeIdentifiers[(int)methodItem.ClassIndex],
                    Prototype = this.prototypeIdentifiers[(int)methodItem.ProtoTypeIndex],
                    Name = this.strings[(int)methodItem.NameIndex],
                };

                this.methodIdentifiers.Add(methodIdentifier);
            }
        }

        public void ReadClassDefinitions()
        {
            if (!this.Header.HasValue)
            {
                throw new InvalidOperationException();
            }

            var header = this.Header.Value;

            this.classDefinitions.Clear();
            if (header.ClassDefinitionsSize == 0)
            {
                return;
            }

            // Unlike the earlier guards, these require exact counts. They run only when there is
            // at least one class, because an empty class table returns before reaching them.
            if (this.methodIdentifiers.Count != header.MethodIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            if (this.typeIdentifiers.Count != header.TypeIdentifiersSize)
            {
                throw new InvalidOperationException();
            }

            this.Stream.Seek(header.ClassDefinitionsOffset, SeekOrigin.Begin);

            for (int i = 0; i < header.ClassDefinitionsSize; i++)
            {
                ClassDefinitionItem classDefinition = this.Reader.ReadStruct<ClassDefinitionItem>();

                ClassDefinition definition = new ClassDefinition();
                definition.Name = this.typeIdentifiers[(int)classDefinition.ClassIndex];
                definition.AccessFlags = classDefinition.AccessFlags;
                // A superclass index of uint.MaxValue marks a class with no superclass, and is
                // stored as a null SuperClassName.
                definition.SuperClassName = classDefinition.SuperClassIndex == uint.MaxValue ? null : this.typeIdentifiers[(int)classDefinition.SuperClassIndex];

                // Get interfaces
                if (classDefinition.InterfacesOffset > 0)
                {
                    // The stream position is restored after reading the interface list, so that
                    // the next ClassDefinitionItem is read from the right place.
                    long position = this.Stream.Position;
                    this.Stream.Seek(classDefinition.InterfacesOffset, SeekOrigin.Begin);

                    TypeList typeList = this.Reader.ReadStruct<TypeList>();
                    for (int j = 0; j < typeList.Count; j++)
                    {
                        TypeItem type = this.Reader.ReadStruct<TypeItem>();
                        definition.Interfaces.Add(this.TypeIdentifiers[(int)type.TypeIndex]);
                    }

                    this.Stream.Seek(position, SeekOrigin.Begin);
                }

                definition.SourceFileIndex = classDefinition.SourceFileIndex;

                // Read class data
                if (classDefinition.ClassDataOffset > 0)
                {
                    // First read the data header:
                    // http://source.android.com/devices/tech/dalvik/dex-format.html#encoded-field-format
                    long position = this.Stream.Position;
                    this.Stream.Seek(classDefinition.ClassDataOffset, SeekOrigin.Begin);

                    // Class data starts with four ULEB128 counts, and the field and method entries
                    // follow them in that order.
                    uint staticFieldsSize = this.Reader.ReadUleb128();
                    uint instanceFieldsSize = this.Reader.ReadUleb128();
                    uint directMethodsSize = this.Reader.ReadUleb128();
                    uint virtualMethodsSize = this.Reader.ReadUleb128();

                    // Field entries are not kept; each one's two ULEB128 values are read only to
                    // move the stream past it to the method entries.
                    for (int j = 0; j < staticFieldsSize; j++)
                    {
                        uint fieldIndex = this.Reader.ReadUleb128();
                        uint accessFlags = this.Reader.ReadUleb128();
                    }

                    for (int j = 0; j < instanceFieldsSize; j++)
                    {
                        uint fieldId = this.Reader.ReadUleb128();
                        uint accessFlags = this.Reader.ReadUleb128();
                    }

                    uint methodIndex = 0;
                    for (int j = 0; j < directMethodsSize; j++)
                    {
                        // Method indices are stored as differences from the previous entry. For
                        // example, the values 3, 1 and 4 resolve to method identifiers 3, 4 and 8.
                        methodIndex += this.Reader.ReadUleb128();
                        AccessFlags methodAccessFlags = (AccessFlags)this.Reader.ReadUleb128();
                        uint codeOffset = this.Reader.ReadUleb128();

                        definition.DirectMethods.Add(new Method() { AccessFlags = methodAccessFlags, CodeOffset = codeOffset, MethodIdentifier = this.methodIdentifiers[(int)methodIndex] });
                    }

                    // The running index restarts at zero because the virtual method list is
                    // delta-encoded on its own.
                    methodIndex = 0;
                    for (int j = 0; j < virtualMethodsSize; j++)
                    {
                        methodIndex += this.Reader.ReadUleb128();
                        AccessFlags methodAccessFlags = (AccessFlags)this.Reader.ReadUleb128();
                        uint codeOffset = this.Reader.ReadUleb128();

                        definition.VirtualMethods.Add(new Method() { AccessFlags = methodAccessFlags, CodeOffset = codeOffset, MethodIdentifier = this.methodIdentifiers[(int)methodIndex] });
                    }

                    this.Stream.Seek(position, SeekOrigin.Begin);
                }

                // Dictionary.Add throws ArgumentException if two class definitions have the same
                // type descriptor.
                this.classDefinitions.Add(definition.Name, definition);
            }
        }
    }
}
