/*
 * Holds one muxer message as a header plus its raw plist payload, and turns that payload into
 * typed message objects. AsDictionary parses the payload, whose root must be a dictionary.
 * AsPoco<T> maps that dictionary to a type the caller picks. AsPoco() first reads MessageType and
 * then chooses the class from it. The listen loop in MuxerDeviceClient uses the untyped form to
 * tell attach, detach, paired and result messages apart.
 */
using Claunia.PropertyList;
using System.Collections.Generic;
using System.Text;

namespace Dalrilor.Devices.iOS.Managed
{
    internal class MuxerMessage
    {
        public MuxerHeader Header { get; set; }

        /// <summary>
        /// Raw plist bytes, in XML or binary form; each parsing method below parses them again on
        /// every call.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Only meaningful when the payload is an XML plist; binary payloads give unreadable text.
        /// </summary>
        public string Xml => Encoding.UTF8.GetString(this.Payload);

        public Dictionary<string, object> AsDictionary()
        {
            // The cast throws if the root of the plist is not a dictionary.
            return (Dictionary<string, object>)PropertyListParser.Parse(this.Payload).ToObject();
        }

        /// <summary>
        /// Parses and maps in one step, for replies whose type the caller already knows.
        /// </summary>
        public T AsPoco<T>()
        {
            var rawObject = this.AsDictionary();
            return Webkit.Mapper.MapToType<T>(rawObject, false);
        }

        public Dalrilor.Devices.iOS.Managed.MuxerMessages.Message AsPoco()
        {
            // Parsed once, then reused for both the type probe and the full mapping below.
            var rawObject = this.AsDictionary();

            // MessageType is always present
            var typeProbe = Webkit.Mapper.MapToType<Dalrilor.Devices.iOS.Managed.MuxerMessages.Message>(rawObject, true);

            // Only these five message types are mapped; each one maps the same dictionary again
            // into its own class.
            switch (typeProbe.MessageType)
            {
                case MuxerMessageType.Attached:
                    return (Dalrilor.Devices.iOS.Managed.MuxerMessages.Message)Webkit.Mapper.MapToType(rawObject, typeof(Dalrilor.Devices.iOS.Managed.MuxerMessages.AttachedMessage), false);
                case MuxerMessageType.Detached:
                    return (Dalrilor.Devices.iOS.Managed.MuxerMessages.Message)Webkit.Mapper.MapToType(rawObject, typeof(Dalrilor.Devices.iOS.Managed.MuxerMessages.DetachedMessage), false);
                case MuxerMessageType.Paired:
                    return (Dalrilor.Devices.iOS.Managed.MuxerMessages.Message)Webkit.Mapper.MapToType(rawObject, typeof(Dalrilor.Devices.iOS.Managed.MuxerMessages.PairedMessage), false);
                case MuxerMessageType.Listen:
                    return (Dalrilor.Devices.iOS.Managed.MuxerMessages.Message)Webkit.Mapper.MapToType(rawObject, typeof(Dalrilor.Devices.iOS.Managed.MuxerMessages.ListenMessage), false);
                case MuxerMessageType.Result:
                    return (Dalrilor.Devices.iOS.Managed.MuxerMessages.Message)Webkit.Mapper.MapToType(rawObject, typeof(Dalrilor.Devices.iOS.Managed.MuxerMessages.ResultMessage), false);
                default:
                    // Types outside this list, such as device lists, must be mapped with AsPoco<T>
                    // instead.
                    throw new System.ArgumentOutOfRangeException("MessageType");
            }
        }
    }
}
