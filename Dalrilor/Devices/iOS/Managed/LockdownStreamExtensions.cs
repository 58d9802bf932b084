using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed.LockdownMessages;
using Dalrilor.Devices.iOS.Webkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Provides extension methods for the <see cref="Stream"/> type.
    /// </summary>
    public static class LockdownStreamExtensions
    {
        /// <summary>
        /// Reads a message from the lockdownd service via the muxer.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to monitor for cancellation requets.
        /// </param>
        /// <returns>
        /// A <see cref="byte" /> array which represents a string encoded using the UTF-8 encoding
        /// and containing a .plist XML document.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Messages sent from the muxer service have the following format:
        /// </para>
        /// <list type="bullet">
        ///     <item>
        ///         The first four bytes represent the number of bytes sent from lockdownd to the client. In
        ///         most cases, these bytes are stored in <b>big-endian</b> encoding and must therefore be byte-swapped if
        ///         the <see cref="BitConverter.IsLittleEndian"/> property is <see langword="true" />.
        ///     </item>
        ///     <item>
        ///         The rest of the bytes represent a string encoded using the UTF-8 encoding
        ///         and containing a .plist XML document.
        ///     </item>
        /// </list>
        /// </remarks>
        public static async Task<byte[]?> ReadLockdownMessageAsync(this Stream stream, CancellationToken cancellationToken)
        {
            // The stream is checked before anything is read, so a null stream throws instead of
            // being reported as a missing message.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // A null length means no length prefix could be read, and the method then returns null
            // rather than throwing.
            int? length = await stream.ReadInt32BigEndianAsync(cancellationToken).ConfigureAwait(false);

            if (!length.HasValue)
            {
                return null;
            }

            // The prefix is a signed 32-bit value, so a value with the high bit set arrives
            // negative and is rejected here before it can size a buffer.
            if (length.Value < 0)
            {
                throw new InvalidDataException($"The message length {length.Value} is not valid.");
            }

            // Read the body in chunks, so that memory is only committed for data that
            // has actually been received.
            using (MemoryStream plistStream = new MemoryStream())
            {
                // The buffer is capped, so a large declared length does not allocate the whole
                // body up front. For example, a length of 200000 uses an 81920-byte buffer and
                // reads at least three times (81920, 81920, 36160). A length of 0 gives an empty
                // buffer, skips the loop and returns an empty array.
                byte[] buffer = new byte[Math.Min(length.Value, 81920)];
                int remaining = length.Value;
                int bytesRead = 0;

                // Each read asks for at most the bytes still owed, so bytes that belong to the
                // next message are never taken. A read that returns 0 means the stream ended and
                // stops the loop.
                while (remaining > 0 && (bytesRead = await stream.ReadAsync(buffer, 0, Math.Min(buffer.Length, remaining), cancellationToken).ConfigureAwait(false)) != 0)
                {
                    plistStream.Write(buffer, 0, bytesRead);
                    remaining -= bytesRead;
                }

                // The stream ended before the declared length arrived. The partial body is dropped
                // and the caller gets null, the same as when there is no length prefix.
                if (remaining != 0)
                {
                    return null;
                }

                return plistStream.ToArray();
            }
        }

        /// <summary>
        /// Reads a message from the lockdownd service via the muxer and parses it into a .plist
        /// object model.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to monitor for cancellation requets.
        /// </param>
        /// <returns>
        /// An object which represents the parsed .plist document, or <see langword="null"/> if no
        /// complete message could be read.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Messages sent from the muxer service have the following format:
        /// </para>
        /// <list type="bullet">
        ///     <item>
        ///         The first four bytes represent the number of bytes sent from lockdownd to the client. In
        ///         most cases, these bytes are stored in <b>big-endian</b> encoding and must therefore be byte-swapped if
        ///         the <see cref="BitConverter.IsLittleEndian"/> property is <see langword="true" />.
        ///     </item>
        ///     <item>
        ///         The rest of the bytes represent a string encoded using the UTF-8 encoding
        ///         and containing a .plist XML document.
        ///     </item>
        /// </list>
        /// </remarks>
        public static async Task<object?> ReadLockdownMessageAsObjectAsync(this Stream stream, CancellationToken cancellationToken)
        {
            // Null from the raw read (no prefix or a cut-off body) is passed on as null and never
            // parsed.
            byte[]? plist = await stream.ReadLockdownMessageAsync(cancellationToken).ConfigureAwait(false);

            if (plist == null)
            {
                return null;
            }

            NSObject parsed = PropertyListParser.Parse(plist);

            // The result is the parsed tree converted to plain .NET values rather than NSObject
            // wrappers.
            return parsed.ToObject();
        }

        /// <summary>
        /// Reads a message from the lockdownd service via the muxer and parses it into a .plist
        /// object model.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the property list to parse.
        /// </typeparam>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to monitor for cancellation requets.
        /// </param>
        /// <returns>
        /// A new instance of the type <typeparamref name="T"/> which was mapped from the lockdownd
        /// message.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Messages sent from the muxer service have the following format:
        /// </para>
        /// <list type="bullet">
        ///     <item>
        ///         The first four bytes represent the number of bytes sent from lockdownd to the client. In
        ///         most cases, these bytes are stored in <b>big-endian</b> encoding and must therefore be byte-swapped if
        ///         the <see cref="BitConverter.IsLittleEndian"/> property is <see langword="true" />.
        ///     </item>
        ///     <item>
        ///         The rest of the bytes represent a string encoded using the UTF-8 encoding
        ///         and containing a .plist XML document.
        ///     </item>
        /// </list>
        /// </remarks>
        public static Task<T?> ReadLockdownMessageAsync<T>(this Stream stream, CancellationToken cancellationToken)
        {
            // Passes false, so a message with keys that T does not define is treated as an error
            // rather than skipped.
            return stream.ReadLockdownMessageAsync<T>(false, cancellationToken);
        }

        /// <summary>
        /// Reads a message from the lockdownd service via the muxer and parses it into a .plist
        /// object model.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the property list to parse.
        /// </typeparam>
        /// <param name="ignoreAdditionalProperties">
        /// If set to <see langword="true"/>, ignore any additional properties in the lockdown message;
        /// if set to <see langword="false"/>, throw an exception if the lockdown message contains properties
        /// which are not defined on <typeparamref name="T"/>.
        /// </param>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to monitor for cancellation requets.
        /// </param>
        /// <returns>
        /// A new instance of the type <typeparamref name="T"/> which was mapped from the lockdownd
        /// message.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Messages sent from the muxer service have the following format:
        /// </para>
        /// <list type="bullet">
        ///     <item>
        ///         The first four bytes represent the number of bytes sent from lockdownd to the client. In
        ///         most cases, these bytes are stored in <b>big-endian</b> encoding and must therefore be byte-swapped if
        ///         the <see cref="BitConverter.IsLittleEndian"/> property is <see langword="true" />.
        ///     </item>
        ///     <item>
        ///         The rest of the bytes represent a string encoded using the UTF-8 encoding
        ///         and containing a .plist XML document.
        ///     </item>
        /// </list>
        /// </remarks>
        public static async Task<T?> ReadLockdownMessageAsync<T>(this Stream stream, bool ignoreAdditionalProperties, CancellationToken cancellationToken)
        {
            // Read the message from the stream
            byte[]? plist = await stream.ReadLockdownMessageAsync(cancellationToken).ConfigureAwait(false);

            if (plist == null)
            {
                // A missing or cut-off message gives default(T), which is null for reference
                // types.
                return default;
            }

            // The root of the message must be a dictionary. Any other root type makes the cast on
            // the next line throw InvalidCastException.
            NSObject parsed = PropertyListParser.Parse(plist);

            // Map the .plist to an object model
            return Webkit.Mapper.MapToType<T>((Dictionary<string, object>)parsed.ToObject(), ignoreAdditionalProperties);
        }
        
        /// <summary>
        /// Sends a message to the lockdownd service.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to write to.
        /// </param>
        /// <param name="value">
        /// A <see cref="byte" /> array which represents a string encoded using the UTF-8 encoding
        /// and containing a .plist XML document.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to monitor for cancellation requets.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous write operation.
        /// </returns>
        /// <remarks>
        /// Messages sent to the muxer service have the following format:
        /// </remarks>
        /// <list type="bullet">
        ///     <item>
        ///         The first four bytes represent the number of bytes which the client sends to lockdownd.
        ///         In most cases, these bytes are stored in <b>big-endian</b> encoding and must therefore be
        ///         byte-swapped if <see cref="BitConverter.IsLittleEndian"/> is <see langword="true" />.
        ///     </item>
        ///     <item>
        ///         The rest of the bytes represent a string encoded using the UTF-8 encoding
        ///         and containing a .plist XML document.
        ///     </item>
        /// </list>
        public static async Task WriteLockdownMessageAsync(this Stream stream, byte[] value, CancellationToken cancellationToken)
        {
            // The value is checked before the stream, so a call with both null reports the value.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Allocate packet of 4 (size) + n (body length)
            byte[] packet = new byte[value.Length + 4];
            // The MemoryStream wraps the fixed-size packet array, so it cannot grow. The prefix
            // and body together must fill exactly value.Length + 4 bytes. For a 300-byte body the
            // packet is 304 bytes and starts 00 00 01 2C.
            using (MemoryStream packetStream = new MemoryStream(packet))
            {
                await packetStream.WriteInt32BigEndianAsync(value.Length, cancellationToken).ConfigureAwait(false);
                // The body is appended straight after the four-byte prefix, with no separator or
                // terminator.
                await packetStream.WriteAsync(value, 0, value.Length, cancellationToken).ConfigureAwait(false);
            }

            // Send the command
            await stream.WriteAsync(packet, 0, packet.Length, cancellationToken).ConfigureAwait(false);
            // The prefix and body go out in one write and are then flushed, so the peer sees a
            // whole frame rather than a prefix waiting in a buffer.
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        public static Task WriteLockdownObjectAsBinaryPlistAsync(this Stream stream, object value, CancellationToken cancellationToken)
        {
            // This overload sends a binary property list, while the LockdownMessage overload sends
            // XML. Both use the same length-prefixed framing.
            byte[] plist = BinaryPropertyListWriter.WriteToArray(NSObject.Wrap(value));
            return stream.WriteLockdownMessageAsync(plist, cancellationToken);
        }

        public static Task WriteLockdownMessageAsync(this Stream stream, LockdownMessage message, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Every lockdown message must name a request. A null or empty Request throws before
            // anything is serialized or written.
            if (string.IsNullOrEmpty(message.Request))
            {
                throw new InvalidOperationException();
            }

            // Command dictionary
            Dictionary<string, object?> command = Webkit.Mapper.ToDictionary(message, true);

            // XML plist
            string xml = Webkit.Mapper.ToPlist(command).ToXmlPropertyList();

            // Convert the plist to a byte array
            byte[] value = Encoding.UTF8.GetBytes(xml);

            // The UTF-8 bytes carry no byte-order mark, so the length prefix counts only the XML
            // text.
            return stream.WriteLockdownMessageAsync(value, cancellationToken);
        }
    }
}
