/*
 * Wraps a Dictionary<string, object> as a property bag for JSON data and exposes it through
 * generic and non-generic dictionary and collection interfaces, all of which read and write the
 * single m_properties field. A bag is built empty, from key/value pairs, or by decoding JSON text
 * with MiniJSON, and is turned back into JSON text with MiniJSON.jsonEncode. Reads go through
 * GetValue or TryGetValue, and the typed TryGetValueAsX methods add a conversion on top that
 * accepts strings, doubles or values already of the wanted type. Most GetValueAsX wrappers drop
 * the success flag and return whatever the Try method left in its out value. Writes go through the
 * string indexer, so Add overwrites instead of failing on a duplicate key. Merging, removal by
 * dotted path, reflection copies to and from objects, and shallow or JSON round-trip clones all
 * work on the same dictionary.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using Quavolia.Common.Network;

namespace Quavolia.Common.Network
{
    public partial class JSONPropertyBag : IEnumerable<KeyValuePair<string, object>>, IDictionary<string, object>, ICollection<KeyValuePair<string, object>>, IEnumerable, IDictionary, ICollection
    {
        #region Construction
        public JSONPropertyBag() { m_properties = new Dictionary<string, object>(); }
        /// <summary>
        /// Capacity only presizes the backing dictionary; the bag starts empty.
        /// </summary>
        public JSONPropertyBag(int capacity) { m_properties = new Dictionary<string, object>(capacity); }
        /// <summary>
        /// Each pair goes through Add and so through the indexer. A repeated key keeps the last
        /// value, and a null key throws ArgumentException.
        /// </summary>
        public JSONPropertyBag(IEnumerable<KeyValuePair<string, object>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            this.m_properties = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> item in items)
                Add(item.Key, item.Value);
        }
        /// <summary>
        /// Decodes JSON text and adopts the dictionary of the bag that MiniJSON returns. Any
        /// exception leaves the bag empty and logs the stack trace instead of being rethrown. That
        /// includes a null argument, whose ArgumentNullException is thrown inside the try, and a
        /// root that does not cast to JSONPropertyBag.
        /// </summary>
        public JSONPropertyBag(string messageData)
        {
            try
            {
				if (messageData == null)
				{
					throw new ArgumentNullException("messageData");
				}

                // An empty string skips decoding and gives an empty dictionary without logging.
                m_properties = !string.IsNullOrEmpty(messageData)
                    ? ((JSONPropertyBag)MiniJSON.jsonDecode(messageData)).m_properties
                    : new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                m_properties = new Dictionary<string, object>();
                PortDebug.LogError("Not valid JSON. StackTrace:\n" + e.StackTrace);
            }
        }
        #endregion
        #region IDictionary Implementation
        /// <summary>
        /// The non-generic interface accepts object keys, and any key that is not a string is
        /// rejected with ArgumentException instead of being looked up.
        /// </summary>
        bool IDictionary.Contains(object key)
        { string key_str = key as string; if (key_str == null) throw new ArgumentException("key must be a string", "key"); return m_properties.ContainsKey(key_str); }
        System.Collections.IDictionaryEnumerator IDictionary.GetEnumerator()
        { IDictionary p = m_properties; return p.GetEnumerator(); }
        bool IDictionary.IsFixedSize
        { get { return false; } }
        ICollection IDictionary.Keys
        { get { return m_properties.Keys; } }
        ICollection IDictionary.Values
        { get { return m_properties.Values; } }
        /// <summary>
        /// Both accessors forward to the string indexer, so reading a missing key returns null here
        /// too instead of throwing.
        /// </summary>
        object IDictionary.this[object key]
        {
            get
            {
                string key_str = key as string;
                if (key_str == null) throw new ArgumentException("key must be a string", "key");
                return this[key_str];
            }
            set
            {
                string key_str = key as string;
                if (key_str == null) throw new ArgumentException("key must be a string", "key");
                 this[key_str] = value;
            }
        }
        void ICollection.CopyTo(Array array, int index)
        { ((ICollection)m_properties).CopyTo(array, index); }
        bool ICollection.IsSynchronized
        { get { return false; } }
        /// <summary>
        /// Hands out the inner dictionary's SyncRoot, so locking on it locks the same object as
        /// locking through the dictionary.
        /// </summary>
        object ICollection.SyncRoot
        { get { return ((ICollection)m_properties).SyncRoot; } }
        IEnumerator IEnumerable.GetEnumerator()
        { return m_properties.GetEnumerator(); }
        #endregion
        #region ICollection<KeyValuePair<string, object>> Implementation
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        { Add(item.Key, item.Value); }
        /// <summary>
        /// Values are compared with Equals, so a stored 1.0 matches another boxed 1.0.
        /// </summary>
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        { return m_properties.ContainsKey(item.Key) && object.Equals(this.GetValue(item.Key), item.Value); }
        /// <summary>
        /// Writes pairs in dictionary order starting at arrayIndex, with no bounds check first. A
        /// too-short array throws IndexOutOfRangeException once the index passes its end.
        /// </summary>
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<string, object> item in m_properties)
                array[arrayIndex++] = item;
        }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        { return m_properties.Remove(item.Key); }
        #endregion

		#region Interface
		/// <summary>
		/// Unlike Dictionary, the getter returns null for a missing key instead of throwing. The
		/// setter stores null values as real entries and replaces an existing entry.
		/// </summary>
		public object this[string key] { get { return GetValue(key); } set { if (key == null) throw new ArgumentNullException("key"); m_properties[key] = value; } }
		public bool ContainsKey(string key) { return m_properties.ContainsKey(key); }

		/// <summary>
		/// Returns null both for a missing key and for a key stored with a null value. Use
		/// TryGetValue or ContainsKey to tell the two apart. A null key throws from the dictionary
		/// lookup.
		/// </summary>
		public object GetValue(string key) { object value; m_properties.TryGetValue(key, out value); return value; }
		public bool TryGetValue(string key, out object value) { return m_properties.TryGetValue(key, out value); }

		// Same as GetValue.
		public object GetValueAsObject(string key) { return this.GetValue(key); }
		public bool TryGetValueAsObject(string key, out object value) { return this.TryGetValue(key, out value); }

		public static double ConvertObjectToNumber(object v)
		{
			// Null reads as 0. Strings use Double.Parse with the invariant culture, as
			// TryGetValueAsDouble does, and throw when not numeric.
			if (v == null) { return 0; }
			else if (v is string) { return Double.Parse((string)v, CultureInfo.InvariantCulture); }
			else if (v is double) { return (double)v; }
			else { return System.Convert.ToDouble(v); }
		}

		/// <summary>
		/// A missing key reads as 0 because GetValue returns null.
		/// </summary>
		public double GetValueAsNumber(string key) { return ConvertObjectToNumber(this.GetValue(key)); }
		/// <summary>
		/// Returns false only for a missing key or a null value. A non-numeric string still throws
		/// from ConvertObjectToNumber instead of returning false.
		/// </summary>
		public bool TryGetValueAsNumber(string key, out double value)
		{
			object v;
			if (this.TryGetValue(key, out v) && v != null)
			{
				value = ConvertObjectToNumber(v);
				return true;
			}

			value = 0;
			return false;
		}

		/// <summary>
		/// Like the other GetValueAsX wrappers, this ignores the success flag, so a missing key, a
		/// null value and an unconvertible value all come back as the out value the Try method set,
		/// here null.
		/// </summary>
		public DataBuffer GetValueAsDataBuffer(string key) { DataBuffer value; TryGetValueAsDataBuffer(key, out value); return value; }

		/// <summary>
		/// A missing key returns false, while a key present with a null value returns true with a
		/// null buffer. Only a value of no usable shape returns false.
		/// </summary>
		public bool TryGetValueAsDataBuffer(string key, out DataBuffer value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			if (v != null)
			{
				DataBuffer db = v as DataBuffer;
				if (db != null)
				{
					// A writable buffer is wrapped in a new DataBuffer built from it instead of
					// being handed out. A read-only buffer is returned as is.
					value = (db.CanWrite) ? new DataBuffer(db) : db;
					return true;
				}

				ICollection<byte> b = v as ICollection<byte>;
				if (b != null)
				{
					value = new DataBuffer(b);
					return true;
				}

				byte[] barray;
				// Falls back to reading the same key as a list of numbers. For example, a stored
				// list of 1.0, 2.0 and 255.0 becomes a three-byte buffer.
				if (this.TryGetValueAsByteArray(key, out barray))
				{
					value = new DataBuffer(barray);
					return true;
				}

				value = null;
				return false;
			}
			else
			{
				value = null;
				return true;
			}
		}

		public JSONPropertyBag GetValueAsJSONPropertyBag(string key) { JSONPropertyBag v; this.TryGetValueAsJSONPropertyBag(key, out v); return v; }
		/// <summary>
		/// A missing key returns false and a null value returns true with null. A bag, a JSON
		/// string or any enumerable of string/object pairs yields a new bag, and any other value
		/// returns false.
		/// </summary>
		public bool TryGetValueAsJSONPropertyBag(string key, out JSONPropertyBag value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			if (v != null)
			{
				JSONPropertyBag p = v as JSONPropertyBag;
				if (p != null)
				{
					// Copies the entries into a fresh bag, so adding or removing keys on the
					// result does not touch the stored bag. Nested values are still shared.
					value = new JSONPropertyBag(p.m_properties);
					return true;
				}

				string s = v as string;
				if (s != null)
				{
					// Parses through the explicit string operator, so invalid JSON gives an empty,
					// logged bag and the method still returns true.
					value = (JSONPropertyBag)s;
					return true;
				}

				IEnumerable<KeyValuePair<string, object>> ie = v as IEnumerable<KeyValuePair<string, object>>;
				if (ie != null)
				{
					value = new JSONPropertyBag(ie);
					return true;
				}

				value = null;
				return false;
			}
			else
			{
				value = null;
				return true;
			}
		}

		public IList GetValueAsList(string key) { IList v; this.TryGetValueAsList(key, out v); return v; }
		/// <summary>
		/// Any ICollection is copied into a new ArrayList, so changing the result leaves the stored
		/// value alone. A string is not an ICollection, so a string value returns false.
		/// </summary>
		public bool TryGetValueAsList(string key, out IList value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			ICollection c = v as ICollection;
			if (c != null)
			{
				value = new ArrayList(c);
				return true;
			}

			value = null;
			// No collection was found, so a null value succeeds with a null list and any other
			// type fails.
			return v == null;
		}

		public bool GetValueAsBoolean(string key) { bool value; this.TryGetValueAsBoolean(key, out value); return value; }
		/// <summary>
		/// Only strings and bools count. A string is parsed by bool.TryParse, so "True" and "false"
		/// work but "1" does not, and a number returns false.
		/// </summary>
		public bool TryGetValueAsBoolean(string key, out bool value)
		{
			object v;
			if (this.TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return bool.TryParse((string)v, out value);
				}
				else if (v is bool)
				{
					value = (bool)v;
					return true;
				}
			}
			value = false;
			return false;
		}

		public string GetValueAsString(string key) { string value; this.TryGetValueAsString(key, out value); return value; }

		public bool TryGetValueAsString(string key, out string value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			if (v == null)
			{
				value = null;
				return true;
			}

			if (v is string)
			{
				value = (string)v;
				return true;
			}

			value = null;
			return false;
		}


		public char GetValueAsChar(string key) { char value; this.TryGetValueAsChar(key, out value); return value; }

		/// <summary>
		/// A double is truncated to a UTF-16 code unit, for example 65.0 gives 'A'. Strings are not
		/// converted and return false.
		/// </summary>
		public bool TryGetValueAsChar(string key, out char value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is char)
				{
					value = (char)v;
					return true;
				}
				else if (v is double)
				{
					value = (char)(ushort)(double)v;
					return true;
				}
			}
			value = '\0';
			return false;
		}

		public byte GetValueAsByte(string key) { byte value; this.TryGetValueAsByte(key, out value); return value; }

		/// <summary>
		/// A double is cast straight to byte, for example 200.0 gives 200 and 3.9 gives 3. Strings
		/// return false here, unlike the larger integer types.
		/// </summary>
		public bool TryGetValueAsByte(string key, out byte value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is byte)
				{
					value = (byte)v;
					return true;
				}
				else if (v is double)
				{
					value = (byte)(double)v;
					return true;
				}
			}
			value = 0;
			return false;
		}

		public Int64 GetValueAsInt64(string key) { Int64 value; this.TryGetValueAsInt64(key, out value); return value; }

		/// <summary>
		/// Strings are parsed by Int64.TryParse with the current culture's defaults, unlike Single
		/// and Double, which parse with the invariant culture. A double is truncated toward zero,
		/// for example -2.7 gives -2.
		/// </summary>
		public bool TryGetValueAsInt64(string key, out Int64 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Int64.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (Int64)(double)v;
					return true;
				}
				else if (v is Int64)
				{
					value = (Int64)v;
					return true;
				}
				else
				{
					// Any other type uses Convert.ToInt64, which throws on values it cannot
					// convert instead of returning false, for example a nested bag.
					value = System.Convert.ToInt64(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public UInt64 GetValueAsUInt64(string key) { UInt64 value; this.TryGetValueAsUInt64(key, out value); return value; }

		public bool TryGetValueAsUInt64(string key, out UInt64 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return UInt64.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (UInt64)(double)v;
					return true;
				}
				else if (v is UInt64)
				{
					value = (UInt64)v;
					return true;
				}
				else
				{
					// Convert.ToUInt64 throws OverflowException for a negative number of another
					// type, such as a negative int, instead of returning false.
					value = System.Convert.ToUInt64(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public Int32 GetValueAsInt32(string key) { Int32 value; this.TryGetValueAsInt32(key, out value); return value; }

		/// <summary>
		/// Same order of checks as the Int64 version: string parse, then truncation of a double,
		/// then an exact Int32, then Convert.ToInt32 for the rest.
		/// </summary>
		public bool TryGetValueAsInt32(string key, out Int32 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Int32.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (Int32)(double)v;
					return true;
				}
				else if (v is Int32)
				{
					value = (Int32)v;
					return true;
				}
				else
				{
					value = System.Convert.ToInt32(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public UInt32 GetValueAsUInt32(string key) { UInt32 value; this.TryGetValueAsUInt32(key, out value); return value; }

		public bool TryGetValueAsUInt32(string key, out UInt32 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return UInt32.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (UInt32)(double)v;
					return true;
				}
				else if (v is UInt32)
				{
					value = (UInt32)v;
					return true;
				}
				else
				{
					value = System.Convert.ToUInt32(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public Int16 GetValueAsInt16(string key) { Int16 value; this.TryGetValueAsInt16(key, out value); return value; }

		public bool TryGetValueAsInt16(string key, out Int16 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Int16.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (Int16)(double)v;
					return true;
				}
				else if (v is Int16)
				{
					value = (Int16)v;
					return true;
				}
				else
				{
					value = System.Convert.ToInt16(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public UInt16 GetValueAsUInt16(string key) { UInt16 value; this.TryGetValueAsUInt16(key, out value); return value; }

		public bool TryGetValueAsUInt16(string key, out UInt16 value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return UInt16.TryParse((string)v, out value);
				}
				else if (v is double)
				{
					value = (UInt16)(double)v;
					return true;
				}
				else if (v is UInt16)
				{
					value = (UInt16)v;
					return true;
				}
				else
				{
					value = System.Convert.ToUInt16(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public float GetValueAsSingle(string key) { float value; this.TryGetValueAsSingle(key, out value); return value; }

		/// <summary>
		/// Strings parse with NumberStyles.Float and the invariant culture, so "1.5" reads as 1.5
		/// whatever the thread culture is. A double is narrowed to float precision.
		/// </summary>
		public bool TryGetValueAsSingle(string key, out float value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Single.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				else if (v is double)
				{
					value = (Single)(double)v;
					return true;
				}
				else if (v is Single)
				{
					value = (Single)v;
					return true;
				}
				else
				{
					value = System.Convert.ToSingle(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public double GetValueAsDouble(string key) { double value; this.TryGetValueAsDouble(key, out value); return value; }

		public bool TryGetValueAsDouble(string key, out Double value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				else if (v is Double)
				{
					value = (Double)v;
					return true;
				}
				else
				{
					value = System.Convert.ToDouble(v);
					return true;
				}
			}
			value = 0;
			return false;
		}

		public Guid GetValueAsGuid(string key) { Guid value; this.TryGetValueAsGuid(key, out value); return value; }

		/// <summary>
		/// Only strings in a format Guid.TryParse accepts and values already stored as Guid
		/// succeed. Everything else gives Guid.Empty and false.
		/// </summary>
		public bool TryGetValueAsGuid(string key, out Guid value)
		{
			object v;
			if (TryGetValue(key, out v) && v != null)
			{
				if (v is string)
				{
					return Guid.TryParse((string)v, out value);
				}
				else if (v is Guid)
				{
					value = (Guid)v;
					return true;
				}
			}
			value = Guid.Empty;
			return false;
		}

		public string[] GetValueAsStringArray(string key) { string[] value; this.TryGetValueAsStringArray(key, out value); return value; }

		/// <summary>
		/// Elements are copied as they are, with no conversion to string. A missing key fails, and
		/// a null value succeeds with a null array.
		/// </summary>
		public bool TryGetValueAsStringArray(string key, out string[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			IList l = v as IList;
			if (l != null)
			{
				value = new string[l.Count];
				l.CopyTo(value, 0);
				return true;
			}

			value = null;
			return v == null;
		}

		public JSONPropertyBag[] GetValueAsJSONPropertyBagArray(string key) { JSONPropertyBag[] value; this.TryGetValueAsJSONPropertyBagArray(key, out value); return value; }

		public bool TryGetValueAsJSONPropertyBagArray(string key, out JSONPropertyBag[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			IList l = v as IList;
			if (l != null)
			{
				value = new JSONPropertyBag[l.Count];
				l.CopyTo(value, 0);
				return true;
			}

			value = null;
			return v == null;
		}

		public T[] GetValueAsArray<T>(string key) { T[] value; this.TryGetValueAsArray(key, out value); return value; }

		/// <summary>
		/// Copies the list elements directly into a T[] without converting them, so the stored
		/// elements must already be of type T.
		/// </summary>
		public bool TryGetValueAsArray<T>(string key, out T[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			IList l = v as IList;
			if (l != null)
			{
				T[] results = new T[l.Count];
				l.CopyTo(results, 0);
				value = results;
				return true;
			}

			value = null;
			return v == null;
		}

		public T[] GetValueAsArray<T>(string key, Converter<object, T> Convert) { T[] value; this.TryGetValueAsArray(key, Convert, out value); return value; }

		/// <summary>
		/// Applies the converter to each element in order. An exception from the converter is not
		/// caught and ends the call.
		/// </summary>
		public bool TryGetValueAsArray<T>(string key, Converter<object, T> Convert, out T[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			IList l = v as IList;
			if (l != null)
			{
				T[] results = new T[l.Count];
				for (int i = 0; i < l.Count; i++)
				{
					results[i] = Convert(l[i]);
				}

				value = results;
				return true;
			}

			value = null;
			return v == null;
		}

		public T[] GetValueAsEnumArray<T>(string key) { T[] value; this.TryGetValueAsEnumArray(key, out value); return value; }

		/// <summary>
		/// Each element goes through InternalConvertToEnum, so names, numbers and enum values can
		/// be mixed in one list.
		/// </summary>
		public bool TryGetValueAsEnumArray<T>(string key, out T[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}

			IList l = v as IList;
			if (l != null)
			{
				T[] results = new T[l.Count];
				for (int i = 0; i < l.Count; i++)
				{
					results[i] = InternalConvertToEnum<T>(l[i]);
				}

				value = results;
				return true;
			}

			value = null;
			return v == null;
		}

		public byte[] GetValueAsByteArray(string key) { byte[] value; this.TryGetValueAsByteArray(key, out value); return value; }

		/// <summary>
		/// A DataBuffer value is read from offset 0 for its full length, which leaves the buffer's
		/// position moved by the read. Any other value is read as a list and each element
		/// converted.
		/// </summary>
		public bool TryGetValueAsByteArray(string key, out byte[] value)
		{
			DataBuffer buffer = this.GetValue(key) as DataBuffer;
			if (buffer != null)
			{
				value = new byte[buffer.Length];
				buffer.Seek(0, SeekOrigin.Begin);
				buffer.Read(value, 0, value.Length);
				return true;
			}

			// Each element is either a byte or goes through ConvertObjectToNumber and is then
			// cast, so 7.0, "7" and null give 7, 7 and 0.
			return this.TryGetValueAsArray(key, v => (v is byte) ? ((byte)v) : (byte)JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

		public bool[] GetValueAsBooleanArray(string key) { bool[] value; this.TryGetValueAsBooleanArray(key, out value); return value; }
		/// <summary>
		/// Uses the unconverted array copy, so the elements must already be bools; strings such as
		/// "true" are not parsed.
		/// </summary>
		public bool TryGetValueAsBooleanArray(string key, out bool[] value) { return this.TryGetValueAsArray(key, out value); }

		public Int32[] GetValueAsInt32Array(string key) { Int32[] value; this.TryGetValueAsInt32Array(key, out value); return value; }

		public bool TryGetValueAsInt32Array(string key, out Int32[] value)
		{
			// An element that is not already an Int32 goes through ConvertObjectToNumber and is
			// truncated, so 2.9 gives 2 and "12" gives 12.
			return this.TryGetValueAsArray(key, v => (v is Int32) ? ((Int32)v) : (Int32)JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

		public Int64[] GetValueAsInt64Array(string key) { Int64[] value; this.TryGetValueAsInt64Array(key, out value); return value; }

		public bool TryGetValueAsInt64Array(string key, out Int64[] value)
		{
			return this.TryGetValueAsArray(key, v => (v is Int64) ? ((Int64)v) : (Int64)JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

		public Int16[] GetValueAsInt16Array(string key) { Int16[] value; this.TryGetValueAsInt16Array(key, out value); return value; }

		public bool TryGetValueAsInt16Array(string key, out Int16[] value)
		{
			return this.TryGetValueAsArray(key, v => (v is Int16) ? ((Int16)v) : (Int16)JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

		public double[] GetValueAsDoubleArray(string key) { double[] value; this.TryGetValueAsDoubleArray(key, out value); return value; }

		public bool TryGetValueAsDoubleArray(string key, out double[] value)
		{
			return this.TryGetValueAsArray(key, v => JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

		public Single[] GetValueAsSingleArray(string key) { Single[] value; this.TryGetValueAsSingleArray(key, out value); return value; }

		public bool TryGetValueAsSingleArray(string key, out Single[] value)
		{
			// Every element, even one that is already a float, goes through ConvertObjectToNumber
			// as a double and is then narrowed.
			return this.TryGetValueAsArray(key, v => (float)JSONPropertyBag.ConvertObjectToNumber(v), out value);
		}

        /// <summary>
        /// Parses with the invariant culture, assumes UTC when the text has no offset and converts
        /// the result to UTC. For example, a time of 05:00 written with offset +02:00 comes back as
        /// 03:00 UTC.
        /// </summary>
        private DateTime DateTime_Parse(string s)
        {
            return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal);
        }
		/// <summary>
		/// An unparseable string yields the default DateTime but still returns true. Only null and
		/// types other than string or DateTime return false.
		/// </summary>
		private bool TryConvertToDateTime(object v, out DateTime value)
		{
			if (v != null)
			{
                if (v is string)
                {
                    try{value = DateTime_Parse((string)v);}
                    catch(Exception){value = new DateTime();}
                }
                else if( v is DateTime )
                    value = ((DateTime)v).ToUniversalTime();
                else
                {
                    value = new DateTime();
                    return false;
                }
                return true;
			}
            value = new DateTime();
            return false;
		}
		public DateTime GetValueAsDateTime(string key) { DateTime value; this.TryGetValueAsDateTime(key, out value); return value; }

		/// <summary>
		/// The result of TryGetValue is ignored, because a missing key leaves v null and
		/// TryConvertToDateTime already returns false for null.
		/// </summary>
		public bool TryGetValueAsDateTime(string key, out DateTime value)
		{
			object v;
			this.TryGetValue(key, out v);
			return this.TryConvertToDateTime(v, out value);
		}

		public DateTime? GetValueAsNullableDateTime(string key) { DateTime? value; this.TryGetValueAsNullableDateTime(key, out value); return value; }

		public bool TryGetValueAsNullableDateTime(string key, out DateTime? value) 
		{
			// A DateTime value is returned as stored, without the UTC conversion that
			// GetValueAsDateTime applies. Other values use TryConvertToDateTime, and its failure
			// gives the default DateTime.
			Converter<object, DateTime> convert = (object v) => { if (v is DateTime) { return (DateTime)v; } else { DateTime d; this.TryConvertToDateTime(v, out d); return d; } };
			return this.TryGetValueAsNullable(key, convert, out value);
		}

		public TimeSpan GetValueAsTimeSpan(string key) { TimeSpan value; this.TryGetValueAsTimeSpan(key, out value); return value; }

		public bool TryGetValueAsTimeSpan(string key, out TimeSpan value)
		{
			object v;
			this.TryGetValue(key, out v);
			return this.TryConvertToTimeSpan(v, out value);
		}
		/// <summary>
		/// Strings go through TimeSpan.Parse with the current culture. A parse failure yields a
		/// zero TimeSpan but still returns true.
		/// </summary>
		private bool TryConvertToTimeSpan(object v, out TimeSpan value)
		{
			if (v != null)
			{
				if (v is string)
				{
                    try{value = System.TimeSpan.Parse((string)v);}
                    catch(Exception){value = new TimeSpan();}
                }
                else if( v is TimeSpan )
                    value = (TimeSpan)v;
                else
                {
                    value = new TimeSpan();
                    return false;
                }
                return true;
			}
            value = new TimeSpan();
            return false;
		}

		public TimeSpan? GetValueAsNullableTimeSpan(string key) { TimeSpan? value; this.TryGetValueAsNullableTimeSpan(key, out value); return value; }

		public bool TryGetValueAsNullableTimeSpan(string key, out TimeSpan? value)
		{
			Converter<object, TimeSpan> convert = (object v) => { if (v is TimeSpan) { return (TimeSpan)v; } else { TimeSpan d; this.TryConvertToTimeSpan(v, out d); return d; } };
			return this.TryGetValueAsNullable(key, convert, out value);
		}



		public DateTime[] GetValueAsDateTimeArray(string key) { DateTime[] value; this.TryGetValueAsDateTimeArray(key, out value); return value; }

		/// <summary>
		/// Unlike the single DateTime read, string elements are parsed without a try block, so one
		/// unparseable element throws. Elements of other types become the default DateTime.
		/// </summary>
		public bool TryGetValueAsDateTimeArray(string key, out DateTime[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}
			else if (v == null)
			{
				value = null;
				return true;
			}
			else
			{
				IList l = v as IList;
				if (l == null)
				{
					value = null;
					return false;
				}

				value = new DateTime[l.Count];
				for (int i = 0; i < l.Count; i++)
				{
					if (l[i] is string)
					{
						value[i] = DateTime_Parse((string)l[i]);
					}
					else if (l[i] is DateTime)
					{
						value[i] = ((DateTime)l[i]).ToUniversalTime();
					}
					else
					{
						value[i] = new DateTime();
					}
				}
				return true;
			}
		}

		public Guid[] GetValueAsGuidArray(string key) { Guid[] value; this.TryGetValueAsGuidArray(key, out value); return value; }

		public bool TryGetValueAsGuidArray(string key, out Guid[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}
			else if (v == null)
			{
				value = null;
				return true;
			}
			else
			{
				IList l = v as IList;
				if (l == null)
				{
					value = null;
					return false;
				}

				value = new Guid[l.Count];
				for (int i = 0; i < l.Count; i++)
				{
					// new Guid(string) throws FormatException for a malformed element. Elements
					// that are neither strings nor Guids become Guid.Empty.
					if (l[i] is String) { value[i] = new Guid((string)l[i]); }
					else if (l[i] is Guid) { value[i] = (Guid)l[i]; }
					else { value[i] = new Guid(); }
				}
				return true;
			}
		}

		public DataBuffer[] GetValueAsDataBufferArray(string key) { DataBuffer[] value; this.TryGetValueAsDataBufferArray(key, out value); return value; }

		public bool TryGetValueAsDataBufferArray(string key, out DataBuffer[] value)
		{
			object v;
			if (!this.TryGetValue(key, out v))
			{
				value = null;
				return false;
			}
			else if (v == null)
			{
				value = null;
				return true;
			}
			else
			{
				IList l = v as IList;
				if (l == null)
				{
					value = null;
					return false;
				}

				// Elements that are neither a DataBuffer nor a byte collection stay null in the
				// result, and the call still returns true.
				value = new DataBuffer[l.Count];
				for (int i = 0; i < l.Count; i++)
				{
					DataBuffer d = l[i] as DataBuffer;
					if (d != null)
					{
						value[i] = (d.CanWrite) ? new DataBuffer(d) : d;
					}
					else
					{
						ICollection<byte> b = l[i] as ICollection<byte>;
						if (b != null)
						{
							value[i] = new DataBuffer(b);
						}
					}
				}
				return true;
			}
		}

		public T GetValueAsEnum<T>(string key) { T value; this.TryGetValueAsEnum(key, out value); return value; }

		/// <summary>
		/// Returns true for any non-null value present. If the conversion cannot make sense of a
		/// string, the out value is default(T) and the call still reports success.
		/// </summary>
		public bool TryGetValueAsEnum<T>(string key, out T outVal)
		{
			object v;
			if (this.TryGetValue(key, out v) && v != null)
			{
				outVal = InternalConvertToEnum<T>(v);
				return true;
			}

			outVal = default(T);
			return false;
		}

		/// <summary>
		/// Strings go through Enum.Parse, which is case-sensitive by default, and a failure gives
		/// default(T). Numbers are cast to int and then moved into the enum's underlying type. For
		/// example, 2.0 for an enum backed by byte becomes 2, then (byte)2, then the enum member
		/// with that value, whether or not one is defined.
		/// </summary>
		static T InternalConvertToEnum<T>(object v)
		{
			if (v == null)
			{
				return default(T);
			}
			else if (v is string)
			{
				try { return (T)Enum.Parse(typeof(T), (string)v); }
				catch (Exception) { return default(T); }
			}
			else if (v is T)
			{
				return (T)v;
			}
			else
			{
				int i;
				if (v is double)
				{
					i = (int)(double)v;
				}
				else
				{
					i = System.Convert.ToInt32(v);
				}
				// Convert.ChangeType throws OverflowException when the number does not fit the
				// underlying type, for example 300 for an enum backed by byte.
				object n = System.Convert.ChangeType(i, Enum.GetUnderlyingType(typeof(T)));
				return (T)Enum.ToObject(typeof(T), n);
			}
		}

		public T? GetValueAsNullable<T>(string key, Converter<object, T> Convert) where T : struct { T? value; this.TryGetValueAsNullable(key, Convert, out value); return value; }

		/// <summary>
		/// A key present with a null value succeeds with null, and a missing key fails with null.
		/// An exception from the converter is not caught.
		/// </summary>
		public bool TryGetValueAsNullable<T>(string key, Converter<object, T> Convert, out T? value) where T : struct
		{
			object v;
			if (this.TryGetValue(key, out v))
			{
				value = (v == null) ? default(T?) : Convert(v);
				return true;
			}

			value = default(T?);
			return false;
		}

		public T? GetValueAsNullableEnum<T>(string key) where T : struct { T? value; this.TryGetValueAsNullableEnum(key, out value); return value; }

		/// <summary>
		/// Same missing-versus-null rule as TryGetValueAsNullable, with InternalConvertToEnum as
		/// the fixed converter.
		/// </summary>
		public bool TryGetValueAsNullableEnum<T>(string key, out T? value) where T : struct
		{
			object v;
			if (this.TryGetValue(key, out v))
			{
				value = (v == null) ? default(T?) : InternalConvertToEnum<T>(v);
				return true;
			}

			value = default(T?);
			return false;
		}

		public byte? GetValueAsNullableByte(string key) { byte? value; this.TryGetValueAsNullableByte(key, out value); return value; }
		public bool TryGetValueAsNullableByte(string key, out byte? value) { return this.TryGetValueAsNullable(key, v => (v is byte) ? ((byte)v) : (byte)JSONPropertyBag.ConvertObjectToNumber(v), out value); }

		public Boolean? GetValueAsNullableBoolean(string key) { Boolean? value; this.TryGetValueAsNullableBoolean(key, out value); return value; }
		/// <summary>
		/// The value is cast straight to bool, so a stored string such as "true" throws
		/// InvalidCastException instead of being parsed.
		/// </summary>
		public bool TryGetValueAsNullableBoolean(string key, out Boolean? value) { return this.TryGetValueAsNullable(key, v => (bool)v, out value); }

		public Int32? GetValueAsNullableInt32(string key) { Int32? value; this.TryGetValueAsNullableInt32(key, out value); return value; }
		public bool TryGetValueAsNullableInt32(string key, out Int32? value) { return this.TryGetValueAsNullable(key, v => (v is Int32) ? (Int32)v : (Int32)JSONPropertyBag.ConvertObjectToNumber(v), out value); }

		public Int16? GetValueAsNullableInt16(string key) { Int16? value; this.TryGetValueAsNullableInt16(key, out value); return value; }
		public bool TryGetValueAsNullableInt16(string key, out Int16? value) { return this.TryGetValueAsNullable(key, v => (v is Int16) ? (Int16)v : (Int16)JSONPropertyBag.ConvertObjectToNumber(v), out value); }

		public Guid? GetValueAsNullableGuid(string key) { Guid? value; this.TryGetValueAsNullableGuid(key, out value); return value; }
		/// <summary>
		/// A string value goes through new Guid, which throws FormatException on malformed text,
		/// and any other non-Guid type fails its cast.
		/// </summary>
		public bool TryGetValueAsNullableGuid(string key, out Guid? value) { return this.TryGetValueAsNullable(key, v => (v is Guid) ? (Guid)v : new Guid((string)v), out value); }

		public Single? GetValueAsNullableSingle(string key) { Single? value; this.TryGetValueAsNullableSingle(key, out value); return value; }
		public bool TryGetValueAsNullableSingle(string key, out Single? value) { return this.TryGetValueAsNullable(key, v => (v is Single) ? (Single)v : (Single)JSONPropertyBag.ConvertObjectToNumber(v), out value); }
		#endregion

		#region Transformers
		/// <summary>
		/// Copies only into public instance fields whose names match keys. A value whose type does
		/// not fit the field makes SetValue throw. A struct is filled in one boxed copy, which is
		/// returned.
		/// </summary>
		public T DeserializeTo<T>(T Target)
		{
			// For a struct, the fields are set on this boxed copy, and the unboxed copy is what
			// comes back. For a class, boxed is the same object, so Target itself is changed. A
			// null Target throws at GetType.
			object boxed = Target;
			Type Binder = Target.GetType();

			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			//Gets root FieldInfo type
			FieldInfo[] bindingfields;
			bindingfields = Binder.GetFields(flags);
			foreach (FieldInfo f in bindingfields)
			{
				object v;
				// Keys with no matching field are ignored, and fields with no matching key keep
				// their current values.
				if (TryGetValue(f.Name, out v))
				{
					f.SetValue(boxed, v);
				}
			}

			return (T)boxed;
		}
		#endregion

		#region Class Methods
		/// <summary>
		/// Convert an object and all of its public fields/properties to a JSONPropertyBag.
		/// </summary>
			public static JSONPropertyBag ConvertFrom(object obj)
			{
				// Fields are copied first and properties second. A property named like a field
				// overwrites the field's entry. Values are stored as they are, not converted into
				// nested bags, and a null obj throws at GetType.
				JSONPropertyBag bag = new JSONPropertyBag();
				Type Binder = obj.GetType();

				BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
				//Gets root FieldInfo type
				FieldInfo[] bindingfields;
				bindingfields = Binder.GetFields(flags);
				foreach (FieldInfo f in bindingfields)
				{
					bag[f.Name] = f.GetValue(obj);
				}
				{
					PropertyInfo[] bindingproperties;
					bindingproperties = Binder.GetProperties(flags);
					foreach (PropertyInfo p in bindingproperties)
					{
						MethodInfo g = p.GetGetMethod();
						// Properties without a public getter, and indexers, are skipped.
						if (g != null && g.GetParameters().Length == 0)
						{
							bag[p.Name] = g.Invoke(obj, null);
						}
					}
				}

				return bag;
			}

			/// <summary>
			/// Shallow copy: the new bag has its own dictionary, but nested bags, lists and buffers
			/// are shared with this one.
			/// </summary>
			public JSONPropertyBag Clone()
			{
				JSONPropertyBag result = new JSONPropertyBag(this.m_properties.Count);
				foreach (var kvp in this.m_properties)
				{
					result[kvp.Key] = kvp.Value;
				}

				return result;
			}

			/// <summary>
			/// Copies by encoding to JSON text and decoding it again, so nested values are not
			/// shared. Values come back as whatever the decoder produces for their encoded text.
			/// </summary>
			public static JSONPropertyBag DeepClone(JSONPropertyBag Bag)
			{
				return (Bag == null) ? null : new JSONPropertyBag(MiniJSON.jsonEncode(Bag.m_properties));
			}

			/// <summary>
			/// A null value is a removal request, so a key cannot be set to null through this
			/// method. Other values are set shallowly and replace existing entries.
			/// </summary>
			public void SetProperties(IDictionary<string, object> values)
			{
				foreach (var kvp in values)
				{
					if (kvp.Value == null)
						this.Remove(kvp.Key);
					else
						this[kvp.Key] = kvp.Value;
				}
			}

			public void SetProperties(JSONPropertyBag values)
			{ this.SetProperties(values.m_properties); }

			/// <summary>
			/// Merges one level deeper than SetProperties. When both the incoming and the existing
			/// value under a key are bags, the existing bag is updated in place by SetProperties
			/// instead of being replaced. Bags nested deeper than that are replaced whole.
			/// </summary>
			public void SetPropertiesWithDepth2(JSONPropertyBag values)
			{
				// Rejects merging a bag into itself, which would change the dictionary this loop
				// is enumerating.
				if (System.Object.ReferenceEquals(values, this))
				{
					throw new ArgumentException("values cannot be same instance as this", "values");
				}

				foreach (var kvp in values)
				{
					if (kvp.Value == null)
					{
						this.Remove(kvp.Key);
					}
					else
					{
						if (kvp.Value is JSONPropertyBag)
						{
							JSONPropertyBag bag;
							if ((bag = this.GetValue(kvp.Key) as JSONPropertyBag) != null)
							{
								// The existing nested bag is changed in place, so every other
								// holder of that same instance sees the merged keys.
								bag.SetProperties(kvp.Value as JSONPropertyBag);
								continue;
							}
						}

						this[kvp.Key] = kvp.Value;
					}
				}
			}

			/// <summary>
			/// Delimiter for the dotted paths taken by UnsetProperty.
			/// </summary>
			static readonly char[] unsetCharDelimeter = new char[] { '.' };

			public void UnsetProperties(string[] Properties)
			{
				if (Properties == null)
				{
					throw new ArgumentNullException();
				}

				foreach (string Property in Properties)
				{
					this.UnsetProperty(Property);
				}
			}

			public void UnsetProperty(String Property)
			{
				if (Property == null)
				{
					throw new ArgumentNullException();
				}

				// A count of 2 splits only at the first dot, so "a.b.c" gives "a" and "b.c", and
				// the remainder is passed down one level per call.
				string[] unsetSubBags = Property.Split(unsetCharDelimeter, 2);

				//first entry is the base level property
				if (unsetSubBags.Length == 1)
				//value to be removed is found on this level
				{
					this.Remove(unsetSubBags[0]);
				}
				else //otherwise pass on the rest of the list to the lower level JSONPropertyBag
				{
					// If the first segment is missing or is not a bag, nothing is removed and no
					// error is raised.
					JSONPropertyBag deeperPOE = this.GetValue(unsetSubBags[0]) as JSONPropertyBag;
					if (deeperPOE != null)
					{
						deeperPOE.UnsetProperty(unsetSubBags[1]);
					}
				}

			}

			/// <summary>
			/// Keys missing from this bag are skipped. A key listed twice makes dict.Add throw
			/// ArgumentException.
			/// </summary>
			private void CopyPropertiesToDictionary(IDictionary<string, object> dict, IEnumerable<string> propertyKeys)
			{
				foreach (string key in propertyKeys)
				{
					object value;
					if (this.TryGetValue(key, out value))
						dict.Add(key, value);
				}
			}

			/// <summary>
			/// Returns a shallow copy, so nested values are shared with this bag.
			/// </summary>
			public JSONPropertyBag GetProperties()
			{
				return this.Clone();
			}

			public JSONPropertyBag GetProperties(IEnumerable<string> propertyKeys)
			{
				JSONPropertyBag JPB = new JSONPropertyBag();
				this.CopyPropertiesToDictionary(JPB.m_properties, propertyKeys);
				return JPB;
			}

		public override String ToString()
		{
			return MiniJSON.jsonEncode(m_properties);
		}

		/* Save us an allocation */
		public bool Serialize(char[] outChars, out int length)
		{
			// Encodes into the caller's buffer instead of building a string. The result and the
			// length are whatever MiniJSON reports.
			return MiniJSON.jsonEncode(m_properties, outChars, out length);
		}
		#endregion

		#region IDictionary<String,Object> Implementation
		/// <summary>
		/// Any key that is not a string throws ArgumentException. An existing key is overwritten
		/// through the indexer.
		/// </summary>
		public void Add(Object key, Object value)
		{
			string key_str = key as string;
            if (key_str == null) throw new ArgumentException("key must be a string", "key");
			this[key_str]= value;
		}
		public void Clear()
		{
			m_properties.Clear();
		}
		public bool IsReadOnly { get { return false; } }
		/// <summary>
		/// Rejects non-string keys the same way, and a missing key is ignored.
		/// </summary>
		public void Remove(Object key)
		{
			string key_str = key as string;
            if (key_str == null) throw new ArgumentException("key must be a string", "key");
			m_properties.Remove(key_str);
		}
		#endregion
		#region IDictionary<String,Object> Implementation
		public int Count { get { return m_properties.Count; } }
		public void Add(string key, Object value)
		{
			if (key == null) throw new ArgumentException("key must be a string", "key");
			this[key] = value;
		}
		public ICollection<string> Keys { get { return m_properties.Keys; } }
		/// <summary>
		/// A null key throws ArgumentException here, not ArgumentNullException as the indexer
		/// setter does.
		/// </summary>
		public bool Remove(string key)
		{
			if (key == null) throw new ArgumentException("key must be a string", "key");
       		return m_properties.Remove(key);
		}
		public ICollection<Object> Values { get { return m_properties.Values; } }
		#endregion
		#region IDictionary<String,Object> Implementation
		public IEnumerator<KeyValuePair<string, Object>> GetEnumerator()
		{
			return m_properties.GetEnumerator();
		}
		#endregion

			/// <summary>
			/// Cast a string that represents a json object as a JSONPropertyBag.
			/// </summary>
			/// <param name="messageData">
			/// 		string: A root level json object.
			/// 		null or empty: empty bag
			/// 		Invalid json: empty bag and log error
			/// </param>
			public static explicit operator JSONPropertyBag(string messageData)
			{
				// Empty text goes straight to the parameterless constructor, so it is not logged
				// as invalid JSON.
				return !String.IsNullOrEmpty(messageData) ? new JSONPropertyBag(messageData) : new JSONPropertyBag();
			}
			public static explicit operator string(JSONPropertyBag bag)
			{
				 return MiniJSON.jsonEncode(bag.m_properties);
			}
			/// <summary>
			/// Returns the inner dictionary itself rather than a copy, so changes made through the
			/// result change this bag.
			/// </summary>
			public static implicit operator Dictionary<string, object> (JSONPropertyBag bag)
			{ return bag.m_properties; }

		/// <summary>
		/// The single store behind every view of the bag: indexers, interfaces, enumerators, clones
		/// and JSON encoding. It is assigned only in the constructors.
		/// </summary>
		private readonly Dictionary<string, Object> m_properties;
    }
}
