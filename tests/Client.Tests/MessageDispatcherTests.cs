/*
 * Tests for MessageDispatcher, which keeps ordered lists of response and event handlers and passes
 * a message to them. A dispatch returns true when a handler returns true, and false when none does
 * or the list is empty. While an event dispatch runs, changing either list throws
 * InvalidOperationException, though a response dispatch may still run inside it.
 */
using System;
using System.Collections.Generic;
using Quavolia.Photon;
using Xunit;

namespace Client.Tests
{
    public class MessageDispatcherTests
    {
        /// <summary>
        /// One message is shared by all the tests; the handlers here never look at it.
        /// </summary>
        static readonly PortMessage Message = new PortMessage(1, "1");

        [Fact]
        public void HandlersAreCalledInOrderOnceEach()
        {
            MessageDispatcher dispatcher = new MessageDispatcher();
            List<string> calls = new List<string>();
            MessageDispatcher.MessageHandler first = (peer, message) => { calls.Add("first"); return false; };
            MessageDispatcher.MessageHandler second = (peer, message) => { calls.Add("second"); return true; };
            dispatcher.RegisterResponseHandler(first);
            dispatcher.RegisterResponseHandler(second);
            // Registering first a second time adds no copy, so it is called once, before second.
            dispatcher.RegisterResponseHandler(first);

            Assert.True(dispatcher.DispatchResponseMessage(null, Message));
            Assert.Equal(new[] { "first", "second" }, calls);
            // The event list is separate from the response list and empty, so nothing handles the
            // message.
            Assert.False(dispatcher.DispatchEventMessage(null, Message));

            Assert.True(dispatcher.UnregisterResponseHandler(second));
            // With second gone, only first is left, and it returns false.
            Assert.False(dispatcher.DispatchResponseMessage(null, Message));
            Assert.Throws<ArgumentNullException>(() => dispatcher.RegisterEventHandler(null));
        }

        [Fact]
        public void ListsCannotChangeDuringADispatch()
        {
            MessageDispatcher dispatcher = new MessageDispatcher();
            MessageDispatcher.MessageHandler other = (peer, message) => true;
            List<Exception> errors = new List<Exception>();
            dispatcher.RegisterEventHandler((peer, message) =>
            {
                // Each call inside the handler is recorded instead of thrown, so errors holds one
                // entry per call in this order, null where the call succeeded.
                errors.Add(Record.Exception(() => dispatcher.RegisterEventHandler(other)));
                errors.Add(Record.Exception(() => dispatcher.UnregisterResponseHandler(other)));
                errors.Add(Record.Exception(() => dispatcher.DispatchResponseMessage(peer, message)));
                errors.Add(Record.Exception(() => dispatcher.RegisterResponseHandler(other)));
                return true;
            });

            dispatcher.DispatchEventMessage(null, Message);

            Assert.IsType<InvalidOperationException>(errors[0]);
            Assert.IsType<InvalidOperationException>(errors[1]);
            Assert.Null(errors[2]);
            Assert.IsType<InvalidOperationException>(errors[3]);
            // Once the dispatch has ended, the lists can change again.
            dispatcher.RegisterResponseHandler(other);
            Assert.True(dispatcher.DispatchResponseMessage(null, Message));
        }
    }
}
