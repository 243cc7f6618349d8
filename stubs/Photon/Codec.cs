// Replacement of the Photon client library for this project (own code written from its callers
// in src/): the wire format that the peer and the logging server stand-in share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// The kind of a datagram; its first byte.
    /// </summary>
    internal enum Command : byte
    {
        /// <summary>Client asks to be accepted; body: the application name.</summary>
        Connect = 1,
        /// <summary>Server accepts the client; no body.</summary>
        Accept = 2,
        /// <summary>Either side ends the connection; no body.</summary>
        Disconnect = 3,
        /// <summary>Body: operation code, parameters.</summary>
        Request = 4,
        /// <summary>Body: operation code, return code, debug message, parameters.</summary>
        Response = 5,
        /// <summary>Body: event code, parameters.</summary>
        Event = 6
    }

    /// <summary>
    /// One decoded datagram. Only the member that belongs to Command is set.
    /// </summary>
    internal class Datagram
    {
        public Command Command;
        public string AppName;
        public OperationRequest Request;
        public OperationResponse Response;
        public EventData Event;
    }

    /// <summary>
    /// One datagram a command. Values are written as a type tag and the value; numbers are little
    /// endian, texts are an Int32 byte count and UTF-8.
    /// </summary>
    internal static class Codec
    {
        private const byte NullTag = 0;
        private const byte StringTag = 1;
        private const byte IntTag = 2;
        private const byte BoolTag = 3;
        private const byte BytesTag = 4;
        private const byte DictionaryTag = 5;

        public static byte[] EncodeConnect(string appName)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)Command.Connect);
            WriteValue(writer, appName);
            return stream.ToArray();
        }

        public static byte[] EncodeAccept()
        {
            return new byte[] { (byte)Command.Accept };
        }

        public static byte[] EncodeDisconnect()
        {
            return new byte[] { (byte)Command.Disconnect };
        }

        public static byte[] EncodeRequest(OperationRequest request)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)Command.Request);
            writer.Write(request.OperationCode);
            WriteValue(writer, request.Parameters);
            return stream.ToArray();
        }

        public static byte[] EncodeResponse(OperationResponse response)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)Command.Response);
            writer.Write(response.OperationCode);
            writer.Write(response.ReturnCode);
            WriteValue(writer, response.DebugMessage);
            WriteValue(writer, response.Parameters);
            return stream.ToArray();
        }

        public static byte[] EncodeEvent(EventData eventData)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)Command.Event);
            writer.Write(eventData.Code);
            WriteValue(writer, eventData.Parameters);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the first length bytes of data. Throws InvalidDataException for anything this
        /// format does not describe.
        /// </summary>
        public static Datagram Decode(byte[] data, int length)
        {
            try
            {
                return Read(new BinaryReader(new MemoryStream(data, 0, length)));
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException(string.Format("Datagram of {0} bytes is cut short", length));
            }
        }

        private static Datagram Read(BinaryReader reader)
        {
            Datagram datagram = new Datagram();
            datagram.Command = (Command)reader.ReadByte();
            switch (datagram.Command)
            {
                case Command.Connect:
                    datagram.AppName = ReadValue(reader) as string;
                    break;
                case Command.Accept:
                case Command.Disconnect:
                    break;
                case Command.Request:
                    datagram.Request = new OperationRequest();
                    datagram.Request.OperationCode = reader.ReadByte();
                    datagram.Request.Parameters = ReadParameters(reader);
                    break;
                case Command.Response:
                    datagram.Response = new OperationResponse();
                    datagram.Response.OperationCode = reader.ReadByte();
                    datagram.Response.ReturnCode = reader.ReadInt16();
                    datagram.Response.DebugMessage = ReadValue(reader) as string;
                    datagram.Response.Parameters = ReadParameters(reader);
                    break;
                case Command.Event:
                    datagram.Event = new EventData();
                    datagram.Event.Code = reader.ReadByte();
                    datagram.Event.Parameters = ReadParameters(reader);
                    break;
                default:
                    throw new InvalidDataException(string.Format("Unknown command {0}", (byte)datagram.Command));
            }
            return datagram;
        }

        /// <summary>
        /// Only null, string, int, bool, byte[] and Dictionary&lt;byte, object&gt; can be sent in
        /// this stub. Any other value throws ArgumentException here, including short, long, float,
        /// double and arrays, which Photon's own serialization carries.
        /// </summary>
        private static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(NullTag);
            }
            else if (value is string)
            {
                byte[] bytes = Encoding.UTF8.GetBytes((string)value);
                writer.Write(StringTag);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is int)
            {
                writer.Write(IntTag);
                writer.Write((int)value);
            }
            else if (value is bool)
            {
                writer.Write(BoolTag);
                writer.Write((bool)value);
            }
            else if (value is byte[])
            {
                byte[] bytes = (byte[])value;
                writer.Write(BytesTag);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is Dictionary<byte, object>)
            {
                Dictionary<byte, object> dictionary = (Dictionary<byte, object>)value;
                writer.Write(DictionaryTag);
                writer.Write(dictionary.Count);
                foreach (KeyValuePair<byte, object> pair in dictionary)
                {
                    writer.Write(pair.Key);
                    WriteValue(writer, pair.Value);
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Cannot send a value of type {0}", value.GetType()), "value");
            }
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte tag = reader.ReadByte();
            switch (tag)
            {
                case NullTag:
                    return null;
                case StringTag:
                    return Encoding.UTF8.GetString(ReadBytes(reader));
                case IntTag:
                    return reader.ReadInt32();
                case BoolTag:
                    return reader.ReadBoolean();
                case BytesTag:
                    return ReadBytes(reader);
                case DictionaryTag:
                    int count = reader.ReadInt32();
                    if (count < 0)
                    {
                        throw new InvalidDataException(string.Format("Negative count {0}", count));
                    }
                    Dictionary<byte, object> dictionary = new Dictionary<byte, object>();
                    for (int i = 0; i < count; i++)
                    {
                        byte key = reader.ReadByte();
                        dictionary[key] = ReadValue(reader);
                    }
                    return dictionary;
                default:
                    throw new InvalidDataException(string.Format("Unknown value tag {0}", tag));
            }
        }

        private static Dictionary<byte, object> ReadParameters(BinaryReader reader)
        {
            object value = ReadValue(reader);
            if (value != null && !(value is Dictionary<byte, object>))
            {
                throw new InvalidDataException("Parameters are not a dictionary");
            }
            return (Dictionary<byte, object>)value;
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException(string.Format("Negative length {0}", count));
            }
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new InvalidDataException(string.Format("Expected {0} bytes, found {1}", count, bytes.Length));
            }
            return bytes;
        }
    }
}
