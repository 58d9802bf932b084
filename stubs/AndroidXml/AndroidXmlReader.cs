// Stand-in for the AndroidXml library (AndroidXml.AndroidXmlReader): an XmlReader over Android's
// compiled binary XML (e.g. the AndroidManifest.xml inside an APK), with only what this project
// uses: the constructor, and the XmlReader members that MoveToContent and XDocument.Load call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AndroidXml.Res;

namespace AndroidXml
{
    /// <summary>
    /// Reads a binary XML document: a RES_XML_TYPE chunk holding a string pool, a resource map and
    /// the tree chunks (namespace start/end, element start/end, CDATA). The whole document is
    /// decoded when the reader is created; the stream is left open.
    /// </summary>
    public class AndroidXmlReader : XmlReader
    {
        private const uint NoIndex = uint.MaxValue;

        private readonly XmlReader inner;

        public AndroidXmlReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.inner = Decode(stream).CreateReader();
        }

        public override int AttributeCount => this.inner.AttributeCount;

        public override string BaseURI => this.inner.BaseURI;

        public override int Depth => this.inner.Depth;

        public override bool EOF => this.inner.EOF;

        public override bool IsEmptyElement => this.inner.IsEmptyElement;

        public override string LocalName => this.inner.LocalName;

        public override string NamespaceURI => this.inner.NamespaceURI;

        public override XmlNameTable NameTable => this.inner.NameTable;

        public override XmlNodeType NodeType => this.inner.NodeType;

        public override string Prefix => this.inner.Prefix;

        public override ReadState ReadState => this.inner.ReadState;

        public override string Value => this.inner.Value;

        public override string GetAttribute(int i) => this.inner.GetAttribute(i);

        public override string GetAttribute(string name) => this.inner.GetAttribute(name);

        public override string GetAttribute(string name, string namespaceURI) => this.inner.GetAttribute(name, namespaceURI);

        public override string LookupNamespace(string prefix) => this.inner.LookupNamespace(prefix);

        public override bool MoveToAttribute(string name) => this.inner.MoveToAttribute(name);

        public override bool MoveToAttribute(string name, string ns) => this.inner.MoveToAttribute(name, ns);

        public override bool MoveToElement() => this.inner.MoveToElement();

        public override bool MoveToFirstAttribute() => this.inner.MoveToFirstAttribute();

        public override bool MoveToNextAttribute() => this.inner.MoveToNextAttribute();

        public override bool Read() => this.inner.Read();

        public override bool ReadAttributeValue() => this.inner.ReadAttributeValue();

        public override void ResolveEntity() => this.inner.ResolveEntity();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.inner.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Decodes the chunks of a binary XML document into a tree.
        /// </summary>
        private static XDocument Decode(Stream stream)
        {
            var document = new XDocument();
            XContainer current = document;
            var pendingNamespaces = new List<XAttribute>();
            ResStringPool strings = null;

            using (var reader = new ResReader(stream, Encoding.UTF8, true))
            {
                ResChunk_header xml = reader.ReadResChunk_header();
                if (xml.Type != ResourceType.RES_XML_TYPE)
                {
                    throw new InvalidDataException("The data is not a binary XML document.");
                }

                reader.SkipHeaderRest(xml, 8);
                long remaining = xml.Size - xml.HeaderSize;

                while (remaining > 0)
                {
                    ResChunk_header header = reader.ReadResChunk_header();
                    remaining -= header.Size;

                    if (header.Type == ResourceType.RES_STRING_POOL_TYPE)
                    {
                        strings = reader.ReadResStringPool(reader.ReadResStringPool_header(header));
                        continue;
                    }

                    // The rest of the chunk; offsets below are from the start of the chunk.
                    byte[] chunk = new byte[header.Size];
                    reader.ReadExactly((int)header.Size - 8).CopyTo(chunk, 8);
                    int ext = header.HeaderSize;
                    string Text(int offset) => strings?.GetString(BitConverter.ToUInt32(chunk, offset));

                    switch (header.Type)
                    {
                        case ResourceType.RES_XML_START_NAMESPACE_TYPE:
                            // The declaration goes on the next element, as xmlns:prefix="uri".
                            pendingNamespaces.Add(new XAttribute(XNamespace.Xmlns + Text(ext), Text(ext + 4)));
                            break;

                        case ResourceType.RES_XML_START_ELEMENT_TYPE:
                            var element = new XElement(QualifiedName(Text(ext), Text(ext + 4)));
                            element.Add(pendingNamespaces);
                            pendingNamespaces.Clear();

                            int attributeStart = ext + BitConverter.ToUInt16(chunk, ext + 8);
                            int attributeSize = BitConverter.ToUInt16(chunk, ext + 10);
                            int attributeCount = BitConverter.ToUInt16(chunk, ext + 12);
                            for (int i = 0; i < attributeCount; i++)
                            {
                                int attribute = attributeStart + (i * attributeSize);
                                element.Add(new XAttribute(QualifiedName(Text(attribute), Text(attribute + 4)), AttributeValue(chunk, attribute + 8, strings)));
                            }

                            current.Add(element);
                            current = element;
                            break;

                        case ResourceType.RES_XML_END_ELEMENT_TYPE:
                            current = current.Parent ?? (XContainer)document;
                            break;

                        case ResourceType.RES_XML_CDATA_TYPE:
                            current.Add(new XText(Text(ext) ?? string.Empty));
                            break;
                    }
                }
            }

            return document;
        }

        private static XName QualifiedName(string namespaceUri, string localName)
        {
            return XNamespace.Get(namespaceUri ?? string.Empty) + localName;
        }

        /// <summary>
        /// The text of an attribute: its raw string when it has one, else its typed value
        /// formatted as in a source file (e.g. "@7F020000" for a reference, "1" for an integer).
        /// </summary>
        private static string AttributeValue(byte[] chunk, int offset, ResStringPool strings)
        {
            uint raw = BitConverter.ToUInt32(chunk, offset);
            var value = new Res_value
            {
                Size = BitConverter.ToUInt16(chunk, offset + 4),
                DataType = (Res.ValueType)chunk[offset + 7],
                RawData = BitConverter.ToUInt32(chunk, offset + 8),
            };

            if (raw != NoIndex)
            {
                return strings.GetString(raw);
            }

            return value.DataType == Res.ValueType.TYPE_STRING ? strings.GetString(value.RawData) : value.ToString();
        }
    }
}
