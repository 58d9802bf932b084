// Stand-in for an iOS device: the DTX framing its DTX services (instruments, testmanagerd) speak.
// One fragment per message: a 32-byte packet header, a 16-byte message header, auxiliary
// arguments, then the keyed-archived selector or return value.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;

namespace iOSDevice
{
    /// <summary>
    /// One DTX connection: reads and writes messages, keyed-archives values, answers the peer's
    /// calls and hands replies to the calls of its own that wait for them.
    /// </summary>
    internal abstract class DtxConnection
    {
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1);
        private readonly ConcurrentDictionary<uint, TaskCompletionSource<object>> replies = new ConcurrentDictionary<uint, TaskCompletionSource<object>>();
        private int conversation;

        protected DtxConnection(Stream stream)
        {
            this.Stream = stream;
        }

        protected Stream Stream { get; }

        /// <summary>
        /// Publishes the capabilities, then answers the peer's calls until the connection closes.
        /// </summary>
        protected async Task Run(Dictionary<string, object> capabilities, CancellationToken cancellationToken)
        {
            await this.Post(0, "_notifyOfPublishedCapabilities:", cancellationToken, capabilities).ConfigureAwait(false);

            Message message;
            while ((message = await this.Read(cancellationToken).ConfigureAwait(false)) != null)
            {
                if (message.Type == 2)
                {
                    await this.Handle(message, cancellationToken).ConfigureAwait(false);
                }
                else if (this.replies.TryRemove(message.Conversation, out var reply))
                {
                    reply.SetResult(message.Payload);
                }
            }
        }

        /// <summary>
        /// Answers one call of the peer.
        /// </summary>
        protected abstract Task Handle(Message message, CancellationToken cancellationToken);

        /// <summary>
        /// Replies to a call that expects it, with <paramref name="result"/> archived, or with no payload when it is null.
        /// </summary>
        protected Task Reply(Message message, object result, CancellationToken cancellationToken)
        {
            return message.ExpectsReply
                ? this.Send(message.Channel, message.Conversation, true, result == null ? (byte)0 : (byte)3, result == null ? null : Archive(result), Array.Empty<NSObject>(), cancellationToken)
                : Task.CompletedTask;
        }

        protected Task Post(int channel, string selector, CancellationToken cancellationToken, params object[] arguments)
        {
            return this.Invoke(channel, selector, false, cancellationToken, arguments);
        }

        protected async Task<object> Invoke(int channel, string selector, bool awaitReply, CancellationToken cancellationToken, params object[] arguments)
        {
            uint id = (uint)Interlocked.Increment(ref this.conversation);
            var reply = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (awaitReply)
            {
                this.replies[id] = reply;
            }
            else
            {
                reply.SetResult(null);
            }

            await this.Send(channel, id, false, 2, Archive(selector), arguments.Select(a => (NSObject)Archive(a)).ToList(), cancellationToken).ConfigureAwait(false);
            return await reply.Task.ConfigureAwait(false);
        }

        protected async Task<Message> Read(CancellationToken cancellationToken)
        {
            byte[] header = await DeviceStandIn.ReadExactly(this.Stream, 32, cancellationToken).ConfigureAwait(false);
            if (header == null)
            {
                return null;
            }

            // Only a message sent whole in one fragment is read here; the real DTX protocol can
            // split a large message over several fragments (the count sits at offset 10), and this
            // stub throws on any such packet instead of joining the fragments.
            if (BinaryPrimitives.ReadUInt32LittleEndian(header) != 0x1F3D5B79 || BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(10)) != 1)
            {
                throw new InvalidDataException("Not a single-fragment DTX packet.");
            }

            byte[] body = await DeviceStandIn.ReadExactly(this.Stream, (int)BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12)), cancellationToken).ConfigureAwait(false);
            var message = new Message
            {
                Conversation = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(16)),
                Channel = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(24)),
                Type = body[0],
                ExpectsReply = body[1] == 0x10,
            };
            int payloadStart = 16 + (int)BinaryPrimitives.ReadUInt32LittleEndian(body.AsSpan(4));
            int end = 16 + (int)BinaryPrimitives.ReadUInt32LittleEndian(body.AsSpan(8));

            // Auxiliary entries follow a 16-byte block header: magic 10, a type (2 plist, 3 int32, 6 int64), the value.
            for (int offset = 32; offset < payloadStart;)
            {
                uint type = BinaryPrimitives.ReadUInt32LittleEndian(body.AsSpan(offset + 4));
                offset += 8;
                if (type == 2)
                {
                    int length = (int)BinaryPrimitives.ReadUInt32LittleEndian(body.AsSpan(offset));
                    message.Arguments.Add(length == 0 ? null : Unarchive(PropertyListParser.Parse(body.AsSpan(offset + 4, length).ToArray())));
                    offset += 4 + length;
                }
                else if (type == 3)
                {
                    message.Arguments.Add(BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(offset)));
                    offset += 4;
                }
                else
                {
                    message.Arguments.Add(BinaryPrimitives.ReadInt64LittleEndian(body.AsSpan(offset)));
                    offset += 8;
                }
            }

            if (end > payloadStart)
            {
                message.Payload = Unarchive(PropertyListParser.Parse(body.AsSpan(payloadStart, end - payloadStart).ToArray()));
            }

            return message;
        }

        private async Task Send(int channel, uint conversationIndex, bool isReply, byte type, NSObject payload, IList<NSObject> arguments, CancellationToken cancellationToken)
        {
            var auxiliary = new List<byte>();
            foreach (var argument in arguments)
            {
                byte[] plist = BinaryPropertyListWriter.WriteToArray(argument);
                var entry = new byte[12];
                BinaryPrimitives.WriteUInt32LittleEndian(entry, 10);
                BinaryPrimitives.WriteUInt32LittleEndian(entry.AsSpan(4), 2);
                BinaryPrimitives.WriteUInt32LittleEndian(entry.AsSpan(8), (uint)plist.Length);
                auxiliary.AddRange(entry);
                auxiliary.AddRange(plist);
            }

            byte[] payloadBytes = payload == null ? Array.Empty<byte>() : BinaryPropertyListWriter.WriteToArray(payload);
            int auxiliaryLength = auxiliary.Count == 0 ? 0 : 16 + auxiliary.Count;
            var packet = new byte[32 + 16 + auxiliaryLength + payloadBytes.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(packet, 0x1F3D5B79);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), 32);
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(10), 1);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), (uint)(packet.Length - 32));
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(16), conversationIndex);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(20), isReply ? 1 : 0);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(24), channel);
            packet[32] = type;
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(36), (uint)auxiliaryLength);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(40), (uint)(auxiliaryLength + payloadBytes.Length));
            if (auxiliaryLength > 0)
            {
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(48), 0x1F0);
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(56), (ulong)auxiliary.Count);
                auxiliary.CopyTo(packet, 64);
            }

            payloadBytes.CopyTo(packet, 48 + auxiliaryLength);
            await this.writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await this.Stream.WriteAsync(packet, cancellationToken).ConfigureAwait(false);
                await this.Stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                this.writeLock.Release();
            }
        }

        /// <summary>
        /// Keyed-archives strings, numbers, string-keyed dictionaries and lists.
        /// </summary>
        protected static NSDictionary Archive(object value)
        {
            var objects = new List<NSObject> { new NSString("$null") };
            var root = Add(objects, value);
            return new NSDictionary
            {
                { "$version", 100000 },
                { "$archiver", "NSKeyedArchiver" },
                { "$top", new NSDictionary { { "root", root } } },
                { "$objects", new NSArray(objects.ToArray()) },
            };
        }

        private static UID Add(List<NSObject> objects, object value)
        {
            if (value == null)
            {
                return Uid(0);
            }

            int index = objects.Count;
            switch (value)
            {
                case string s:
                    objects.Add(new NSString(s));
                    break;
                case Dictionary<string, object> dictionary:
                    var entry = new NSDictionary();
                    objects.Add(entry);
                    entry.Add("NS.keys", new NSArray(dictionary.Keys.Select(k => (NSObject)Add(objects, k)).ToArray()));
                    entry.Add("NS.objects", new NSArray(dictionary.Values.Select(v => (NSObject)Add(objects, v)).ToArray()));
                    entry.Add("$class", Add(objects, new ClassName("NSDictionary")));
                    break;
                case IEnumerable<object> list:
                    var array = new NSDictionary();
                    objects.Add(array);
                    array.Add("NS.objects", new NSArray(list.Select(v => (NSObject)Add(objects, v)).ToArray()));
                    array.Add("$class", Add(objects, new ClassName("NSArray")));
                    break;
                case ClassName name:
                    objects.Add(new NSDictionary { { "$classname", name.Name }, { "$classes", new NSArray(new NSString(name.Name), new NSString("NSObject")) } });
                    break;
                default:
                    objects.Add(NSObject.Wrap(value));
                    break;
            }

            return Uid(index);
        }

        private static UID Uid(int index)
        {
            return index < 256 ? new UID(new[] { (byte)index }) : new UID(new[] { (byte)(index >> 8), (byte)index });
        }

        /// <summary>
        /// Reads a keyed archive back into strings, numbers, dictionaries and lists; a plain property list is read as is.
        /// </summary>
        protected static object Unarchive(NSObject value)
        {
            if (value is NSDictionary archive && archive.ContainsKey("$objects"))
            {
                var objects = (NSArray)archive["$objects"];
                return Resolve(objects, ((NSDictionary)archive["$top"])["root"]);
            }

            return value?.ToObject();
        }

        private static object Resolve(NSArray objects, NSObject value)
        {
            if (value is UID uid)
            {
                int index = (int)uid.ToUInt64();
                if (index == 0)
                {
                    return null;
                }

                value = objects[index];
            }

            if (value is NSDictionary entry)
            {
                if (entry.ContainsKey("NS.keys"))
                {
                    var keys = ((NSArray)entry["NS.keys"]).Select(k => Convert.ToString(Resolve(objects, k))).ToList();
                    var values = ((NSArray)entry["NS.objects"]).Select(v => Resolve(objects, v)).ToList();
                    return keys.Zip(values).ToDictionary(p => p.First, p => p.Second);
                }

                if (entry.ContainsKey("NS.objects"))
                {
                    return ((NSArray)entry["NS.objects"]).Select(v => Resolve(objects, v)).ToList();
                }

                if (entry.ContainsKey("NS.string"))
                {
                    return Resolve(objects, entry["NS.string"]);
                }

                if (entry.ContainsKey("NS.relative"))
                {
                    return Resolve(objects, entry["NS.relative"]);
                }

                // A UUID reads as its canonical upper-case text (the bytes in order).
                if (entry.ContainsKey("NS.uuidbytes"))
                {
                    string hex = Convert.ToHexString(((NSData)entry["NS.uuidbytes"]).Bytes);
                    return $"{hex[..8]}-{hex[8..12]}-{hex[12..16]}-{hex[16..20]}-{hex[20..]}";
                }

                // Any other archived object reads as its fields.
                if (entry.ContainsKey("$class"))
                {
                    return entry.Keys.Where(k => !k.StartsWith("$", StringComparison.Ordinal)).ToDictionary(k => k, k => Resolve(objects, entry[k]));
                }
            }

            return value.ToObject();
        }

        private sealed class ClassName
        {
            public ClassName(string name)
            {
                this.Name = name;
            }

            public string Name { get; }
        }

        protected sealed class Message
        {
            public int Channel { get; set; }

            public uint Conversation { get; set; }

            public byte Type { get; set; }

            public bool ExpectsReply { get; set; }

            public object Payload { get; set; }

            public string Selector => this.Payload as string;

            public List<object> Arguments { get; } = new List<object>();
        }
    }
}
