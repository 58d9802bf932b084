using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed
{
    /// <summary>
    /// Sends and receives the property list messages of the device services (a 4-byte big-endian
    /// length and the property list, the framing of lockdown).
    /// </summary>
    internal static class PropertyListServiceExtensions
    {
        /// <summary>
        /// Sends a property list, XML or binary.
        /// </summary>
        public static Task WritePropertyListAsync(this Stream stream, NSObject value, bool binary, CancellationToken cancellationToken)
        {
            byte[] data = binary ? BinaryPropertyListWriter.WriteToArray(value) : Encoding.UTF8.GetBytes(value.ToXmlPropertyList());
            return stream.WriteLockdownMessageAsync(data, cancellationToken);
        }

        /// <summary>
        /// Receives a property list.
        /// </summary>
        /// <exception cref="EndOfStreamException">
        /// The device closed the connection.
        /// </exception>
        public static async Task<NSObject> ReadPropertyListAsync(this Stream stream, CancellationToken cancellationToken)
        {
            byte[] data = await stream.ReadLockdownMessageAsync(cancellationToken).ConfigureAwait(false);

            if (data == null)
            {
                throw new EndOfStreamException("The device closed the connection.");
            }

            return PropertyListParser.Parse(data);
        }

        /// <summary>
        /// Receives a property list dictionary.
        /// </summary>
        public static async Task<NSDictionary> ReadDictionaryAsync(this Stream stream, CancellationToken cancellationToken)
        {
            return await stream.ReadPropertyListAsync(cancellationToken).ConfigureAwait(false) as NSDictionary
                ?? throw new InvalidDataException("The device did not reply with a dictionary.");
        }

        /// <summary>
        /// Gets a string value of a dictionary; <see langword="null"/> when it is missing.
        /// </summary>
        public static string GetString(this NSDictionary dict, string key)
        {
            return dict.TryGetValue(key, out NSObject value) ? value.ToString() : null;
        }
    }
}
