/*
 * Reads a compiled Android resource table from a seekable stream and turns it into a
 * ResourcePackageGroup of packages, types, configurations and values. The constructor only stores
 * and rewinds the stream, and all parsing happens in ReadResources. ReadResources walks the chunks
 * strictly forward, carrying two pieces of state from step to step: chunkHeader, the most recently
 * read header, and resourcesPosition, the offset where the current chunk began. Per-package type
 * and key string pools give names to types and entries. Configuration fields pass through the
 * private Convert methods, some of which throw on an unknown value while others fall back to Any.
 */
using AndroidXml;
using AndroidXml.Res;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValueType = AndroidXml.Res.ValueType;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Parses a compiled resource table: a table header, a global string pool, then per package a
    /// type pool, a key pool and type-spec/type chunks.
    /// </summary>
    public class AndroidResources
    {
        public AndroidResources(Stream stream)
        {
            // The null check comes first, so a null argument fails before Position is touched.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The stream is rewound here, but ReadResources reads from its current position, so it
            // is meant to be called once per rewind.
            if (stream.Position != 0)
            {
                // Reading or setting Position throws NotSupportedException on a stream that cannot
                // seek, so only seekable streams get past this constructor; ReadResources also
                // seeks freely.
                stream.Position = 0;
            }

            // Only the reference is kept and no bytes are read here, so malformed data surfaces as
            // exceptions from ReadResources rather than from construction.
            this.Stream = stream;
        }

        /// <summary>
        /// Set once by the constructor and never replaced; outside code can read it but not assign
        /// it.
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// Parses the whole table in one forward pass. A chunk of an unexpected kind or a misplaced
        /// header ends the call with AndroidResourcesException, and a type chunk without a matching
        /// spec ends it with InvalidDataException. No partial group is returned on failure.
        /// </summary>
        public ResourcePackageGroup ReadResources()
        {
            // The group is filled in stages: Strings is set once from the global pool, and
            // Packages gets one entry per package in file order.
            var group = new ResourcePackageGroup();
            // Disposing the ResReader at the end of this block may also dispose Stream, which
            // limits ReadResources to one call per instance.
            using (var reader = new ResReader(this.Stream))
            {
                // The resource table starts with a RES_TABLE_TYPE header.
                var chunkHeader = reader.ReadResChunk_header();
                // Any other chunk type at offset zero, such as the start of a different kind of
                // compiled file, is rejected before anything else is read.
                if (chunkHeader.Type != AndroidXml.Res.ResourceType.RES_TABLE_TYPE)
                {
                    // The exception carries no message, so callers only learn that the layout did
                    // not match what this parser expects.
                    throw new AndroidResourcesException();
                }

                // This is followed by a RES_TABLE_TYPE header.
                var resTableHeader = reader.ReadResTable_header(chunkHeader);

                // Every resource table must contain at least one package.
                if (resTableHeader.PackageCount < 1)
                {
                    // With a count of zero the package loop below would never run and an empty
                    // group would come back, so the table is rejected here instead.
                    throw new AndroidResourcesException();
                }

                // The resource table header is followed by a global string pool.
                chunkHeader = reader.ReadResChunk_header();
                // The global pool must come directly after the table header; nothing may sit
                // between them.
                if (chunkHeader.Type != AndroidXml.Res.ResourceType.RES_STRING_POOL_TYPE)
                {
                    throw new AndroidResourcesException();
                }

                // The pool header has to be read first because it describes how the string data
                // that follows is laid out.
                var stringPoolHeader = reader.ReadResStringPool_header(chunkHeader);
                var globalStringPool = reader.ReadResStringPool(stringPoolHeader);

                // Only the decoded strings are kept on the group; the pool object itself is not
                // stored.
                group.Strings = globalStringPool.StringData;

                // After the global string pool, packages are stored.
                chunkHeader = reader.ReadResChunk_header();
                // chunkHeader is read ahead before the loop; each pass consumes the header read by
                // the previous step, so these reads must stay in this order.
                for (int i = 0; i < resTableHeader.PackageCount; i++)
                {
                    // On the first pass chunkHeader is the header read just before the loop, and
                    // on later passes it is whichever header stopped the inner loops of the
                    // previous package. A package count larger than the number of packages
                    // actually present therefore fails here.
                    if (chunkHeader.Type != AndroidXml.Res.ResourceType.RES_TABLE_PACKAGE_TYPE)
                    {
                        throw new AndroidResourcesException();
                    }

                    // The package header supplies the Id and Name copied into the ResourcePackage
                    // below.
                    var package = reader.ReadResTable_package(chunkHeader);

                    // After the package header, a type string pool is stored.
                    chunkHeader = reader.ReadResChunk_header();
                    // Unlike the global pool, the chunk type is not checked here; the header is
                    // read as a string pool header directly.
                    stringPoolHeader = reader.ReadResStringPool_header(chunkHeader);
                    // This pool holds the type names, looked up below by the 0-based type id.
                    var typeStringPool = reader.ReadResStringPool(stringPoolHeader);

                    // After the package header, a key string pool is stored.
                    chunkHeader = reader.ReadResChunk_header();
                    stringPoolHeader = reader.ReadResStringPool_header(chunkHeader);
                    // This pool holds the entry names, looked up below by each entry's Key.
                    var keyStringPool = reader.ReadResStringPool(stringPoolHeader);

                    // Chunk offsets below (EntriesStart, Size) are relative to the start of a
                    // chunk's header, so the position is recorded before reading that header.
                    long resourcesPosition = reader.BaseStream.Position;

                    // After the strings, resources are stored.
                    chunkHeader = reader.ReadResChunk_header();


                    // The package name is a fixed-length field padded with NULs, so the padding is
                    // stripped; for example "app\0\0" becomes "app". Index is always 0 here.
                    var resourcePackage = new ResourcePackage
                    {
                        Id = package.Id,
                        Name = package.Name.Replace("\0", string.Empty),
                        Index = 0
                    };


                    // Type-spec chunks are read until another chunk type or the end of the stream
                    // is reached.
                    while (reader.BaseStream.Position < reader.BaseStream.Length && chunkHeader.Type == AndroidXml.Res.ResourceType.RES_TABLE_TYPE_SPEC_TYPE)
                    {
                        // The spec header is read here, and the skip that follows advances by Size
                        // minus HeaderSize. That skip assumes this call leaves the stream exactly
                        // at the end of the header, and it means only the type id is taken from a
                        // spec chunk.
                        var typeSpec = reader.ReadResTable_typeSpec(chunkHeader);

                        // types is an array of ResTable_config items. There are typeSpec.EntryCount items in the list.
                        reader.BaseStream.Position += (chunkHeader.Size - chunkHeader.HeaderSize);

                        // Type IDs on disk are 1-based while pool indexes are 0-based; RawID 1
                        // maps to index 0 in the type string pool.
                        uint typeId = typeSpec.RawID - 1;

                        // For example, RawID 3 becomes typeId 2, which selects the third name in
                        // the type pool.
                        string typeName = typeStringPool.GetString(typeId);

                        // The unqualified ResourceType here is the package-model type, not the
                        // chunk-kind enum that is written out in full as
                        // AndroidXml.Res.ResourceType. TypeId repeats the same 0-based value, and
                        // the type-chunk lookup below matches on it.
                        var resourceType = new ResourceType(resourcePackage)
                        {
                            TypeId = typeSpec.RawID - 1,

                            TypeName = typeName
                        };
                        // The type is registered before its type chunks are read, so the lookup in
                        // the inner loop can find it.
                        resourcePackage.ResourceTypes.Add(resourceType);

                        // After the type spec, there will be RES_TABLE_TYPE_TYPEs

                        resourcesPosition = reader.BaseStream.Position;

                        // The header after a spec is either a type chunk for it, another spec, or
                        // the header of the next package, which the outer loop checks.
                        chunkHeader = reader.ReadResChunk_header();

                        // Each consecutive type chunk describes one configuration, for example a
                        // locale or a density, with its own set of entries.
                        while (reader.BaseStream.Position < reader.BaseStream.Length && chunkHeader.Type == AndroidXml.Res.ResourceType.RES_TABLE_TYPE_TYPE)
                        {
                            // The type header provides Config, EntryCount and EntriesStart, which
                            // the steps below rely on.
                            var resTableType = reader.ReadResTable_type(chunkHeader);

                            // SingleOrDefault throws if two specs in this package share a type ID.
                            var type = resourcePackage.ResourceTypes.SingleOrDefault(t => t.TypeId == resTableType.RawID - 1);

                            // A type chunk must be preceded, somewhere earlier in this package, by
                            // a spec with the same id.
                            if (type == null)
                            {
                                throw new InvalidDataException($"A RES_TABLE_TYPE_TYPE entry was found for type {resTableType.RawID - 1}, but no matching RES_TABLE_TYPE_SPEC_TYPE entry was found.");
                            }

                            // types is an array of ResTable_config items. There are header.EntryCount items in the list.

                            if (reader.BaseStream.Position != resourcesPosition + chunkHeader.HeaderSize)
                            {
                                // After the type header, the stream must sit exactly HeaderSize
                                // bytes past the chunk start; for example, a chunk at 2000 with
                                // HeaderSize 76 requires position 2076. This confirms the offset
                                // array, which is read next, begins where expected.
                                throw new AndroidResourcesException();
                            }

                            // Numeric fields such as MCC, MNC, the screen dimensions and the
                            // platform version are copied unchanged. Locale char arrays lose their
                            // NUL padding, and the remaining fields are translated into this
                            // library's enums.
                            var resourceConfig = new ResourceConfig(resourceType)
                            {
                                Mcc = resTableType.Config.IMSI_MCC,
                                Mnc = resTableType.Config.IMSI_MNC,
                                Region = CharArrayToString(resTableType.Config.LocaleCountry),
                                Language = CharArrayToString(resTableType.Config.LocaleLanguage),
                                LayoutDirection = this.ConvertLayoutDirection(resTableType.Config.ScreenConfigLayoutDirection),
                                SmallestWidth = resTableType.Config.ScreenConfigSmallestScreenWidthDp,
                                AvailableWidth = resTableType.Config.ScreenSizeDpWidth,
                                AvailableHeight = resTableType.Config.ScreenSizeDpHeight,
                                ScreenSize = this.ConvertScreenSize(resTableType.Config.ScreenConfigScreenSize),
                                ScreenAspect = this.ConvertScreenAspect(resTableType.Config.ScreenConfigScreenLong),
                                ScreenOrientation = this.ConvertScreenOrientation(resTableType.Config.ScreenTypeOrientation),
                                UIMode = this.ConvertUIMode(resTableType.Config.ScreenConfigUIModeType),
                                NightMode = this.ConvertNightMode(resTableType.Config.ScreenConfigUIModeNight),
                                ScreenPixelDensity = this.ConvertScreenPixelDensity(resTableType.Config.ScreenTypeDensity),
                                TouchScreenType = this.ConvertTouchScreenType(resTableType.Config.ScreenTypeTouchscreen),
                                KeyboardAvailability = this.ConvertKeyboardAvailability(resTableType.Config.InputKeysHidden),
                                PrimaryTextInputMethod = this.ConvertPrimaryTextInputMethod(resTableType.Config.InputKeyboard),
                                NavigationKeyAvailability = this.ConvertNavigationKeyAvailability(resTableType.Config.InputNavHidden),
                                NonTouchNavigationMethod = this.ConvertNonTouchNavigationMethod(resTableType.Config.InputNavigation),
                                PlatformVersion = resTableType.Config.VersionSdk                                                                                              
                            };
                            // The configuration is attached to the type found by id, so later type
                            // chunks for the same id add further configurations to that same list.
                            type.ResourceConfig.Add(resourceConfig);

                            // All offsets are read first, because reading each entry moves the
                            // stream away from the offset array.
                            var entryOffsets = new List<uint>();
                            // The array holds exactly EntryCount 32-bit offsets, read back to back
                            // right after the header.
                            for (int entryIndex = 0; entryIndex < resTableType.EntryCount; entryIndex++)
                            {
                                entryOffsets.Add(reader.ReadUInt32());
                            }

                            // The loop runs over the saved offsets, so entryIndex matches the
                            // entry's slot in the type rather than counting only the entries that
                            // are present.
                            for (int entryIndex = 0; entryIndex < entryOffsets.Count; entryIndex++)
                            {
                                uint offset = entryOffsets[entryIndex];
                                // uint.MaxValue (0xFFFFFFFF) marks an entry with no value in this
                                // configuration; the resource index is kept since Id is
                                // entryIndex.
                                if (offset == uint.MaxValue)
                                {
                                    // This entry does not exist.
                                    continue;
                                }

                                // An entry sits at chunk start + EntriesStart + its offset; for
                                // example 1000 + 84 + 16 gives position 1100.
                                reader.BaseStream.Position = resourcesPosition + resTableType.EntriesStart + offset;

                                // The entry header gives Flags and Key; for a simple entry the
                                // value follows it directly.
                                var resTableEntry = reader.ReadResTable_entry();

                                // Key is an index into this package's key pool, not into the
                                // global pool.
                                string resourceName = keyStringPool.GetString(resTableEntry.Key);

                                // Flags is stored as raw bits, and Id is the entry's index within
                                // its type, not a full package/type/entry identifier.
                                var resourceValue = new ResourceValue(resourceConfig)
                                {
                                    Name = resourceName,
                                    Flags = (uint)resTableEntry.Flags,
                                    Id = entryIndex
                                };
                                // The value is listed before its data is decoded. Complex entries,
                                // and data types the switch below does not list, keep Value at its
                                // default.
                                resourceConfig.Resources.Add(resourceValue);

                                // FLAG_COMPLEX is tested as a single bit, so other flag bits set
                                // alongside it do not change this choice.
                                if ((resTableEntry.Flags & ResTable_entry.EntryFlags.FLAG_COMPLEX) == ResTable_entry.EntryFlags.FLAG_COMPLEX)
                                {
                                    // Complex (map) entries are re-read from their start using the
                                    // larger map entry header, which includes the child count.
                                    reader.BaseStream.Position = resourcesPosition + resTableType.EntriesStart + offset;
                                    // The map entry header includes Count, the number of map items
                                    // that follow it.
                                    var map = reader.ReadResTable_map_entry();

                                    for (int parentEntry = 0; parentEntry < map.Count; parentEntry++)
                                    {
                                        var mapEntry = reader.ReadResTable_map();
                                    }
                                }
                                else
                                {
                                    // For a simple entry, one Res_value is read from the position
                                    // just after the entry header.
                                    Res_value value = reader.ReadRes_value();

                                    // The data type chooses which view of the raw value is stored.
                                    // For example, TYPE_INT_DEC and TYPE_INT_HEX both give an int,
                                    // and all four colour formats give the same DrawingColorValue.
                                    switch (value.DataType)
                                    {
                                        case ValueType.TYPE_ATTRIBUTE:
                                            resourceValue.Value = value.StringValue;
                                            break;
                                        case ValueType.TYPE_FLOAT:
                                            resourceValue.Value = value.FloatValue;
                                            break;
                                        case ValueType.TYPE_INT_BOOLEAN:
                                            // Any nonzero value counts as true; for example, 1 and
                                            // 0xFFFFFFFF both give true, and only 0 gives false.
                                            resourceValue.Value = (value.IntValue != 0);
                                            break;
                                        case ValueType.TYPE_INT_DEC:
                                            resourceValue.Value = value.IntValue;
                                            break;
                                        case ValueType.TYPE_INT_HEX:
                                            resourceValue.Value = value.IntValue;
                                            break;
                                        case ValueType.TYPE_STRING:
                                            resourceValue.Value = value.StringValue;
                                            break;
                                        case ValueType.TYPE_REFERENCE:
                                            // References are stored as ReferenceValue and are not
                                            // resolved against other entries here.
                                            resourceValue.Value = value.ReferenceValue;
                                            break;
                                        case ValueType.TYPE_INT_COLOR_ARGB8:
                                        case ValueType.TYPE_INT_COLOR_ARGB4:
                                        case ValueType.TYPE_INT_COLOR_RGB8:
                                        case ValueType.TYPE_INT_COLOR_RGB4:
                                            resourceValue.Value = value.DrawingColorValue;
                                            break;
                                    }
                                }
                            }

                            // Jumping to the declared chunk end skips padding and any bytes the
                            // entry reads left unread, whatever the reads above consumed.
                            reader.BaseStream.Position = resourcesPosition + chunkHeader.Size;
                            // From here on, resourcesPosition is the start of the next chunk, so
                            // the next type chunk's EntriesStart and Size are measured from the
                            // right place.
                            resourcesPosition = reader.BaseStream.Position;

                            // The next header is only read when bytes remain, so at the end of the
                            // stream chunkHeader keeps the old type and the loop conditions stop
                            // on Position instead.
                            if (reader.BaseStream.Position < reader.BaseStream.Length)
                            {
                                chunkHeader = reader.ReadResChunk_header();
                            }
                        }
                    }

                    // The package is added only after all its spec and type chunks have been read.
                    // At this point chunkHeader is already the next package's header, or the last
                    // header read if the stream has ended.
                    group.Packages.Add(resourcePackage);
                }
            }

            // On success the group holds the global strings and one package per PackageCount.
            return group;
        }

        /// <summary>
        /// Fixed-size char fields such as a locale are NUL-padded; removing the NULs turns "en\0"
        /// into "en" and an all-NUL field into an empty string.
        /// </summary>
        private static string CharArrayToString(char[] value)
        {
            // A null array passes through as null, as opposed to the empty string an all-NUL array
            // gives.
            if (value == null)
            {
                return null;
            }

            return new string(value).Replace("\0", string.Empty);
        }

        /// <summary>
        /// These converters throw on an unknown value, so one unrecognised configuration field
        /// aborts the whole ReadResources call.
        /// </summary>
        private LayoutDirection ConvertLayoutDirection(AndroidXml.Res.ConfigScreenLayoutDirection configScreenLayoutDirection)
        {
            switch (configScreenLayoutDirection)
            {
                case AndroidXml.Res.ConfigScreenLayoutDirection.ACONFIGURATION_LAYOUTDIR_ANY:
                    return LayoutDirection.Any;
                case AndroidXml.Res.ConfigScreenLayoutDirection.ACONFIGURATION_LAYOUTDIR_LTR:
                    return LayoutDirection.LeftToRight;
                case AndroidXml.Res.ConfigScreenLayoutDirection.ACONFIGURATION_LAYOUTDIR_RTL:
                    return LayoutDirection.RightToLeft;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configScreenLayoutDirection));
            }
        }

        /// <summary>
        /// Only the five navigation values listed are accepted; anything else throws and aborts the
        /// read.
        /// </summary>
        private NonTouchNavigationMethod ConvertNonTouchNavigationMethod(AndroidXml.Res.ConfigNavigation configNavigation)
        {
            switch (configNavigation)
            {
                case ConfigNavigation.ACONFIGURATION_NAVIGATION_ANY:
                    return NonTouchNavigationMethod.Any;
                case ConfigNavigation.ACONFIGURATION_NAVIGATION_DPAD:
                    return NonTouchNavigationMethod.DPad;
                case ConfigNavigation.ACONFIGURATION_NAVIGATION_NONAV:
                    return NonTouchNavigationMethod.NoNav;
                case ConfigNavigation.ACONFIGURATION_NAVIGATION_TRACKBALL:
                    return NonTouchNavigationMethod.Trackball;
                case ConfigNavigation.ACONFIGURATION_NAVIGATION_WHEEL:
                    return NonTouchNavigationMethod.Wheel;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configNavigation));
            }
        }

        /// <summary>
        /// NO maps to NavExposed and YES maps to NavHidden, so the names invert the sense of
        /// "hidden".
        /// </summary>
        private NavigationKeyAvailability ConvertNavigationKeyAvailability(ConfigNavHidden configNavHidden)
        {
            switch (configNavHidden)
            {
                case ConfigNavHidden.ACONFIGURATION_NAVHIDDEN_ANY:
                    return NavigationKeyAvailability.Any;
                case ConfigNavHidden.ACONFIGURATION_NAVHIDDEN_NO:
                    return NavigationKeyAvailability.NavExposed;
                case ConfigNavHidden.ACONFIGURATION_NAVHIDDEN_YES:
                    return NavigationKeyAvailability.NavHidden;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configNavHidden));
            }
        }

        /// <summary>
        /// The 12-key value maps to the enum member _12key as it is written.
        /// </summary>
        private PrimaryTextInputMethod ConvertPrimaryTextInputMethod(ConfigKeyboard configKeyboard)
        {
            switch (configKeyboard)
            {
                case ConfigKeyboard.ACONFIGURATION_KEYBOARD_12KEY:
                    return PrimaryTextInputMethod._12key;
                case ConfigKeyboard.ACONFIGURATION_KEYBOARD_ANY:
                    return PrimaryTextInputMethod.Any;
                case ConfigKeyboard.ACONFIGURATION_KEYBOARD_NOKEYS:
                    return PrimaryTextInputMethod.NoKeys;
                case ConfigKeyboard.ACONFIGURATION_KEYBOARD_QWERTY:
                    return PrimaryTextInputMethod.Qwerty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configKeyboard));
            }
        }

        /// <summary>
        /// Four values are recognised, including SOFT, which maps to KeysSoft.
        /// </summary>
        private KeyboardAvailability ConvertKeyboardAvailability(ConfigKeysHidden configKeysHidden)
        {
            switch (configKeysHidden)
            {
                case ConfigKeysHidden.ACONFIGURATION_KEYSHIDDEN_ANY:
                    return KeyboardAvailability.Any;
                case ConfigKeysHidden.ACONFIGURATION_KEYSHIDDEN_NO:
                    return KeyboardAvailability.KeysExposed;
                case ConfigKeysHidden.ACONFIGURATION_KEYSHIDDEN_SOFT:
                    return KeyboardAvailability.KeysSoft;
                case ConfigKeysHidden.ACONFIGURATION_KEYSHIDDEN_YES:
                    return KeyboardAvailability.KeysHidden;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configKeysHidden));
            }
        }

        /// <summary>
        /// Unlike the throwing converters, touchscreen, density, UI mode and orientation map
        /// unknown values to Any.
        /// </summary>
        private TouchScreenType ConvertTouchScreenType(ConfigTouchscreen configTouchscreen)
        {
            switch (configTouchscreen)
            {
                case ConfigTouchscreen.ACONFIGURATION_TOUCHSCREEN_FINGER:
                    return TouchScreenType.Finger;
                case ConfigTouchscreen.ACONFIGURATION_TOUCHSCREEN_NOTOUCH:
                    return TouchScreenType.NoTouch;
                case ConfigTouchscreen.ACONFIGURATION_TOUCHSCREEN_ANY:
                default:
                    return TouchScreenType.Any;
            }
        }

        /// <summary>
        /// NONE maps to NoDpi, which stays distinct from DEFAULT and from unknown values, both of
        /// which become Any.
        /// </summary>
        private ScreenPixelDensity ConvertScreenPixelDensity(ConfigDensity configDensity)
        {
            switch (configDensity)
            {
                case ConfigDensity.ACONFIGURATION_DENSITY_LOW:
                    return ScreenPixelDensity.LDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_MEDIUM:
                    return ScreenPixelDensity.MDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_HIGH:
                    return ScreenPixelDensity.HDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_XHIGH:
                    return ScreenPixelDensity.XHDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_XXHIGH:
                    return ScreenPixelDensity.XXHdpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_XXXHIGH:
                    return ScreenPixelDensity.XXXHdpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_TV:
                    return ScreenPixelDensity.TVDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_NONE:
                    return ScreenPixelDensity.NoDpi;
                case ConfigDensity.ACONFIGURATION_DENSITY_DEFAULT:
                default:
                    return ScreenPixelDensity.Any;
            }
        }

        /// <summary>
        /// Night mode has three accepted values; any other value throws, like the layout direction
        /// converter.
        /// </summary>
        private NightMode ConvertNightMode(ConfigUIModeNight configUIModeNight)
        {
            switch (configUIModeNight)
            {
                case ConfigUIModeNight.ACONFIGURATION_UI_MODE_NIGHT_ANY:
                    return NightMode.Any;
                case ConfigUIModeNight.ACONFIGURATION_UI_MODE_NIGHT_NO:
                    return NightMode.NotNight;
                case ConfigUIModeNight.ACONFIGURATION_UI_MODE_NIGHT_YES:
                    return NightMode.Night;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configUIModeNight));
            }
        }

        /// <summary>
        /// Only car, desk and television are told apart; every other type value falls through to
        /// Any.
        /// </summary>
        private UIMode ConvertUIMode(ConfigUIModeType configUIModeType)
        {
            switch (configUIModeType)
            {
                case ConfigUIModeType.ACONFIGURATION_UI_MODE_TYPE_CAR:
                    return UIMode.Car;
                case ConfigUIModeType.ACONFIGURATION_UI_MODE_TYPE_DESK:
                    return UIMode.Desk;
                case ConfigUIModeType.ACONFIGURATION_UI_MODE_TYPE_TELEVISION:
                    return UIMode.Television;
                case ConfigUIModeType.ACONFIGURATION_UI_MODE_TYPE_ANY:
                default:
                    return UIMode.Any;
            }
        }

        /// <summary>
        /// Only landscape and portrait are told apart; every other orientation becomes Any.
        /// </summary>
        private ScreenOrientation ConvertScreenOrientation(ConfigOrientation configOrientation)
        {
            switch (configOrientation)
            {
                case ConfigOrientation.ACONFIGURATION_ORIENTATION_LAND:
                    return ScreenOrientation.Landscape;
                case ConfigOrientation.ACONFIGURATION_ORIENTATION_PORT:
                    return ScreenOrientation.Portrait;
                case ConfigOrientation.ACONFIGURATION_ORIENTATION_ANY:
                default:
                    return ScreenOrientation.Any;
            }
        }

        /// <summary>
        /// Screen aspect has three accepted values; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ScreenAspect ConvertScreenAspect(ConfigScreenLong configScreenLong)
        {
            switch (configScreenLong)
            {
                case ConfigScreenLong.ACONFIGURATION_SCREENLONG_ANY:
                    return ScreenAspect.Any;
                case ConfigScreenLong.ACONFIGURATION_SCREENLONG_NO:
                    return ScreenAspect.NotLong;
                case ConfigScreenLong.ACONFIGURATION_SCREENLONG_YES:
                    return ScreenAspect.Long;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configScreenLong));
            }
        }        

        /// <summary>
        /// The five listed sizes are accepted, with XLARGE mapping to ExtraLarge; any other value
        /// throws.
        /// </summary>
        private ScreenSize ConvertScreenSize(ConfigScreenSize configScreenSize)
        {
            switch (configScreenSize)
            {
                case ConfigScreenSize.ACONFIGURATION_SCREENSIZE_ANY:
                    return ScreenSize.Any;
                case ConfigScreenSize.ACONFIGURATION_SCREENSIZE_LARGE:
                    return ScreenSize.Large;
                case ConfigScreenSize.ACONFIGURATION_SCREENSIZE_NORMAL:
                    return ScreenSize.Normal;
                case ConfigScreenSize.ACONFIGURATION_SCREENSIZE_SMALL:
                    return ScreenSize.Small;
                case ConfigScreenSize.ACONFIGURATION_SCREENSIZE_XLARGE:
                    return ScreenSize.ExtraLarge;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configScreenSize));
            }
        }
    }
}
