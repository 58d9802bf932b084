/*
 * Builds small package files in memory for the store and route tests. Ipa and Apk pass named
 * entries to Zip, with binary contents supplied by MachO, Manifest and Resources. The Android
 * builders nest chunks made by Chunk and StringPool. MachO nests big-endian blobs that each open
 * with a magic and their own length. In both cases every inner piece is built first, and its
 * length feeds the header of the piece around it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Dalrilor.WebDriver.Tests.Apps
{
    /// <summary>
    /// Builds small IPA and APK files: a zip with Payload/Store.app (Info.plist, a signed arm64
    /// Mach-O executable, an icon), and a zip with a binary AndroidManifest.xml whose icon is a
    /// reference resolved through resources.arsc.
    /// </summary>
    internal static class TestPackages
    {
        public static readonly byte[] Icon = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        public static byte[] Zip(params (string Name, byte[] Data)[] entries)
        {
            var stream = new MemoryStream();
            // The archive leaves the stream open and is disposed before ToArray, because
            // ZipArchive writes its central directory on dispose.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, data) in entries)
                {
                    using (var entry = zip.CreateEntry(name).Open())
                    {
                        // A null data value yields an empty entry, as used for the Payload
                        // directory names.
                        entry.Write(data ?? new byte[0]);
                    }
                }
            }

            return stream.ToArray();
        }

        /// <summary>
        /// version sets only CFBundleVersion, so stored versions can differ while the display
        /// version stays 1.2. withIcon false drops CFBundleIconFiles.
        /// </summary>
        public static byte[] Ipa(string version = "42", bool withIcon = true)
        {
            string plist = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                "<key>CFBundleIdentifier</key><string>com.example.store</string>" +
                $"<key>CFBundleVersion</key><string>{version}</string>" +
                "<key>CFBundleShortVersionString</key><string>1.2</string>" +
                "<key>CFBundleExecutable</key><string>Store</string>" +
                "<key>MinimumOSVersion</key><string>12.0</string>" +
                (withIcon ? "<key>CFBundleIconFiles</key><array><string>Icon.png</string></array>" : string.Empty) +
                "</dict></plist>";

            return Zip(
                ("Payload/", null),
                ("Payload/Store.app/", null),
                ("Payload/Store.app/Info.plist", Encoding.UTF8.GetBytes(plist)),
                ("Payload/Store.app/Store", MachO()),
                ("Payload/Store.app/Icon.png", Icon));
        }

        /// <summary>
        /// A thin arm64 Mach-O image with one load command, LC_CODE_SIGNATURE, whose super blob
        /// holds a requirement set (designated =&gt; identifier "com.example.store" and anchor
        /// apple generic) and an entitlements property list.
        /// </summary>
        public static byte[] MachO()
        {
            // Three words, then the 17-character identifier, then three zero bytes that pad 17 to
            // 20 for 4-byte alignment, then one more word.
            byte[] expression = Be(6, 2, 17).Concat(Encoding.ASCII.GetBytes("com.example.store")).Concat(new byte[3]).Concat(Be(15)).ToArray();
            byte[] requirement = Be(0xfade0c00, (uint)(12 + expression.Length), 1).Concat(expression).ToArray();
            // A blob header is its magic and length. The requirement adds one word, making 12
            // bytes. The set adds a count and one type-and-offset pair, so its single requirement
            // starts at offset 20.
            byte[] requirements = Be(0xfade0c01, (uint)(20 + requirement.Length), 1, 3, 20).Concat(requirement).ToArray();
            byte[] plist = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                "<key>application-identifier</key><string>TEAM123.com.example.store</string>" +
                "<key>get-task-allow</key><true/></dict></plist>");
            byte[] entitlements = Be(0xfade7171, (uint)(8 + plist.Length)).Concat(plist).ToArray();
            uint superBlobLength = (uint)(28 + requirements.Length + entitlements.Length);
            // The super blob header is magic, length and a count of 2, followed by two
            // type-and-offset pairs: 12 plus 2×8 makes 28. The requirement set sits at 28 and the
            // entitlements right after it.
            byte[] signature = Be(0xfade0cc0, superBlobLength, 2, 2, 28, 5, (uint)(28 + requirements.Length))
                .Concat(requirements).Concat(entitlements).ToArray();

            // The header is eight little-endian words, 32 bytes, declaring one load command of 16
            // bytes. That command points at offset 48, which is header plus command, so the
            // signature follows directly, with its length as the data size.
            byte[] header = Le(0xfeedfacf, 0x0100000c, 0, 2, 1, 16, 0, 0);
            byte[] command = Le(0x1d, 16, 48, (uint)signature.Length);
            return header.Concat(command).Concat(signature).ToArray();
        }

        public static byte[] Apk()
        {
            return Zip(
                ("AndroidManifest.xml", Manifest()),
                ("classes.dex", new byte[] { 0x64, 0x65, 0x78, 0x0a }),
                ("resources.arsc", Resources()),
                ("res/drawable/icon.png", Icon));
        }

        /// <summary>
        /// &lt;manifest package="com.example.droid" android:versionCode="7" android:versionName="1.5"&gt;
        /// &lt;uses-sdk android:minSdkVersion="21"/&gt; &lt;application android:label="Droid"
        /// android:icon="@7F020000"/&gt;&lt;/manifest&gt; in Android's binary XML.
        /// </summary>
        public static byte[] Manifest()
        {
            // Chunks below refer to strings by their index here: 0 is the namespace URI, 1 its
            // prefix "android", 2 "manifest", and so on up to 13.
            string[] strings = { "http://schemas.android.com/apk/res/android", "android", "manifest", "package", "com.example.droid", "versionCode", "versionName", "1.5", "application", "label", "Droid", "icon", "uses-sdk", "minSdkVersion" };
            const uint None = uint.MaxValue;
            // Each attribute is 20 bytes: namespace, name and raw-value indexes, then a value of
            // size 8 holding a type byte and 4 data bytes.
            byte[] Attribute(uint ns, uint name, uint raw, byte type, uint data) => Le(ns, name, raw).Concat(Le16(8)).Concat(new byte[] { 0, type }).Concat(Le(data)).ToArray();
            // Header size 16 covers the chunk header plus the line number and comment words.
            // Attribute start 20 counts the namespace and name words plus the six 16-bit fields,
            // and attribute size 20 matches what Attribute writes.
            byte[] Start(uint name, params byte[][] attributes) => Chunk(0x0102, 16, Le(None, None, None, name).Concat(Le16(20, 20, (ushort)attributes.Length, 0, 0, 0)).Concat(attributes.SelectMany(a => a)).ToArray());
            byte[] End(uint name) => Chunk(0x0103, 16, Le(None, None, None, name));

            // The namespace start chunk binds prefix 1 to URI 0 around the whole element tree, and
            // the matching end chunk closes it after manifest ends.
            byte[] body = StringPool(strings)
                .Concat(Chunk(0x0100, 16, Le(None, None, 1, 0)))
                .Concat(Start(2, Attribute(None, 3, 4, 0x03, 4), Attribute(0, 5, None, 0x10, 7), Attribute(0, 6, 7, 0x03, 7)))
                .Concat(Start(12, Attribute(0, 13, None, 0x10, 21))).Concat(End(12))
                .Concat(Start(8, Attribute(0, 9, 10, 0x03, 10), Attribute(0, 11, None, 0x01, 0x7f020000))).Concat(End(8))
                .Concat(End(2))
                .Concat(Chunk(0x0101, 16, Le(None, None, 1, 0)))
                .ToArray();

            return Chunk(0x0003, 8, body);
        }

        /// <summary>
        /// A resource table with package 0x7F, types "attr" and "drawable", and drawable entry
        /// 0 ("icon") whose value is the string "res/drawable/icon.png".
        /// </summary>
        public static byte[] Resources()
        {
            byte[] name = new byte[256];
            Encoding.Unicode.GetBytes("com.example.droid").CopyTo(name, 0);
            // Type id 2 is drawable, the second name in the type pool since ids count from 1. The
            // spec has one entry, and the word after its 16-byte header is that entry's flags, 0.
            byte[] typeSpec = Chunk(0x0202, 16, new byte[] { 2, 0, 0, 0 }.Concat(Le(1)).Concat(Le(0)).ToArray());
            byte[] config = Le(64).Concat(new byte[60]).ToArray();
            // The header is 84 bytes: 8 for the chunk, 4 for id and padding, 8 for entry count and
            // entries start, and 64 for the config. Entries start at 88, after one 4-byte offset.
            // Entry 0 has key 0, "icon", and a value pointing at index 0 of the global pool.
            byte[] type = Chunk(0x0201, 84, new byte[] { 2, 0, 0, 0 }.Concat(Le(1, 88)).Concat(config).Concat(Le(0)).Concat(Le16(8, 0)).Concat(Le(0)).Concat(Le16(8)).Concat(new byte[] { 0, 0x03 }).Concat(Le(0)).ToArray());
            // The header is 284 bytes: the 8-byte chunk header, the 4-byte id, the 256-byte name
            // and four words, the first of which places the type pool right after the header.
            // Package 0x7f, type 2 and entry 0 combine into 0x7f020000, the manifest's icon value.
            byte[] package = Chunk(0x0200, 284, Le(0x7f).Concat(name).Concat(Le(284, 0, 0, 0)).Concat(StringPool("attr", "drawable")).Concat(StringPool("icon")).Concat(typeSpec).Concat(type).ToArray());

            return Chunk(0x0002, 12, Le(1).Concat(StringPool("res/drawable/icon.png")).Concat(package).ToArray());
        }

        /// <summary>
        /// A chunk: type, header size, total size, then the rest of the header and the body.
        /// </summary>
        private static byte[] Chunk(ushort type, ushort headerSize, byte[] rest)
        {
            // The total size adds the 8 bytes of type, header size and size to everything in rest.
            return Le16(type, headerSize).Concat(Le((uint)(8 + rest.Length))).Concat(rest).ToArray();
        }

        private static byte[] StringPool(params string[] strings)
        {
            var data = new List<byte>();
            var offsets = new List<uint>();
            foreach (string s in strings)
            {
                offsets.Add((uint)data.Count);
                // Each string is its length in UTF-16 units, then the UTF-16 text, then a 2-byte
                // zero terminator. Offsets are byte positions within the data.
                data.AddRange(Le16((ushort)s.Length));
                data.AddRange(Encoding.Unicode.GetBytes(s));
                data.AddRange(Le16(0));
            }

            while (data.Count % 4 != 0)
            {
                data.Add(0);
            }

            // Strings begin after the 28-byte header and one 4-byte offset per string: for "attr"
            // and "drawable" that is 36.
            uint stringsStart = (uint)(28 + (4 * strings.Length));
            return Chunk(0x0001, 28, Le((uint)strings.Length, 0, 0, stringsStart, 0).Concat(offsets.SelectMany(o => Le(o))).Concat(data).ToArray());
        }

        private static byte[] Le(params uint[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Le16(params ushort[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Be(params uint[] values) => values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();
    }
}
