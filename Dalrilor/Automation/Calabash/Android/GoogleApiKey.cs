using Dalrilor.Common.Android;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidXml;
using AndroidXml.Res;
using ResourceType = AndroidXml.Res.ResourceType;
using Dalrilor.Common.Android.Dex;
using Dalrilor.Common.IO;
using System.Xml.Linq;
using System.Xml;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Provides methods to read and modify the google geo API key defined in an Android app.
    /// </summary>
    public static class GoogleApiKey
    {
        /// <summary>
        /// Gets the Google geo API key defined in an Android app.
        /// </summary>
        /// <param name="package">The app to get the API key from.</param>
        /// <returns>The value of the API key. If the app does not use a Google geo API key, this
        /// method returns <see langword="null"/>.</returns>
        public static string GetGeoApiKey(ApkPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            var googleGeoApiKey = GetGeoApiKey(package.ManifestXml);

            if (googleGeoApiKey == null)
            {
                return null;
            }

            // A value starting with @ is a resource reference and is resolved through the resource
            // table. A result that is not a string gives null.
            if (googleGeoApiKey.StartsWith("@"))
            {
                return package.Resources.GetResourceValue(googleGeoApiKey) as string;
            }

            return googleGeoApiKey;
        }

        /// <summary>
        /// Gets the Google geo API key defined in an Android app.
        /// </summary>
        /// <param name="document">The manifest of the app to get the API key from.</param>
        /// <returns>The value of the API key. If the Android app does not use a Google geo API key, this
        /// method returns <see langword="null"/>.</returns>
        public static string GetGeoApiKey(XDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var metaDatas = document
                .Element("manifest")?
                .Element("application")?
                .Elements("meta-data");

            // A missing manifest or application element gives null rather than an exception.
            if (metaDatas == null)
            {
                return null;
            }

            XName nameName = XName.Get("name", "http://schemas.android.com/apk/res/android");
            XName valueName = XName.Get("value", "http://schemas.android.com/apk/res/android");

            // SingleOrDefault throws InvalidOperationException when the application declares both
            // key names, or one of them twice.
            var metaData = metaDatas.SingleOrDefault(e =>
                (string)e.Attribute(nameName) == "com.google.android.maps.v2.API_KEY"
                || (string)e.Attribute(nameName) == "com.google.android.geo.API_KEY");

            if (metaData == null)
            {
                return null;
            }

            // Returns null when the element has no android:value attribute.
            return (string)metaData.Attribute(valueName);
        }

        /// <summary>
        /// Update the <c>com.google.android.maps.v2.API_KEY</c> or <c>com.google.android.geo.API_KEY</c> in the APK,
        /// without requiring to recompile the APK.
        /// </summary>
        /// <param name="package">The package to modify.</param>
        /// <param name="newKey">The value of the new key.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        /// <remarks>
        /// When the key is a reference to a resource, the resource value is replaced in place. This
        /// requires that the new key is the same length as the current key.
        /// </remarks>
        public static async Task UpdateGeoApiKey(ApkPackage package, string newKey)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (newKey == null)
            {
                throw new ArgumentNullException(nameof(newKey));
            }

            byte[] buffer = package.ManifestData;
            using (var mStream = new MemoryStream(buffer))
            {
                // The manifest is binary Android XML, so it is read through AndroidXmlReader.
                // MoveToContent puts the reader on the root element before loading.
                XmlReader manifestReader = new AndroidXmlReader(mStream);
                manifestReader.MoveToContent();

                var metaDatas = XDocument.Load(manifestReader)
                    .Element("manifest")?
                    .Element("application")?
                    .Elements("meta-data");

                if (metaDatas == null)
                {
                    return;
                }

                XName nameName = XName.Get("name", "http://schemas.android.com/apk/res/android");
                XName valueName = XName.Get("value", "http://schemas.android.com/apk/res/android");

                var metaData = metaDatas.SingleOrDefault(e =>
                    (string)e.Attribute(nameName) == "com.google.android.maps.v2.API_KEY"
                    || (string)e.Attribute(nameName) == "com.google.android.geo.API_KEY");

                if (metaData == null)
                {
                    return;
                }

                var googleGeoApiKey = (string)metaData.Attribute(valueName);

                // A key entry without android:value is not handled and throws
                // NotSupportedException.
                if (googleGeoApiKey == null)
                {
                    throw new NotSupportedException();
                }

                // For a resource reference, the string is patched in place inside resources.arsc
                // and the manifest bytes stay unchanged. Only keys of equal length are accepted,
                // because the bytes are overwritten where they lie.
                if (googleGeoApiKey.StartsWith("@"))
                {
                    // The key is a reference to a "resources.arsc" file
                    if (!(package.Resources.GetResourceValue(googleGeoApiKey) is string currentKey) || newKey.Length != currentKey.Length)
                    {
                        throw new InvalidOperationException("Can only update the Google Maps API key if the current and new key are of the same length.");
                    }

                    using (var stream = package.GetEntryStream("resources.arsc", EntryOpenOptions.UpdateAndRead))
                    using (ResReader reader = new ResReader(stream, Encoding.UTF8, true))
                    {
                        ResChunk_header headerResourceFile = reader.ReadResChunk_header();

                        if (headerResourceFile.Type != ResourceType.TABLE)
                        {
                            throw new AndroidResourcesException();
                        }

                        var tableHeader = reader.ReadResTable_header(headerResourceFile);

                        // The table header must announce at least one package.
                        if (tableHeader.PackageCount < 1)
                        {
                            throw new AndroidResourcesException();
                        }

                        // This is the position just after the table header, where the global
                        // string pool chunk begins. The pool's end is measured from here.
                        var stringPoolStart = stream.Position;

                        // Read the global string pool.
                        ResChunk_header headerStringPool = reader.ReadResChunk_header();

                        if (headerStringPool.Type != ResourceType.STRING_POOL)
                        {
                            throw new AndroidResourcesException();
                        }

                        var stringPoolHeader = reader.ReadResStringPool_header(headerStringPool);

                        var offsets = new List<uint>();

                        // Read the string offsets.
                        for (int idx = 0; idx < stringPoolHeader.StringCount; idx++)
                        {
                            // One 32-bit offset per string, taken relative to the start of the
                            // string data read through the SubStream below.
                            offsets.Add(reader.ReadUInt32());
                        }

                        // This is not a typo. The stream pointer must be advanced by the number of styles times 32 bits - i.e. the size of
                        // an integer.
                        stream.Seek(stringPoolHeader.StyleCount * 4, SeekOrigin.Current);

                        // Without styles the string data runs to the end of the pool chunk.
                        // Otherwise it stops where the style data begins.
                        uint stringPoolDataEnd = stringPoolHeader.StyleCount > 0 ? stringPoolHeader.StylesStart : stringPoolHeader.Header.Size;

                        // Flags 0x100 indicates that the strings are UTF8 encoded.
                        var isUtf8 = ((int)stringPoolHeader.Flags & (int)StringPoolFlags.UTF8Flag) == (int)StringPoolFlags.UTF8Flag;
                        // UTF-16 pools are read with Encoding.Unicode, which is little-endian like
                        // the file.
                        var encoding = isUtf8 ? Encoding.UTF8 : Encoding.Unicode;

                        using (SubStream subStream = new SubStream(stream, stream.Position, stringPoolDataEnd - stringPoolStart, readOnly: false, leaveOpen: false))
                        using (BinaryReader subStreamReader = new BinaryReader(subStream, Encoding.UTF32, leaveOpen: true))
                        using (BinaryWriter subStreamWriter = new BinaryWriter(subStream, Encoding.UTF32, leaveOpen: true))
                        {
                            foreach (var offset in offsets)
                            {
                                subStream.Seek(offset, SeekOrigin.Begin);
                                // In a UTF-8 pool two lengths follow each other: the character
                                // count, then the byte count. Only the byte count sizes the data.
                                uint currentValueCharacterCount = DecodeLength(subStreamReader, isUtf8);

                                uint byteCount;
                                if (isUtf8)
                                {
                                    byteCount = DecodeLength(subStreamReader, isUtf8);
                                }
                                else
                                {
                                    // In UTF-16 each character takes two bytes, e.g. 39 characters
                                    // are 78 bytes.
                                    byteCount = currentValueCharacterCount * 2;
                                }

                                byte[] currentValueBytes = subStreamReader.ReadBytes((int)byteCount);

                                // Every string equal to the current key is replaced, not only the
                                // first.
                                if (encoding.GetString(currentValueBytes) == currentKey)
                                {
                                    currentValueBytes = encoding.GetBytes(newKey);

                                    // Equal character counts do not guarantee equal UTF-8 byte
                                    // counts, so the byte length is checked again before writing.
                                    if (currentValueBytes.Length != byteCount)
                                    {
                                        throw new InvalidOperationException("Cannot replace the key because the new key does not have the same byte count as the old key.");
                                    }

                                    // Steps back over the bytes just read so that the new key
                                    // overwrites them. The length prefix stays as it was.
                                    subStream.Seek(-1 * byteCount, SeekOrigin.Current);
                                    subStreamWriter.Write(currentValueBytes);
                                }
                            }
                        }
                    }

                    return;
                }

                // Just use the regular approach
                using (var targetStream = new MemoryStream())
                {
                    // For a literal key, the old value is swapped for the new one among the
                    // manifest strings, and the result replaces ManifestData.
                    await ManifestUpdater.UpdateStringsInPackage(
                        mStream,
                        targetStream,
                        new Dictionary<string, string>
                        {
                            {
                                googleGeoApiKey,
                                newKey
                            }
                        }).ConfigureAwait(false);

                    package.ManifestData = targetStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Update the <c>com.google.android.maps.v2.API_KEY</c> or <c>com.google.android.geo.API_KEY</c> in the APK manifest.
        /// </summary>
        /// <param name="document">The manifest to modify.</param>
        /// <param name="newKey">The new value of the key.</param>
        /// <remarks>
        /// <para>
        /// When modifying the key, this will change the app signature. If you do not want to change the app signature,
        /// only update the Google API key if the length of the new and current key are the same. In that case, using
        /// <see cref="GoogleApiKey.UpdateGeoApiKey(ApkPackage, string)"/> may be an option.
        /// </para>
        /// <para>
        /// Using this method does not require that the key is of the same lenght as the current key. This method
        /// will usually lead to the APK being compiled by Calabash Android however, which can take some time.
        /// </para>
        /// </remarks>
        public static void SetGeoApiKey(XDocument document, string newKey)
        {
            // Sets every matching meta-data value, including both key names and duplicates. The
            // readers above instead expect a single element.
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var metaDatas = document
                .Element("manifest")?
                .Element("application")?
                .Elements("meta-data");

            if (metaDatas == null)
            {
                return;
            }

            XName nameName = XName.Get("name", "http://schemas.android.com/apk/res/android");
            XName valueName = XName.Get("value", "http://schemas.android.com/apk/res/android");

            foreach (var metaData in metaDatas.Where(e =>
                (string)e.Attribute(nameName) == "com.google.android.maps.v2.API_KEY"
                || (string)e.Attribute(nameName) == "com.google.android.geo.API_KEY").ToArray())
            {
                metaData.Attribute(valueName).SetValue(newKey);
            }
        }

        /// <summary>
        /// Decodes the length of a string in the string pool.
        /// </summary>
        /// <param name="reader">A reader.</param>
        /// <param name="isUtf8">
        /// <see langword="true"/> when the string pool which contains this string is encoded using UTF-8; otherwise,
        /// <see langword="false"/> when the string pool is encoded using UTF-16.
        /// </param>
        /// <returns>
        /// The length of the string.
        /// </returns>
        private static uint DecodeLength(BinaryReader reader, bool isUtf8)
        {
            // Reads one length prefix and leaves the reader just after it.
            if (isUtf8)
            {
                return DecodeLengthUtf8(reader);
            }
            else
            {
                return DecodeLengthUtf16(reader);
            }
        }

        /// <summary>
        /// Decodes the length of a string in a UTF-8 encoded string pool.
        /// </summary>
        /// <param name="reader">A reader.</param>
        /// <returns>
        /// The length of the string.
        /// </returns>
        /// <remarks>
        /// This method assumes that the string pool is encoded using UTF-8.
        /// If the highest (most significant) bit is set, the length is actually 15 bits long.
        /// </remarks>
        private static uint DecodeLengthUtf8(BinaryReader reader)
        {
            // Example: bytes 0x81 0x05 give (0x01 << 8) | 0x05 = 261. A first byte below 0x80 is
            // the length by itself.
            uint length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                // If the highest bit is set then, then the length is actually 15 bits.
                length = (length & 0x7Fu) << 8 | reader.ReadByte();
            }

            return length;
        }


        /// <summary>
        /// Decodes the length of a string in a UTF-16 encoded string pool.
        /// </summary>
        /// <param name="reader">A reader.</param>
        /// <returns>
        /// The length of the string.
        /// </returns>
        /// <remarks>
        /// This method assumes that the string pool is encoded using UTF-16.
        /// If the highest (most significant) bit is set, the length is actually 31 bits long.
        /// </remarks>
        private static uint DecodeLengthUtf16(BinaryReader reader)
        {
            // Example: 0x8001 followed by 0x0002 gives (0x0001 << 16) | 0x0002 = 65538. A first
            // value below 0x8000 is the length by itself.
            uint length = reader.ReadUInt16();
            if ((length & 0x8000) != 0)
            {
                // If the highest bit is set then, then the length is actually 31 bits.
                length = (length & 0x7FFFu) << 16 | reader.ReadUInt16();
            }

            return length;
        }
    }
}
