using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Quavolia.Common.Network
{
    /// <summary>
    /// Provides methods and properties to serialize and deserialize strings and primitive types to and from a memory buffer,
    /// placing endian-conversion into the class's methods.
    /// 
    /// This class can be used for reading and writing from any memory buffer, but we use it primarily for binary formatting
    /// strings and other primitive data types in a network message.
    /// </summary>
    public class DataBuffer : MemoryStream
    {
        #region Constructors

        /// <summary>
        /// Copies the collection into a writable buffer whose capacity is fixed at its count;
        /// writes past it throw.
        /// </summary>
        public DataBuffer(ICollection<byte> Bytes)
            : base(Bytes.ToArray(), 0, Bytes.Count, true, true)
        {
        }

        /// <summary>
        /// Allocates a fixed buffer of Capacity bytes and then sets Length to 0, so reads fail
        /// until data has been written.
        /// </summary>
        public DataBuffer(Int32 Capacity)
            : base(new Byte[Capacity], 0, Capacity, true, true)
        {
            this.SetLength(0);
        }

        public DataBuffer(DataBuffer Buffer)
            : base(Buffer.ToArray(), 0, (Int32)Buffer.Length, true, true)
        {
        }

        // Create a read-only buffer reader with no copying of the passed in array
        public DataBuffer(byte[] InBytes)
            : base(InBytes, 0, InBytes.Length, false, true)
        {
        }
        #endregion

        #region Fields

        /// <summary>
        /// A string length prefix of 0xFFFF means null, which limits real strings to 65534 UTF-8
        /// bytes.
        /// </summary>
        private const UInt16 kNullSignal = 0xFFFF;

        /// <summary>
        /// Kept as a field and reused across calls, so a single DataBuffer must not be used from
        /// several threads at once.
        /// </summary>
        private InternalBuffer internalBuffer = new InternalBuffer();

        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Writes the low `bytes` bytes of internalBuffer most-significant first. On a
        /// little-endian host, 0x01020304 is written as 01 02 03 04. The size must be between 1 and
        /// 8.
        /// </summary>
        private void CopyToStream(int bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                switch (bytes)
                {
                    // Each case falls through to the next lower one, writing one byte per step
                    // from high to low.
                    case 8:
                        WriteByte(this.internalBuffer.Byte7);
                        goto case 7;
                    case 7:
                        WriteByte(this.internalBuffer.Byte6);
                        goto case 6;
                    case 6:
                        WriteByte(this.internalBuffer.Byte5);
                        goto case 5;
                    case 5:
                        WriteByte(this.internalBuffer.Byte4);
                        goto case 4;
                    case 4:
                        WriteByte(this.internalBuffer.Byte3);
                        goto case 3;
                    case 3:
                        WriteByte(this.internalBuffer.Byte2);
                        goto case 2;
                    case 2:
                        WriteByte(this.internalBuffer.Byte1);
                        goto case 1;
                    case 1:
                        WriteByte(this.internalBuffer.Byte0);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("bytes");
                }
            }
            else
            {
                // Big-endian hosts already keep the most significant byte first, so the bytes are
                // copied in memory order.
                if (bytes <= 0 || bytes > 8)
                    throw new ArgumentOutOfRangeException("bytes");

                WriteByte(this.internalBuffer.Byte0);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte1);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte2);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte3);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte4);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte5);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte6);

                if (--bytes == 0)
                    return;
                WriteByte(this.internalBuffer.Byte7);
            }
        }

        /// <summary>
        /// The reverse of CopyToStream. It refills the overlay from big-endian input and leaves
        /// bytes above the requested size unchanged.
        /// </summary>
        private void CopyFromStream(int bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                switch (bytes)
                {
                    case 8:
                        this.internalBuffer.Byte7 = (byte)base.ReadByte();
                        goto case 7;
                    case 7:
                        this.internalBuffer.Byte6 = (byte)base.ReadByte();
                        goto case 6;
                    case 6:
                        this.internalBuffer.Byte5 = (byte)base.ReadByte();
                        goto case 5;
                    case 5:
                        this.internalBuffer.Byte4 = (byte)base.ReadByte();
                        goto case 4;
                    case 4:
                        this.internalBuffer.Byte3 = (byte)base.ReadByte();
                        goto case 3;
                    case 3:
                        this.internalBuffer.Byte2 = (byte)base.ReadByte();
                        goto case 2;
                    case 2:
                        this.internalBuffer.Byte1 = (byte)base.ReadByte();
                        goto case 1;
                    case 1:
                        this.internalBuffer.Byte0 = (byte)base.ReadByte();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("bytes");
                }
            }
            else
            {
                if (bytes <= 0 || bytes > 8)
                    throw new ArgumentOutOfRangeException("bytes");

                this.internalBuffer.Byte0 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte1 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte2 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte3 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte4 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte5 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte6 = (byte)base.ReadByte();

                if (--bytes == 0)
                    return;
                this.internalBuffer.Byte7 = (byte)base.ReadByte();
            }
        }

        /// <summary>
        /// Every typed field overlaps Byte0..Byte7, so a value stored in one field can be read back
        /// as its individual bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InternalBuffer
        {
            [FieldOffset(0)]
            public Byte Byte0;
            [FieldOffset(1)]
            public Byte Byte1;
            [FieldOffset(2)]
            public Byte Byte2;
            [FieldOffset(3)]
            public Byte Byte3;
            [FieldOffset(4)]
            public Byte Byte4;
            [FieldOffset(5)]
            public Byte Byte5;
            [FieldOffset(6)]
            public Byte Byte6;
            [FieldOffset(7)]
            public Byte Byte7;

            /// <summary>
            /// A bool occupies one byte. It reads as true for any nonzero byte, not only for 1.
            /// </summary>
            [FieldOffset(0)]
            public Boolean Bool0;
            [FieldOffset(0)]
            public Char Char0;
            [FieldOffset(0)]
            public Int16 Short0;
            [FieldOffset(0)]
            public Int32 Int0;
            [FieldOffset(0)]
            public Int64 Long0;
            [FieldOffset(0)]
            public Single Float0;
            [FieldOffset(0)]
            public Double Double0;
        }
        #endregion

        #region Write Methods

        /// <summary>
        /// Writes the specified Boolean value to the current stream and advances the position within the stream by one byte.
        /// </summary>
        /// <param name="Value">The Boolean value to write.</param>
        public void Write(Boolean Value)
        {
            // Checks against Capacity, not Length, because writes may grow Length up to the fixed
            // capacity but never past it.
            if (this.Capacity < this.Position + sizeof(Boolean))
                throw new EndOfStreamException();

            this.internalBuffer.Bool0 = Value;

            this.CopyToStream(sizeof(Boolean));
        }

        /// <summary>
        /// Writes an unsigned byte to the current stream and advances the position within the stream by one byte.
        /// </summary>
        /// <param name="Value">The byte to write.</param>
        public void Write(Byte Value)
        {
            if (this.Capacity < this.Position + sizeof(Byte))
                throw new EndOfStreamException();

            this.WriteByte(Value);
        }

        /// <summary>
        /// Writes a Unicode character to the current stream and advances the current position within the stream 
        /// in accordance with the Unicode character size.
        /// </summary>
        /// <param name="Value">The character to write.</param>
        public void Write(Char Value)
        {
            // sizeof(char) is 2, so a char is written as a UTF-16 code unit rather than as UTF-8.
            if (this.Capacity < this.Position + sizeof(Char))
                throw new EndOfStreamException();

            this.internalBuffer.Char0 = Value;

            this.CopyToStream(sizeof(Char));
        }

        /// <summary>
        /// Writes an eight-byte floating-point value to the current stream and advances the position within 
        /// the stream by eight bytes.
        /// </summary>
        /// <param name="Value">The eight-byte floating-point value to write.</param>
        public void Write(double Value)
        {
            if (this.Capacity < this.Position + sizeof(Double))
                throw new EndOfStreamException();

            this.internalBuffer.Double0 = Value;

            this.CopyToStream(sizeof(Double));
        }

        /// <summary>
        /// Writes a two-byte signed integer to the current stream and advances the stream position by two bytes.
        /// </summary>
        /// <param name="Value">The two-byte signed integer to write.</param>
        public void Write(Int16 Value)
        {
            if (this.Capacity < this.Position + sizeof(Int16))
                throw new EndOfStreamException();

            this.internalBuffer.Short0 = Value;

            this.CopyToStream(sizeof(Int16));
        }

        /// <summary>
        /// Writes a four-byte signed integer to the current stream and advances the stream position by four bytes.
        /// </summary>
        /// <param name="Value">The four-byte signed integer to write.</param>
        public void Write(Int32 Value)
        {
            if (this.Capacity < Position + sizeof(Int32))
                throw new EndOfStreamException();

            this.internalBuffer.Int0 = Value;

            this.CopyToStream(sizeof(Int32));
        }

        /// <summary>
        /// Writes an eight-byte signed integer to the current stream and advances the stream position by eight bytes.
        /// </summary>
        /// <param name="Value">The eight-byte signed integer to write.</param>
        public void Write(Int64 Value)
        {
            if (this.Capacity < this.Position + sizeof(Int64))
                throw new EndOfStreamException();

            this.internalBuffer.Long0 = Value;

            this.CopyToStream(sizeof(Int64));
        }

        /// <summary>
        /// Writes a four-byte floating-point value to the current stream and advances the stream position by four bytes.
        /// </summary>
        /// <param name="Value">The four-byte floating-point value to write.</param>
        public void Write(Single Value)
        {
            if (this.Capacity < this.Position + sizeof(Single))
                throw new EndOfStreamException();

            this.internalBuffer.Float0 = Value;

            this.CopyToStream(sizeof(Single));
        }

        /// <summary>
        /// Writes a length-prefixed UTF-8 string to this stream, 
        /// and advances the current position of the stream in accordance with the specific 
        /// characters being written to the stream.
        /// </summary>
        /// <param name="Value">The value to write.</param>
        /// <remarks>
        /// If the value is null, a length of 65535 is written to the string, otherwise a length of 0-65534 is written.
        /// </remarks>
        public void Write(String Value)
        {
            if (Value == null)
            {
                // Writing -1 as an Int16 produces 0xFFFF, the null signal that ReadString checks
                // for.
                this.Write((short)-1);
                return;
            }

            // Get the number of bytes the string will be encoded to
            Int32 Length = Encoding.UTF8.GetByteCount(Value);

            // Ensure the length can be represented
            if (Length >= kNullSignal)
                throw new ArgumentOutOfRangeException("Value", string.Format("String too long. Max={0}", kNullSignal));

            // Ensure we aren't going to extend past the end of the buffer
            if (Capacity < (Position + sizeof(Int16) + Length))
                throw new EndOfStreamException();

            // Write the string size
            this.Write((Int16)Length);

            // Make sure the buffer is big enough
            SetLength(Math.Max(this.Length, Position + Length));

            // Write the string value
            Encoding.UTF8.GetBytes(Value, 0, Value.Length, this.GetBuffer(), (Int32)Position);

            // Adjust the stream position
            Position += Length;
        }
        #endregion

        #region Read Methods

        /// <summary>
        /// Reads a Boolean value from the current stream and advances the current position of the stream by one byte.
        /// </summary>
        /// <returns>
        /// A Boolean value read from the current stream.  
        /// True is parsed from a value of 1.  False is returned from a value of 0.
        /// </returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Boolean ReadBool()
        {
            Boolean Value;

            // Reads check against Length, the written data, rather than Capacity.
            if (Length < Position + sizeof(Boolean))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Boolean));

            Value = this.internalBuffer.Bool0;

            return Value;
        }

        /// <summary>
        /// Reads the next byte from the current stream and advances the current position of the stream by one byte.
        /// </summary>
        /// <returns>The next byte read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public new Byte ReadByte()
        {
            if (Length < Position + sizeof(Byte))
                throw new EndOfStreamException();

            return (Byte)base.ReadByte();
        }

        /// <summary>
        /// Reads a two-byte char from the current stream and advances the current position of the stream by two bytes.
        /// </summary>
        /// <returns>A Char read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Char ReadChar()
        {
            Char Value;

            if (Length < Position + sizeof(Char))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Char));

            Value = this.internalBuffer.Char0;

            return Value;
        }

        /// <summary>
        /// Reads an eight-byte floating point value from the current stream and advances the current position of the 
        /// stream by eight bytes.
        /// </summary>
        /// <returns>An eight-byte floating point value read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Double ReadDouble()
        {
            Double Value;

            if (Length < Position + sizeof(Double))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Double));

            Value = this.internalBuffer.Double0;

            return Value;
        }

        /// <summary>
        /// Reads a 2-byte signed integer from the current stream and advances the current position of the stream by two bytes.
        /// </summary>
        /// <returns>A 2-byte signed integer read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Int16 ReadInt16()
        {
            Int16 Value;

            if (Length < Position + sizeof(Int16))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Int16));

            Value = this.internalBuffer.Short0;

            return Value;
        }

        /// <summary>
        /// Reads a 4-byte signed integer from the current stream and advances the current position of the stream by four bytes.
        /// </summary>
        /// <returns>A 4-byte signed integer read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Int32 ReadInt32()
        {
            Int32 Value;

            if (Length < Position + sizeof(Int32))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Int32));

            Value = this.internalBuffer.Int0;

            return Value;
        }

        /// <summary>
        /// Reads an 8-byte signed integer from the current stream and advances the current position of the stream by eight bytes.
        /// </summary>
        /// <returns>An 8-byte signed integer read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Int64 ReadInt64()
        {
            Int64 Value;

            if (Length < Position + sizeof(Int64))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Int64));

            Value = this.internalBuffer.Long0;

            return Value;
        }

        /// <summary>
        /// Reads an 4-byte floating-point value from the current stream and advances the current position of the stream by four bytes.
        /// </summary>
        /// <returns>A 4-byte floating point read from the current stream.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public Single ReadSingle()
        {
            Single Value;

            if (Length < Position + sizeof(Single))
                throw new EndOfStreamException();

            this.CopyFromStream(sizeof(Single));

            Value = this.internalBuffer.Float0;

            return Value;
        }

        /// <summary>
        /// Reads a UTF-8 string from the current stream. The string has a two-byte length prefix; a length of 65535 means null.
        /// </summary>
        /// <returns>The string being read.</returns>
        /// <exception cref="EndOfStreamException">An attempt is made to read past the end of the stream.</exception>
        public String ReadString()
        {
            // Reading as Int16 and casting to UInt16 restores the full range of 0..65535.
            UInt16 Length = (UInt16)this.ReadInt16();

            // Handle null strings
            if (Length == kNullSignal)
                return null;

            // Make sure String Length does not exceed stream length - prevents a read buffer overflow attack
            if (this.Length < this.Position + Length)
            {
                // Rewinds past the prefix so that a failed read leaves Position where the string
                // began.
                this.Position -= sizeof(Int16);
                throw new EndOfStreamException();
            }

            // GetBuffer exposes the whole backing array. This holds because the buffer was created
            // with publiclyVisible set to true in every constructor.
            String Value = Encoding.UTF8.GetString(GetBuffer(), (Int32)Position, (Int32)Length);

            // Go past string
            Position += (Int32)Length;

            return Value;
        }

        #endregion //Read Methods
        #endregion //Methods
    }
}
