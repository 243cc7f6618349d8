/*
 * Encodes and decodes the messages exchanged between the game client and the logging server over a
 * Photon peer. Incoming PortMessages are dispatched by numeric op code to callbacks on a
 * caller-supplied IEvent or IOperationResponse implementation, with arguments read by positional
 * string keys "0", "1". Each Request_ method builds a JSONPropertyBag under the same positional
 * keys, wraps it in a PortMessage with its op code and sends it, warning and returning false if
 * the send fails. Two static flags, shared by all instances, switch debug logging of sent and
 * received messages.
 */
using System;
using MongoDB.Bson;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Quavolia.SotA;
using Quavolia.SotA.Operations;

namespace Quavolia.SotA.LoggingServer
{
	/// <summary>
	/// Interface used to connect with the client.
	/// </summary>
	internal class LoggingClientInterface_client
	{
		/// <summary>
		/// Logger instance for logging inside the interface.
		/// </summary>
		protected readonly ExitGames.Logging.ILogger Log;

		/// <summary>
		/// Log sent messages.
		/// </summary>
		public static bool LogMessagesSent;

		/// <summary>
		/// Log received messages.
		/// </summary>
		public static bool LogMessagesReceived;

		public LoggingClientInterface_client( ExitGames.Logging.ILogger Log )
		{
			this.Log = Log;
		}

		public interface IEvent
		{
			void NewsOfTheDayChanged( JSONPropertyBag Data );
		}
		
		/// <summary>
		/// Returns false for any op code it does not recognise, leaving the message unhandled, and
		/// true once the matching IEvent callback has run.
		/// </summary>
		public bool RcvEvent( IEvent Owner, PortMessage portMessage )
		{
			var Parameters = portMessage.Parameters;
			switch( portMessage.OpCode )
			{
				// NewsOfTheDayChanged
				case 80586569:
				{
					if ( LogMessagesReceived ) Log.Debug( "Received \"NewsOfTheDayChanged\"" );				
					// The payload sits under key "0", following the same positional keys the
					// request builders below use.
					var data = Parameters.GetValueAsJSONPropertyBag( "0" );
					Owner.NewsOfTheDayChanged( data ); 
				} break;
				default: return false;
			} // end switch
			return true;
		}
		
		public interface IOperationResponse
		{
              void ConnectResponse( ErrorCode Result, System.String RedirectAddress );
              void InternetRadioURLsResponse( JSONPropertyBag Data );
              void NewsOfTheDayResponse( JSONPropertyBag Data );
		}
		
		/// <summary>
		/// Follows the same dispatch pattern as RcvEvent, but routes operation responses to the
		/// IOperationResponse callbacks.
		/// </summary>
		public bool RcvOperationResponse( IOperationResponse Owner, PortMessage portMessage )
		{
			var Parameters = portMessage.Parameters;
			switch( portMessage.OpCode )
			{

				// ConnectResponse
				case 2823585702:
				{
					if ( LogMessagesReceived ) Log.Debug( "Received \"ConnectResponse\"" );				
					// Parameters are positional: the error code enum is read from "0" and the
					// redirect address from "1".
					var result = Parameters.GetValueAsEnum<ErrorCode>( "0" );
					var redirectAddress = Parameters.GetValueAsString( "1" );
					Owner.ConnectResponse( result, redirectAddress ); 
				} break;
				// InternetRadioURLsResponse
				case 2189251067:
				{
					if ( LogMessagesReceived ) Log.Debug( "Received \"InternetRadioURLsResponse\"" );				
					var data = Parameters.GetValueAsJSONPropertyBag( "0" );
					Owner.InternetRadioURLsResponse( data ); 
				} break;
				// NewsOfTheDayResponse
				case 1932915598:
				{
					if ( LogMessagesReceived ) Log.Debug( "Received \"NewsOfTheDayResponse\"" );				
					var data = Parameters.GetValueAsJSONPropertyBag( "0" );
					Owner.NewsOfTheDayResponse( data ); 
				} break;
				default: return false;
			} // end switch
			return true;
		}

		// Send functions
		public bool Request_Connect( ExitGames.Client.Photon.PhotonPeer peer, System.String ClientBuildVersion, System.Int32 BuildNum )
		{
					// The bag is sized for its two entries, and keys are argument positions, so
					// the receiver must read the build version from "0" and the build number from
					// "1".
					var bag = new JSONPropertyBag( 2 );

					bag.Add( "0", ClientBuildVersion );

					bag.Add( "1", BuildNum );
			JSONPropertyBag parameters = bag;
			// The op code is passed both as a number and as its decimal string.
			var message = new PortMessage( 139912610, "139912610", parameters );
			// Photon's OpCustom sends reliably here (second argument), on channel 0, and encrypts
			// only when the peer reports that encryption is available.
			if ( !peer.OpCustom( message.CreateRequest(), true, 0, peer.IsEncryptionAvailable ) )
			{
				Log.Warn( "Sending a message failed!" );
				return false;
			}
			
			if ( LogMessagesSent ) Log.Debug( "Sent \"Connect\"" );
			return true;
		}
		// Send functions
		public bool Request_InternetRadioURLs( ExitGames.Client.Photon.PhotonPeer peer )
		{
			var message = new PortMessage( 2492042787, "2492042787" );
			if ( !peer.OpCustom( message.CreateRequest(), true, 0, peer.IsEncryptionAvailable ) )
			{
				Log.Warn( "Sending a message failed!" );
				return false;
			}
			
			if ( LogMessagesSent ) Log.Debug( "Sent \"InternetRadioURLs\"" );
			return true;
		}
		// Send functions
		public bool Request_Log( ExitGames.Client.Photon.PhotonPeer peer, System.String LogLevel, System.String Message )
		{
					var bag = new JSONPropertyBag( 2 );

					bag.Add( "0", LogLevel );

					bag.Add( "1", Message );
			JSONPropertyBag parameters = bag;
			var message = new PortMessage( 1713904001, "1713904001", parameters );
			// Unlike the other requests, log lines go out unreliably, so Photon may drop one even
			// though this method returned true.
			if ( !peer.OpCustom( message.CreateRequest(), false, 0, peer.IsEncryptionAvailable ) )
			{
				Log.Warn( "Sending a message failed!" );
				return false;
			}
			
			if ( LogMessagesSent ) Log.Debug( "Sent \"Log\"" );
			return true;
		}
		// Send functions
		public bool Request_NewsOfTheDay( ExitGames.Client.Photon.PhotonPeer peer )
		{
			var message = new PortMessage( 1711380758, "1711380758" );
			if ( !peer.OpCustom( message.CreateRequest(), true, 0, peer.IsEncryptionAvailable ) )
			{
				Log.Warn( "Sending a message failed!" );
				return false;
			}
			
			if ( LogMessagesSent ) Log.Debug( "Sent \"NewsOfTheDay\"" );
			return true;
		}
		// Send functions
		public bool Request_NewsOfTheDay( ExitGames.Client.Photon.PhotonPeer peer, System.String ClientBuildVersion )
		{
					var bag = new JSONPropertyBag( 1 );

					bag.Add( "0", ClientBuildVersion );
			JSONPropertyBag parameters = bag;
			var message = new PortMessage( 1665547469, "1665547469", parameters );
			if ( !peer.OpCustom( message.CreateRequest(), true, 0, peer.IsEncryptionAvailable ) )
			{
				Log.Warn( "Sending a message failed!" );
				return false;
			}
			
			if ( LogMessagesSent ) Log.Debug( "Sent \"NewsOfTheDay\"" );
			return true;
		}
	}
} // Quavolia.SotA.LoggingServer
