using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Quavolia.Photon
{
    /// <summary>
    /// Routes incoming replies and events to the registered handlers, in the order they were
    /// registered. Lists can only change outside a dispatch.
    /// </summary>
    internal class MessageDispatcher
    {
        /// <summary>
        /// Dispatches the passed message to some number of subscribed handlers.
        /// </summary>
        /// <returns>True if the message was handled by at least one handler.</returns>
        public delegate bool MessageHandler(PhotonPeer Peer, PortMessage Message);

        #region Constructors

        public MessageDispatcher()
        {
        }

        #endregion

        #region Fields

        private readonly List<MessageHandler> responseHandlers = new List<MessageHandler>();
        private readonly List<MessageHandler> eventHandlers = new List<MessageHandler>();

        private bool isInsideMessageHandlerDispatch = false;

        #endregion

        #region Methods

        /// <summary>
        /// Subscribe to OperationResponse messages.
        /// </summary>
        public void RegisterResponseHandler(MessageHandler Handler)
        {
            if (Handler == null)
                throw new ArgumentNullException();

            // Changing a list during dispatch would disturb the index loop in DispatchMessage, so
            // it is rejected instead.
            if (this.isInsideMessageHandlerDispatch)
                throw new InvalidOperationException();

            // Registering a handler twice has no effect; the same delegate is called once per
            // message.
            if (this.responseHandlers.IndexOf(Handler) < 0)
                this.responseHandlers.Add(Handler);
        }

        /// <summary>
        /// Unsubscribe from OperationResponse messages.
        /// </summary>
        public bool UnregisterResponseHandler(MessageHandler Handler)
        {
            if (Handler == null)
                throw new ArgumentNullException();

            if (this.isInsideMessageHandlerDispatch)
                throw new InvalidOperationException();

            return this.responseHandlers.Remove(Handler);
        }

        /// <summary>
        /// Subscribe to EventData messages.
        /// </summary>
        public void RegisterEventHandler(MessageHandler Handler)
        {
            if (Handler == null)
                throw new ArgumentNullException();

            if (this.isInsideMessageHandlerDispatch)
                throw new InvalidOperationException();

            if (this.eventHandlers.IndexOf(Handler) < 0)
                this.eventHandlers.Add(Handler);
        }

        /// <summary>
        /// Unsubscribe from EventData messages.
        /// </summary>
        public bool UnregisterEventHandler(MessageHandler Handler)
        {
            if (Handler == null)
                throw new ArgumentNullException();

            if (this.isInsideMessageHandlerDispatch)
                throw new InvalidOperationException();

            return this.eventHandlers.Remove(Handler);
        }

        /// <summary>
        /// Dispatch a message to relevant response handlers.
        /// </summary>
        /// <returns>True if the message was handled by some client handler.</returns>
        public bool DispatchResponseMessage(PhotonPeer Peer, PortMessage Message)
        {
            return this.DispatchMessage(Peer, Message, this.responseHandlers);
        }

        /// <summary>
        /// Dispatch a message to relevant event handlers.
        /// </summary>
        /// <returns>True if the message was handled by some client handler.</returns>
        public bool DispatchEventMessage(PhotonPeer Peer, PortMessage Message)
        {
            return this.DispatchMessage(Peer, Message, this.eventHandlers);
        }

        private bool DispatchMessage(PhotonPeer Peer, PortMessage Message, List<MessageHandler> handlers)
        {
            bool Handled = false;

            // Saves and restores the previous value rather than clearing it, so a nested dispatch
            // from inside a handler does not unlock registration too early.
            var oldInsideDispatch = this.isInsideMessageHandlerDispatch;
            try
            {
                this.isInsideMessageHandlerDispatch = true;
                for (int i = 0; i < handlers.Count; i++)
                    Handled |= handlers[i](Peer, Message);
            }
            finally
            {
                this.isInsideMessageHandlerDispatch = oldInsideDispatch;
            }

            return Handled;
        }

        #endregion
    }
}
