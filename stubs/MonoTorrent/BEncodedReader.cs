// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MonoTorrent.Common;

namespace MonoTorrent
{
    /// <summary>
    /// Reads bencoded data: integers as long, strings as byte[], lists as List&lt;object&gt; and
    /// dictionaries as Dictionary&lt;string, object&gt; with UTF-8 keys. Bad data throws TorrentException.
    /// </summary>
    internal class BEncodedReader
    {
        const int kMaxDepth = 100;

        byte[] m_data;
        int m_position;

        public BEncodedReader(byte[] data)
        {
            m_data = data;
            m_position = 0;
        }

        /// <summary>
        /// Offset of the next byte to read
        /// </summary>
        public int Position
        {
            get { return m_position; }
        }

        /// <summary>
        /// Reads the 'd' that starts a dictionary whose entries the caller reads itself
        /// </summary>
        public void ReadDictionaryStart()
        {
            Expect((byte)'d');
        }

        /// <summary>
        /// Reads the 'e' that ends a list or dictionary; false when another item follows
        /// </summary>
        public bool TryReadEnd()
        {
            if (PeekByte() == (byte)'e')
            {
                m_position++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a dictionary key
        /// </summary>
        public string ReadKey()
        {
            return Encoding.UTF8.GetString(ReadBytes());
        }

        /// <summary>
        /// Reads one value of any kind
        /// </summary>
        public object ReadValue()
        {
            return ReadValue(0);
        }

        object ReadValue(int depth)
        {
            if (depth > kMaxDepth)
            {
                throw Error("nested too deeply");
            }
            byte next = PeekByte();
            if (next == (byte)'i')
            {
                return ReadInteger();
            }
            if (next == (byte)'l')
            {
                m_position++;
                List<object> list = new List<object>();
                while (!TryReadEnd())
                {
                    list.Add(ReadValue(depth + 1));
                }
                return list;
            }
            if (next == (byte)'d')
            {
                m_position++;
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                while (!TryReadEnd())
                {
                    string key = ReadKey();
                    if (dictionary.ContainsKey(key))
                    {
                        throw Error(string.Format("duplicate key \"{0}\"", key));
                    }
                    dictionary.Add(key, ReadValue(depth + 1));
                }
                return dictionary;
            }
            return ReadBytes();
        }

        long ReadInteger()
        {
            Expect((byte)'i');
            int start = m_position;
            while (PeekByte() != (byte)'e')
            {
                m_position++;
            }
            string text = Encoding.ASCII.GetString(m_data, start, m_position - start);
            m_position++;
            long value;
            if (!long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                throw Error(string.Format("bad integer \"{0}\"", text));
            }
            return value;
        }

        byte[] ReadBytes()
        {
            long length = 0;
            int digits = 0;
            while (PeekByte() != (byte)':')
            {
                byte digit = m_data[m_position];
                if (digit < (byte)'0' || digit > (byte)'9' || digits >= 10)
                {
                    throw Error("bad string length");
                }
                length = length * 10 + (digit - (byte)'0');
                digits++;
                m_position++;
            }
            m_position++;
            if (digits == 0 || length > m_data.Length - m_position)
            {
                throw Error("bad string length");
            }
            byte[] bytes = new byte[length];
            Buffer.BlockCopy(m_data, m_position, bytes, 0, (int)length);
            m_position += (int)length;
            return bytes;
        }

        void Expect(byte expected)
        {
            if (PeekByte() != expected)
            {
                throw Error(string.Format("expected '{0}'", (char)expected));
            }
            m_position++;
        }

        byte PeekByte()
        {
            if (m_position >= m_data.Length)
            {
                throw Error("unexpected end of data");
            }
            return m_data[m_position];
        }

        TorrentException Error(string what)
        {
            return new TorrentException(string.Format("Invalid bencoded data at offset {0}: {1}", m_position, what));
        }
    }
}
