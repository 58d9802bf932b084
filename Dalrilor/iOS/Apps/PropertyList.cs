/*
 * Wraps one Claunia NSDictionary and exposes typed, name-keyed getters and setters for subclasses,
 * plus XML and binary saving. Every accessor reads or edits that dictionary in place, so changes
 * are visible at once to ToXml and the Save methods. Most setters refuse to run once ReadOnly is
 * true; the parameterless Save writes back to the Stream kept from a writable construction.
 * Getters map a missing key to a default (null, zero, false, MinValue or an empty sequence), while
 * a key holding a value of the wrong plist type makes the cast throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace Dalrilor.iOS.Apps
{
    public class PropertyList
    {
        /// <summary>
        /// Backing dictionary, set once in a constructor and never replaced; all getters and
        /// setters act directly on it.
        /// </summary>
        private readonly Claunia.PropertyList.NSDictionary dict;

        /// <summary>
        /// The reference is stored, not copied, so setters on a writable instance change the
        /// caller's dictionary object too.
        /// </summary>
        public PropertyList(Claunia.PropertyList.NSDictionary dict, bool readOnly)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }

            this.dict = dict;
            this.ReadOnly = readOnly;
        }

        public PropertyList(Claunia.PropertyList.NSDictionary dict) : this(dict, true)
        {
        }

        public PropertyList(Stream stream) : this(stream, true)
        {
        }

        /// <summary>
        /// Parses the whole stream at once; the root must be a dictionary or the cast below throws
        /// InvalidCastException.
        /// </summary>
        public PropertyList(Stream stream, bool readOnly)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The stream is kept only for writable lists so that Save() can write back to it;
            // read-only lists leave Stream null.
            if (!readOnly)
            {
                this.Stream = stream;
            }

            var info = Claunia.PropertyList.PropertyListParser.Parse(stream);
            this.dict = (Claunia.PropertyList.NSDictionary)info;
            this.ReadOnly = readOnly;
        }

        /// <summary>
        /// Builds a read-only list from plist text; Stream stays null, so only the Save overloads
        /// that take a target can write it.
        /// </summary>
        public PropertyList(string xml)
        {
            using (var stream = new MemoryStream())
            {
                var bytes = Encoding.UTF8.GetBytes(xml);
                stream.Write(bytes, 0, bytes.Length);
                // Writing left the position at the end, so the stream must be rewound before the
                // parser reads it.
                stream.Position = 0;

                var info = Claunia.PropertyList.PropertyListParser.Parse(stream);
                this.dict = (Claunia.PropertyList.NSDictionary)info;
                this.ReadOnly = true;
            }
        }

        /// <summary>
        /// Checked by the parameterless Save and by most setters; subclasses may change it later.
        /// </summary>
        public bool ReadOnly { get; protected set; }

        public Stream Stream { get; set; }

        protected Claunia.PropertyList.NSDictionary Dictionary
        {
            get { return this.dict; }
        }

        /// <summary>
        /// Fails for read-only lists; if Stream was never set, the inner overload throws
        /// ArgumentNullException instead.
        /// </summary>
        public void Save()
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            this.Save(this.Stream);
        }

        public void Save(string fileName)
        {
            // File.OpenWrite does not truncate, but the file stream is seekable, so the overload
            // below truncates it before writing.
            using (var stream = File.OpenWrite(fileName))
            {
                this.Save(stream);
            }
        }

        public void Save(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Seekable targets are rewound and emptied, so a shorter plist leaves no trailing
            // bytes from the old content; other streams are written at their current position.
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.SetLength(0);
            }

            var data = this.dict.ToXmlPropertyList();
            // UTF-8 without a byte order mark; leaveOpen is true so the target, including
            // this.Stream, stays usable, and disposing the writer flushes the text.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file before the binary plist is written.
        /// </summary>
        public void SaveBinary(string path)
        {
            using (var stream = File.Open(path, FileMode.Create, FileAccess.Write))
            {
                this.SaveBinary(stream);
            }
        }

        public void SaveBinary(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Writing to a given path or stream does not consult ReadOnly; only the parameterless
            // Save does.
            Claunia.PropertyList.BinaryPropertyListWriter.Write(stream, this.dict);
        }

        /// <summary>
        /// Same XML text that Save writes, returned as a string.
        /// </summary>
        public string ToXml()
        {
            return this.dict.ToXmlPropertyList();
        }

        /// <summary>
        /// Missing key gives null; a non-string value makes the cast throw.
        /// </summary>
        protected string GetString(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return null;
            }

            return (string)this.dict[name].ToObject();
        }

        /// <summary>
        /// A null value removes the key; an existing string entry is changed in place, and an entry
        /// of another type makes the cast throw.
        /// </summary>
        protected void SetString(string name, string value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (value == null)
            {
                if (this.dict.ContainsKey(name))
                {
                    this.dict.Remove(name);
                }
            }
            else
            {
                if (!this.dict.ContainsKey(name))
                {
                    this.dict.Add(name, new Claunia.PropertyList.NSString(value));
                }
                else
                {
                    ((Claunia.PropertyList.NSString)this.dict[name]).Content = value;
                }
            }
        }

        /// <summary>
        /// Lazy iterator, so casts fail only when enumerated; a single string counts as a
        /// one-element sequence and a missing key as an empty one.
        /// </summary>
        protected IEnumerable<string> GetStringArray(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                if (this.dict[name] is Claunia.PropertyList.NSString)
                {
                    yield return (string)this.dict[name].ToObject();
                }
                else
                {
                    var array = (Claunia.PropertyList.NSArray)this.dict[name];

                    foreach (var element in array)
                    {
                        yield return (string)element.ToObject();
                    }
                }
            }
        }

        /// <summary>
        /// Reuses any existing array object: it is cleared and refilled, each element converted by
        /// GetPListValue, so a null element throws after the clear.
        /// </summary>
        protected void SetStringArray(string name, IEnumerable<string> value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (value == null)
            {
                if (this.dict.ContainsKey(name))
                {
                    this.dict.Remove(name);
                }
            }
            else
            {
                if (!this.dict.ContainsKey(name))
                {
                    // The key must be absent or already hold an array; a single string here makes
                    // the cast below throw.
                    this.dict.Add(name, new Claunia.PropertyList.NSArray());
                }

                var nsarray = (Claunia.PropertyList.NSArray)this.dict[name];
                nsarray.Clear();
                int i = 0;

                foreach (var element in value)
                {
                    nsarray.Add(NSObjectExtensions.GetPListValue(element));
                    i++;
                }
            }
        }

        /// <summary>
        /// Missing key gives DateTime.MinValue, so callers cannot tell an absent date from a stored
        /// MinValue.
        /// </summary>
        protected DateTime GetDateTime(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return DateTime.MinValue;
            }

            return (DateTime)this.dict[name].ToObject();
        }

        /// <summary>
        /// The entry is always replaced by a new date object, never changed in place.
        /// </summary>
        protected void SetDate(string name, DateTime value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (!this.dict.ContainsKey(name))
            {
                this.dict.Add(name, new Claunia.PropertyList.NSDate(value));
            }
            else
            {
                this.dict[name] = new Claunia.PropertyList.NSDate(value);
            }
        }

        /// <summary>
        /// Each element is turned into a plain dictionary by ToObject; the result is a copy, so
        /// changing it does not touch this list.
        /// </summary>
        protected IEnumerable<Dictionary<string, object>> GetDictionaryArray(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                var array = (Claunia.PropertyList.NSArray)this.dict[name];

                foreach (var element in array)
                {
                    yield return (Dictionary<string, object>)element.ToObject();
                }
            }
        }

        /// <summary>
        /// Returns the live nested dictionary, so changes through it reach this list and bypass
        /// ReadOnly.
        /// </summary>
        protected Claunia.PropertyList.NSDictionary GetDict(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return null;
            }

            return (Claunia.PropertyList.NSDictionary)this.dict[name];
        }

        /// <summary>
        /// Copies only one level into a read-only snapshot; nested values come from ToObject, and
        /// later edits to the list are not reflected.
        /// </summary>
        protected ReadOnlyDictionary<string, object> GetDictionary(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return null;
            }

            var result = new Dictionary<string, object>();
            var dictionary = (Claunia.PropertyList.NSDictionary)this.dict[name];
            foreach (var key in dictionary.Keys)
            {
                result.Add(key, dictionary.ObjectForKey(key).ToObject());
            }

            return new ReadOnlyDictionary<string, object>(result);
        }

        /// <summary>
        /// Unlike SetString, a null value throws instead of removing the key; an existing nested
        /// dictionary is cleared and refilled rather than replaced.
        /// </summary>
        protected void SetDictionary(string name, ReadOnlyDictionary<string, object> value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (!this.dict.ContainsKey(name))
            {
                this.dict.Add(name, new Claunia.PropertyList.NSDictionary());
            }

            var nsdictionary = (Claunia.PropertyList.NSDictionary)this.dict[name];

            nsdictionary.Clear();

            foreach (var element in value)
            {
                nsdictionary.Add(element.Key, NSObjectExtensions.GetPListValue(element.Value));
            }
        }

        /// <summary>
        /// The int is narrowed to short in the default unchecked context, so a stored 70000 reads
        /// back as 4464 (70000 − 65536).
        /// </summary>
        protected short? GetNullableInt16(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                return (short)((Claunia.PropertyList.NSNumber)this.dict[name]).ToInt();
            }

            return null;
        }

        protected int? GetNullableInt32(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToInt();
            }

            return null;
        }

        /// <summary>
        /// Missing key gives 0, so callers cannot tell an absent value from a stored zero.
        /// </summary>
        protected short GetInt16(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return 0;
            }

            return (short)((Claunia.PropertyList.NSNumber)this.dict[name]).ToInt();
        }

        protected int GetInt32(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return 0;
            }

            return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToInt();
        }

        /// <summary>
        /// Reads the full 64-bit value, with no narrowing.
        /// </summary>
        protected long GetInt64(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return 0;
            }

            return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToLong();
        }

        /// <summary>
        /// Sets through the indexer, which adds or replaces the entry, and does not consult
        /// ReadOnly; the full long value is stored.
        /// </summary>
        protected void SetInt16(string name, long value)
        {
            this.dict[name] = new Claunia.PropertyList.NSNumber(value);
        }

        /// <summary>
        /// Also writes through the indexer without consulting ReadOnly.
        /// </summary>
        protected void SetInt32(string name, int value)
        {
            this.dict[name] = new Claunia.PropertyList.NSNumber(value);
        }

        /// <summary>
        /// Replaces any existing entry with a new number object rather than editing it.
        /// </summary>
        protected void SetLong(string name, long value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (!this.dict.ContainsKey(name))
            {
                this.dict.Add(name, new Claunia.PropertyList.NSNumber(value));
            }
            else
            {
                this.dict[name] = new Claunia.PropertyList.NSNumber(value);
            }
        }

        /// <summary>
        /// Lazy; each element must be a number or the cast throws during enumeration.
        /// </summary>
        protected IEnumerable<long> GetLongArray(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                var array = (Claunia.PropertyList.NSArray)this.dict[name];

                foreach (var element in array)
                {
                    yield return ((Claunia.PropertyList.NSNumber)element).ToLong();
                }
            }
        }

        /// <summary>
        /// Missing key gives 0.
        /// </summary>
        protected double GetDouble(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return 0;
            }

            return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToDouble();
        }

        /// <summary>
        /// Missing key gives false.
        /// </summary>
        protected bool GetBoolean(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return false;
            }

            return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToBool();
        }

        protected void SetBoolean(string name, bool value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (!this.dict.ContainsKey(name))
            {
                this.dict.Add(name, new Claunia.PropertyList.NSNumber(value));
            }
            else
            {
                this.dict[name] = new Claunia.PropertyList.NSNumber(value);
            }
        }

        /// <summary>
        /// Keeps "absent" (null) apart from a stored false.
        /// </summary>
        protected bool? GetNullableBoolean(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return null;
            }

            return ((Claunia.PropertyList.NSNumber)this.dict[name]).ToBool();
        }

        /// <summary>
        /// A null value removes the key, so a later GetNullableBoolean returns null again.
        /// </summary>
        protected void SetNullableBoolean(string name, bool? value)
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (value.HasValue)
            {
                this.SetBoolean(name, value.Value);
            }
            else
            {
                if (this.dict.ContainsKey(name))
                {
                    this.dict.Remove(name);
                }
            }
        }

        protected byte[] GetData(string name)
        {
            if (!this.dict.ContainsKey(name))
            {
                return null;
            }

            return (byte[])this.dict[name].ToObject();
        }

        /// <summary>
        /// Null removes the entry; otherwise the entry is replaced. ReadOnly is not consulted.
        /// </summary>
        protected void SetData(string name, byte[] value)
        {
            if (value == null)
            {
                this.dict.Remove(name);
            }
            else
            {
                this.dict[name] = new Claunia.PropertyList.NSData(value);
            }
        }

        protected IEnumerable<byte[]> GetDataArray(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                var array = (Claunia.PropertyList.NSArray)this.dict[name];

                foreach (var element in array)
                {
                    yield return (byte[])element.ToObject();
                }
            }
        }

        /// <summary>
        /// Builds a new array and replaces the entry as a whole, unlike SetStringArray, which
        /// refills the existing array.
        /// </summary>
        protected void SetDataArray(string name, IEnumerable<byte[]> value)
        {
            if (value == null)
            {
                this.dict.Remove(name);
            }
            else
            {
                var array = new Claunia.PropertyList.NSArray();
                foreach (var element in value)
                {
                    array.Add(new Claunia.PropertyList.NSData(element));
                }

                this.dict[name] = array;
            }
        }

        /// <summary>
        /// Yields the live nested dictionaries, so changes to them change this list.
        /// </summary>
        protected IEnumerable<Claunia.PropertyList.NSDictionary> GetDictArray(string name)
        {
            if (this.dict.ContainsKey(name))
            {
                var array = (Claunia.PropertyList.NSArray)this.dict[name];

                foreach (var element in array)
                {
                    yield return (Claunia.PropertyList.NSDictionary)element;
                }
            }
        }

        /// <summary>
        /// Ensures that a <see cref="Claunia.PropertyList.NSDictionary"/> with a certain name exists.
        /// </summary>
        /// <param name="name">
        /// The name of the dictionary.
        /// </param>
        protected void EnsureDictionary(string name)
        {
            // Read-only lists are left as they are, so the key may still be missing afterwards and
            // GetDict then returns null.
            if (!this.dict.ContainsKey(name) && !this.ReadOnly)
            {
                this.dict[name] = new Claunia.PropertyList.NSDictionary();
            }
        }
    }
}
