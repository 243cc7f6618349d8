/*
 * Wraps one Photon message whose opcode travels as a decimal string at parameter key 0, along with
 * optional parameters. The OperationResponse and EventData constructors check the code and the
 * opcode string, then unpack parameters through GetParametersFromPhotonParameters. On that path a
 * binary dictionary at key 3 wins over JSON text at key 1. CreateRequest builds the outgoing
 * request: it sends binary parameters as they are, or serializes the JSON bag into the shared
 * static CharBuffer and pads and offsets it with CreateByteArrayData for key 2. CharBufferInUse
 * holds that buffer for the length of one serialization.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;

namespace Quavolia.Photon
{
    /// <summary>
    /// Represents a message sent to or from the Port.
    /// </summary>
    internal class PortMessage
    {
        #region Constructs

        /// <summary>
        /// Photon operation and event code shared by every PortMessage; both receiving constructors
        /// reject any other code, and CreateRequest always sends this one.
        /// </summary>
        public const byte Code = 0;
        public const int MaxMessageSize = 32767;	// 32k truncation length of message in photon EventData JSON conversion

        /// <summary>
        /// Parameter keys: 0 holds the opcode string, 1 JSON text read on receive, 2 the padded
        /// byte array CreateRequest sends, and 3 a binary dictionary used both ways.
        /// </summary>
        private const byte OpCodeByteCode = 0;
        private const byte ParametersByteCode = 1;
        /// <summary>
        /// Random.Next excludes its upper bound, so prefix and suffix lengths fall in 24..63.
        /// </summary>
        private const int MaxObfuscatePrefixLength = 64;
        private const int MaxObfuscateSuffixLength = 64;
        private const int MinObfuscateLength = 24; // ObfuscateOffsetBytes.Length + 4 == 24
        /// <summary>
        /// Marks the byte just before the data and the byte just after it; padding bytes equal to
        /// it are bumped by one.
        /// </summary>
        private const byte ObfuscateSignalByte = (byte)'7';
        private const byte ObfuscatedParametersByteCode = 2;
        private const byte BinaryParametersByteCode = 3;

        #endregion

        #region Constructors

        public PortMessage(uint OpCode, string OpCodeString)
        {
            this.OpCode = OpCode;
            this.OpCodeString = OpCodeString;
        }

        public PortMessage(uint OpCode, string OpCodeString, JSONPropertyBag Parameters)
        {
            this.OpCode = OpCode;
            this.OpCodeString = OpCodeString;
            this.Parameters = Parameters;
        }

        public PortMessage(uint OpCode, string OpCodeString, Dictionary<byte, object> BinaryParameters)
        {
            this.OpCode = OpCode;
            this.OpCodeString = OpCodeString;
            this.BinaryParameters = BinaryParameters;
        }

        public PortMessage(OperationResponse OpResponse)
        {
            if (OpResponse == null)
                throw new ArgumentNullException("OpResponse");

            if (OpResponse.OperationCode != PortMessage.Code)
                throw new ArgumentException(string.Format("Unexpected Code '{0}'", OpResponse.OperationCode), "OpResponse");

            // Make sure the message structure is okay
            object opCodeValue;
            // A missing key leaves opCodeValue null, so the as-cast plus null check reject both a
            // missing and a non-string opcode; uint.Parse below still throws on text such as "-1"
            // or "abc".
            OpResponse.Parameters.TryGetValue(PortMessage.OpCodeByteCode, out opCodeValue);
            this.OpCodeString = opCodeValue as string;
            if (this.OpCodeString == null)
                throw new InvalidOperationException(
                    string.Format("OperationResponse is missing the expected string value at [{0}]", PortMessage.OpCodeByteCode));

            // Set the opcode
            this.OpCode = uint.Parse(this.OpCodeString);

            // Set the parameters
            GetParametersFromPhotonParameters(OpResponse.Parameters, out this.Parameters, out this.BinaryParameters);
        }

        public PortMessage(EventData EventData)
        {
            if (EventData == null)
                throw new ArgumentNullException("EventData");

            if (EventData.Code != PortMessage.Code)
                throw new ArgumentException(string.Format("Unexpected Code '{0}'", EventData.Code), "EventData");

            // Make sure the message structure is okay
            object opCodeValue;
            EventData.Parameters.TryGetValue(PortMessage.OpCodeByteCode, out opCodeValue);
            this.OpCodeString = opCodeValue as string;
            if (this.OpCodeString == null)
                throw new InvalidOperationException(
                    string.Format("EventData is missing the expected string value at [{0}]", PortMessage.OpCodeByteCode));

            // Set the opcode
            this.OpCode = uint.Parse(this.OpCodeString);
            
            // Set the parameters
            GetParametersFromPhotonParameters(EventData.Parameters, out this.Parameters, out this.BinaryParameters);
        }

        #endregion

        #region Fields

        private static Random Rnd = new Random();
        /// <summary>
        /// Sized to MaxMessageSize chars and shared by all instances, so only one CreateRequest may
        /// serialize into it at a time.
        /// </summary>
        private static char[] CharBuffer = new char[PortMessage.MaxMessageSize];
        /// <summary>
        /// 0 means free and 1 means taken; CreateRequest sets it with Interlocked.Exchange and
        /// clears it in its finally.
        /// </summary>
        private static int CharBufferInUse = 0;
        // Obfuscation key placeholder
        private static byte[] ObfuscateOffsetBytes = new byte[] {
                                                                     0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                                                 };

        // Opcode parsed from the opcode string
        public readonly uint OpCode;
        // Opcode string is used to request when sending a message
        public readonly string OpCodeString;
        // Standard parameters
        public readonly JSONPropertyBag Parameters;
        // Binary parameters
        public readonly Dictionary<byte, object> BinaryParameters;

        #endregion

        #region Methods

        /// <summary>
        /// When both parameter forms are set, BinaryParameters takes precedence; when neither is
        /// set, the request carries only the opcode string.
        /// </summary>
        public OperationRequest CreateRequest()
        {
            if (this.BinaryParameters != null)
            {
                var data = new Dictionary<byte, object>(2)
                           {
                               { PortMessage.OpCodeByteCode, this.OpCodeString },
                               { PortMessage.BinaryParametersByteCode, this.BinaryParameters },
                           };

                return new OperationRequest
                       {
                           OperationCode = PortMessage.Code,
                           Parameters = data
                       };
            }
            else if (this.Parameters != null)
            {
                // Exchange returns the previous value, so a nonzero result means another call
                // holds CharBuffer; the throw happens before the try, so the holder's flag is not
                // cleared here.
                if (Interlocked.Exchange(ref PortMessage.CharBufferInUse, 1) != 0)
                    throw new InvalidOperationException("CharBufferInUse? Multithreaded access?");

                try
                {
                    int SerializedLength;
                    // Serialize reports how many chars it wrote, and only that prefix of
                    // CharBuffer is encoded; stale chars past it are ignored.
                    if (!this.Parameters.Serialize(PortMessage.CharBuffer, out SerializedLength))
                        throw new Exception("Failed to serialize parameters");

                    var bytes = PortMessage.CreateByteArrayData(PortMessage.CharBuffer, SerializedLength);
                    var data = new Dictionary<byte, object>(2)
                               {
                                   { PortMessage.OpCodeByteCode, this.OpCodeString },
                                   { PortMessage.ObfuscatedParametersByteCode, bytes },
                               };

                    return new OperationRequest
                           {
                               OperationCode = PortMessage.Code,
                               Parameters = data
                           };
                }
                finally
                {
                    // Runs on both success and failure, so a serialize exception does not leave
                    // the buffer locked.
                    PortMessage.CharBufferInUse = 0;
                }
            }
            else
            {
                // Just a code, no parameters
                var data = new Dictionary<byte, object>
                           {
                               { PortMessage.OpCodeByteCode, this.OpCodeString }
                           };

                return new OperationRequest
                       {
                           OperationCode = PortMessage.Code,
                           Parameters = data
                       };
            }
        }

        public override string ToString()
        {
            return string.Format("OpCode: {0}, Parameters: {1}", this.OpCode, this.Parameters);
        }

        /// <summary>
        /// Exactly one output form is chosen: binary when key 3 exists, otherwise JSON from key 1.
        /// For incoming binary messages, Parameters is also filled as a string-keyed copy, so
        /// callers can read either.
        /// </summary>
        private static void GetParametersFromPhotonParameters(System.Collections.Generic.Dictionary<byte, object> PhotonParameters,
            out JSONPropertyBag Parameters, out Dictionary<byte, object> BinaryParameters)
        {
            object value;
            if (PhotonParameters.TryGetValue(PortMessage.BinaryParametersByteCode, out value))
            {
                Parameters = null;
                // A null value at key 3 leaves both outputs null; a value of another type makes
                // the cast throw InvalidCastException.
                if ((BinaryParameters = (Dictionary<byte, object>)value) != null)
                {
                    Parameters = new JSONPropertyBag(BinaryParameters.Count);
                    foreach (var kvp in BinaryParameters)
                        Parameters[kvp.Key.ToString()] = kvp.Value;
                }
            }
            else
            {
                string jsonString;
                if (PhotonParameters.TryGetValue(PortMessage.ParametersByteCode, out value))
                    jsonString = value as string;
                else
                    jsonString = null;

                // A non-string value at key 1 is treated like a missing one and yields null
                // Parameters.
                Parameters = (jsonString == null) ? null : new JSONPropertyBag(jsonString);
                BinaryParameters = null;
            }
        }

        private static byte[] CreateByteArrayData(char[] SerializedData, int length)
        {
            var ObfuscatePrefixLength = Rnd.Next(PortMessage.MinObfuscateLength, PortMessage.MaxObfuscatePrefixLength);
            var ObfuscateSuffixLength = Rnd.Next(PortMessage.MinObfuscateLength, PortMessage.MaxObfuscateSuffixLength);
            var DataLength = Encoding.UTF8.GetByteCount(SerializedData, 0, length);
            var bytes = new byte[ObfuscatePrefixLength + ObfuscateSuffixLength + DataLength];

            // The data is encoded straight into its final slot at offset P, so the padding loops
            // below only fill around it.
            Encoding.UTF8.GetBytes(SerializedData, 0, length, bytes, ObfuscatePrefixLength);

            // Padding values stay in 0..127 before the offset is added.
            for (int i = 0; i < ObfuscatePrefixLength; i++)
                bytes[i] = (byte)Rnd.Next(128);

            for (int i = ObfuscatePrefixLength + DataLength; i < bytes.Length; i++)
                bytes[i] = (byte)Rnd.Next(128);

            int ByteOffsetIndex = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (ByteOffsetIndex >= PortMessage.ObfuscateOffsetBytes.Length)
                    ByteOffsetIndex = 0; // Loop it around

                // Byte addition wraps modulo 256, and the signal checks below compare against the
                // shifted value.
                bytes[i] += PortMessage.ObfuscateOffsetBytes[ByteOffsetIndex];
                if (i < ObfuscatePrefixLength)
                {
                    if (bytes[i] == ObfuscateSignalByte)
                        bytes[i] = (byte)(bytes[i] + 1);
                }
                else if (i == ObfuscatePrefixLength)
                    bytes[i - 1] = ObfuscateSignalByte;
                else if (i == ObfuscatePrefixLength + DataLength)
                    bytes[i] = ObfuscateSignalByte;
                else if (i > ObfuscatePrefixLength + DataLength && bytes[i] == ObfuscateSignalByte)
                {
                    bytes[i] = (byte)(bytes[i] + 1);
                }

                ByteOffsetIndex++;
            }

            return bytes;
        }

        #endregion
    }
}
