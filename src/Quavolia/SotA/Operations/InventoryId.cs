/*
 * Wraps a 24-character hex id string and generates new ones in an ObjectId-like layout: 8 hex
 * characters of Unix seconds, 8 of a machine hash, then 8 of a counter. The static constructor
 * defines Empty, seeds the counter randomly, computes the machine id and prebuilds a template with
 * the machine bytes at positions 8 to 15. GenerateNewId copies that template and fills in the
 * rest. Equality, hashing and conversions all go through Id.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using MongoDB.Bson;

namespace Quavolia.SotA.Operations
{
	public struct InventoryId
	{
		private static readonly DateTime _UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
		private static readonly StringBuilder _Builder;
		private static readonly uint _MachineId;
		private static int _Counter;
		public static InventoryId Empty;

		public InventoryId( ObjectId obj )
		{
			_Id = obj.ToString();
		}

		public InventoryId( string Id )
		{
			_Id = Id;
		}

		static InventoryId()
		{
			var emptyBuilder = new System.Text.StringBuilder( 24 );
			emptyBuilder.Append( '0', 24 );
			Empty = new InventoryId( emptyBuilder.ToString() );

			_Counter = new System.Random().Next();
			// Order matters here: CreateBuilder reads _MachineId, so the id must be computed
			// first.
			_MachineId = GetMachineId();
			_Builder = CreateBuilder();
		}

		private static uint DateTimeToUnixTimestamp( DateTime dateTime )
		{
			return (uint)( dateTime - _UnixEpoch ).TotalSeconds;
		}

		/// <summary>
		/// Hashes the MAC address of the first interface that is up. If no interface is up or
		/// enumeration throws, a random Guid hash is used instead, so the machine part then differs
		/// between runs.
		/// </summary>
		private static uint GetMachineId()
		{
			try
			{
				foreach ( var item in NetworkInterface.GetAllNetworkInterfaces() )
				{
					if ( item.OperationalStatus == OperationalStatus.Up )
					{
						return (uint)item.GetPhysicalAddress().ToString().GetHashCode();
					}
				}
			}
			catch ( Exception )
			{
			}
			return (uint)Guid.NewGuid().GetHashCode();
		}

		/// <summary>
		/// Writes a byte as two lowercase hex characters at index and index+1; for 0xAF the high
		/// nibble 10 becomes 'a' and the low nibble 15 becomes 'f'.
		/// </summary>
		private static void InsertByteToBuffer( StringBuilder builder, int index, byte b )
		{
			int nibble = ( b & 0xF0 ) >> 4;
			char ch = (char)( nibble <= 9 ? '0' + nibble : 'a' + nibble - 10 );
			nibble = b & 0x0F;
			char cl = (char)( nibble <= 9 ? '0' + nibble : 'a' + nibble - 10 );
			builder[ index ] = ch;
			builder[ index + 1 ] = cl;
		}

		private static StringBuilder CreateBuilder()
		{
			var builder = new StringBuilder( 24 );
			// Setting Length pads the builder with null characters; positions 0 to 7 and 16 to 23
			// stay as placeholders that GenerateNewId overwrites on its copy.
			builder.Length = 24;
			InsertByteToBuffer( builder, 8, (byte)( _MachineId >> 24 ) );
			InsertByteToBuffer( builder, 10, (byte)( _MachineId >> 16 ) );
			InsertByteToBuffer( builder, 12, (byte)( _MachineId >> 8 ) );
			InsertByteToBuffer( builder, 14, (byte)_MachineId );
			return builder;
		}

		public static InventoryId GenerateNewId()
		{
			// Each call fills its own copy of the shared builder, which holds the machine id, so
			// concurrent calls cannot mix fields; the counter is incremented atomically.
			var builder = new StringBuilder( _Builder.ToString() );
			var timestamp = DateTimeToUnixTimestamp( DateTime.UtcNow );
			InsertByteToBuffer( builder, 0, (byte)( timestamp >> 24 ) );
			InsertByteToBuffer( builder, 2, (byte)( timestamp >> 16 ) );
			InsertByteToBuffer( builder, 4, (byte)( timestamp >> 8 ) );
			InsertByteToBuffer( builder, 6, (byte)timestamp );
			// The counter starts at a random value and wraps on overflow; the uint cast keeps all
			// 32 bits for the last eight hex characters.
			var nextCounter = (uint)Interlocked.Increment( ref _Counter );
			InsertByteToBuffer( builder, 16, (byte)( nextCounter >> 24 ) );
			InsertByteToBuffer( builder, 18, (byte)( nextCounter >> 16 ) );
			InsertByteToBuffer( builder, 20, (byte)( nextCounter >> 8 ) );
			InsertByteToBuffer( builder, 22, (byte)nextCounter );
			return new InventoryId( builder.ToString() );
		}

		private string _Id;
		public string Id
		{
			// A default-constructed struct has a null _Id, so it reads as Empty's string and
			// compares equal to Empty.
			get { return _Id ?? Empty._Id; }
		}

		#region virtual equality member overrides
		public override string ToString()
		{
			return Id;
		}

		public override bool Equals( object obj )
		{
			if ( !( obj is InventoryId ) )
				return false;
			var item = (InventoryId)obj;
			return Id == item.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
		#endregion

		#region operators
		public static implicit operator string( InventoryId lhs )
		{
			return lhs.Id;
		}

		public static bool operator ==( InventoryId lhs, InventoryId rhs )
		{
			return lhs.Id == rhs.Id;
		}

		public static bool operator !=( InventoryId lhs, InventoryId rhs )
		{
			return lhs.Id != rhs.Id;
		}

		public static implicit operator ObjectId( InventoryId lhs )
		{
			return new ObjectId( lhs.Id );
		}
		#endregion
	}
}
