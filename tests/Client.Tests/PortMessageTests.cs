/*
 * Checks how PortMessage builds Photon OperationRequests and reads OperationResponses and
 * EventData. Outgoing, the op code text goes in parameter 0; a JSONPropertyBag goes as UTF-8 bytes
 * in parameter 2, wrapped in padding and two signal bytes; a byte-keyed dictionary goes in
 * parameter 3 as is. Incoming, the op code is parsed from the string in parameter 0, JSON is read
 * from parameter 1 and binary parameters from parameter 3. Malformed input throws a distinct
 * exception type for each case tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Xunit;

namespace Client.Tests
{
    public class PortMessageTests
    {
        [Fact]
        public void JSONRequestsArePaddedBetweenTwoSignalBytes()
        {
            JSONPropertyBag parameters = new JSONPropertyBag();
            parameters["0"] = "777";
            // The same request is built 50 times, so the range checks must hold for every build,
            // not for just one.
            for (int i = 0; i < 50; i++)
            {
                OperationRequest request = new PortMessage(1713904001, "1713904001", parameters).CreateRequest();
                Assert.Equal(PortMessage.Code, request.OperationCode);
                Assert.Equal("1713904001", request.Parameters[0]);
                byte[] bytes = (byte[])request.Parameters[2];

                // The signal byte is '7': the first and last '7' are the two signal bytes, with
                // the JSON's own "777" lying strictly between them.
                int prefix = Array.IndexOf(bytes, (byte)'7');
                int suffix = Array.LastIndexOf(bytes, (byte)'7');
                // Each side's count includes the signal byte, so the padding plus one lies between
                // 24 and 63 bytes at each end.
                Assert.InRange(prefix + 1, 24, 63);
                Assert.InRange(bytes.Length - suffix, 24, 63);
                Assert.Equal("{\"0\":\"777\"}", Encoding.UTF8.GetString(bytes, prefix + 1, suffix - prefix - 1));
                // Every padding byte before and after the signals lies between 0 and 128.
                Assert.All(bytes.Take(prefix).Concat(bytes.Skip(suffix + 1)), b => Assert.InRange(b, 0, 128));
            }
        }

        [Fact]
        public void BinaryAndOpCodeOnlyRequests()
        {
            Dictionary<byte, object> binary = new Dictionary<byte, object> { { 1, "x" } };
            OperationRequest request = new PortMessage(5, "5", binary).CreateRequest();
            // A binary request carries only keys 0 and 3, with no JSON bytes in key 2.
            Assert.Equal(new byte[] { 0, 3 }, request.Parameters.Keys);
            // The dictionary is passed by reference, not copied.
            Assert.Same(binary, request.Parameters[3]);

            request = new PortMessage(6, "6").CreateRequest();
            Assert.Equal("6", request.Parameters.Single(p => p.Key == 0).Value);
        }

        [Fact]
        public void OversizedParametersFailAndReleaseTheBuffer()
        {
            JSONPropertyBag parameters = new JSONPropertyBag();
            // The string alone is MaxMessageSize characters; with the JSON quotes and key around
            // it, the output is larger than that.
            parameters["0"] = new string('x', PortMessage.MaxMessageSize);
            Exception error = Assert.Throws<Exception>(() => new PortMessage(1, "1", parameters).CreateRequest());
            Assert.Equal("Failed to serialize parameters", error.Message);

            // The next request succeeds, so the failed build did not leave the buffer unusable.
            parameters["0"] = "small";
            Assert.IsType<byte[]>(new PortMessage(1, "1", parameters).CreateRequest().Parameters[2]);
        }

        [Fact]
        public void RepliesAndEventsAreReadBack()
        {
            // The op code 2823585702 is larger than int.MaxValue, so reading it as uint is what
            // makes it fit.
            OperationResponse response = new OperationResponse { OperationCode = 0, Parameters = new Dictionary<byte, object> { { 0, "2823585702" }, { 1, "{\"0\":0,\"1\":null}" } } };
            PortMessage reply = new PortMessage(response);
            Assert.Equal(2823585702u, reply.OpCode);
            // JSON numbers come back as double.
            Assert.Equal(0.0, reply.Parameters["0"]);
            // There is no key 3, so BinaryParameters is null.
            Assert.Null(reply.BinaryParameters);

            EventData eventData = new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 0, "80586569" }, { 3, new Dictionary<byte, object> { { 5, 42 } } } } };
            PortMessage message = new PortMessage(eventData);
            Assert.Equal(80586569u, message.OpCode);
            // Binary key 5 also shows up in Parameters under the string "5", keeping its int
            // value.
            Assert.Equal(42, message.Parameters["5"]);
            Assert.Equal(42, message.BinaryParameters[5]);

            // An event carrying only an op code has null Parameters.
            Assert.Null(new PortMessage(new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 0, "1" } } }).Parameters);
        }

        [Fact]
        public void MalformedRepliesAndEventsThrow()
        {
            // A null response throws ArgumentNullException; a nonzero OperationCode throws
            // ArgumentException; a non-string op code throws InvalidOperationException;
            // non-numeric op code text throws FormatException.
            Assert.Throws<ArgumentNullException>(() => new PortMessage((OperationResponse)null));
            Assert.Throws<ArgumentException>(() => new PortMessage(new OperationResponse { OperationCode = 1, Parameters = new Dictionary<byte, object> { { 0, "1" } } }));
            Assert.Throws<InvalidOperationException>(() => new PortMessage(new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 0, 1 } } }));
            Assert.Throws<FormatException>(() => new PortMessage(new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 0, "x" } } }));
        }
    }
}
