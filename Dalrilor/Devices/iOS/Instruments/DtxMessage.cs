using Claunia.PropertyList;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.iOS.Instruments.Archives;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents a single message between the client and the device.
    /// </summary>
    public class DtxMessage
    {
        /// <summary>
        /// Gets or sets the header of the data block.
        /// </summary>
        /// <remarks>
        /// For debugging purposes /// this is returned without decompressing data, so there is no PayloadObject.
        /// </remarks>
        public DataBlockHeader RawDataBlockHeader { get; set; }

        /// <summary>
        /// Gets the message header of the DTX message.
        /// </summary>
        internal DtxMessageHeader RawMessageHeader { get; set; }

        /// <summary>
        /// Gets the packet header of the DTX message.
        /// </summary>
        internal PacketHeader RawPacketHeader { get; set; }

        /// <summary>
        /// Gets or sets the type of the message
        /// </summary>
        public DtxMessageType MessageType { get; set; }

        /// <summary>
        /// Gets the method which was invoked, if <see cref="MessageType"/> is <see cref="DtxMessageType.InvokeMethodRequest"/>.
        /// </summary>
        public string Method
        {
            get
            {
                if (this.MessageType != DtxMessageType.InvokeMethodRequest)
                {
                    return null;
                }

                if (PayloadObject == null)
                {
                    return null;
                }

                // The result is null when the payload does not unarchive to a string.
                return NSKeyedUnarchiver.Unarchive(PayloadObject) as string;
            }
        }

        /// <summary>
        /// Gets an array of <see cref="NSObject"/> objects that are used to send enhanced type information for the message target and its arguments.
        /// </summary>
        public Collection<NSObject> AuxiliaryObjects { get; internal set; } = new Collection<NSObject>();

        /// <summary>
        /// The payload object is a dictionary for instruments messages. It contains
        /// informations about the sent method
        /// </summary>
        public NSObject PayloadObject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this message is a reply to a previously sent message.
        /// </summary>
        public bool IsReply { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a response to this message is expected.
        /// </summary>
        public bool ExpectsReply { get; set; }

        /// <summary>
        /// Gets or sets the channel on which this method call was communicated.
        /// </summary>
        public uint Channel { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the conversation to which this message belongs.
        /// </summary>
        public uint ConversationIndex { get; set; }

        /// <summary>
        /// Gets a description of the message from raw binary data.
        /// </summary>
        /// <param name="path">
        /// The path to the file which contains the binary data.
        /// </param>
        /// <returns>
        /// A new <see cref="DtxMessage"/> created from the specified binary data file.
        /// </returns>
        public static DtxMessage FromFile(string path)
        {
            using (Stream file = File.OpenRead(path))
            using (DtxReader reader = new DtxReader(file))
            {
                // This blocks synchronously on the async read. It is meant for one-off loading of
                // a saved message, not for the live dispatcher.
                return reader.ReadDtxMessageAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Converts the message to an exception.
        /// </summary>
        /// <returns>
        /// An <see cref="Exception"/> which describes the error returned by the device.
        /// </returns>
        public Exception ToException()
        {
            if (this.MessageType != DtxMessageType.Error)
            {
                throw new InvalidOperationException("The message is not an exception");
            }

            // The unarchived payload must be a string-keyed dictionary. Otherwise the cast throws
            // InvalidCastException here instead of producing an InstrumentsException.
            DtxException exception = new DtxException((System.Collections.Generic.Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(PayloadObject));

            try
            {
                return new InstrumentsException($"The device returned an error: {exception.Name} ({exception.Code}): {exception.Reason}");
            }
            catch (ArgumentOutOfRangeException ex)
            {
                return new InstrumentsException($"The device returned an error. {exception.LocalizedDescription}", ex);
            }
        }

        /// <summary>
        /// Returns an escaped description of the message received from the server.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> containing an escaped description of the message
        /// received from the server.
        /// </returns>
        public override string ToString()
        {
            // Method is only filled in for invoke requests, so P: is empty for other message
            // types.
            return $"CH: 0x{this.Channel:X}, SEQ: 0x{ConversationIndex:X}, T: {MessageType}, P: {Method}";
        }

        /// <summary>
        /// Attempts to extract the raw value from a server response.
        /// </summary>
        /// <returns>
        /// If this message contains an embedded <see cref="NSObject"/> instance, an instance of <see cref="NSObject"/>
        /// representing the embedded object is returned. If this message is a 'MethodCompleted' message, null is
        /// returned.
        /// </returns>
        /// <exception cref="InstrumentsException">
        /// This message is of a type which is not supported by this method.
        /// </exception>
        public object ExtractResponseValue()
        {
            switch (MessageType)
            {
                case DtxMessageType.MethodCompleted:
                    return null;

                case DtxMessageType.InvokeMethodResult:
                case DtxMessageType.BinaryInvokeMethodResult:
                case DtxMessageType.CompressedInvokeMethodResult:
                    return NSKeyedUnarchiver.Unarchive(PayloadObject);

                case DtxMessageType.Error:
                    try
                    {
                        DtxException exception = new DtxException((System.Collections.Generic.Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(PayloadObject));

                        // The DtxException is attached to the thrown exception so callers can
                        // inspect the device error's details.
                        throw new InstrumentsException($"The device returned an error. " + exception.ToString())
                        {
                            DtxException = exception
                        };
                    }
                    catch (InstrumentsException)
                    {
                        // The exception thrown just above is rethrown unchanged, so the general
                        // handler below does not wrap it a second time.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Payloads that cannot be parsed, such as wrong types or missing keys, are
                        // still reported as device errors, with the original exception as the
                        // inner exception.
                        throw new InstrumentsException($"The device returned an error. {ex.Message}.", ex);
                    }

                default:
                    throw new InstrumentsException($"Expected a response but received a {MessageType} message instead");
            }
        }
    }
}
