/*
 * Reads CharName values out of a JSONPropertyBag, where each one is stored as a single
 * comma-separated string of character id, first name and last name. The Try methods report a
 * missing key or a malformed string through their bool result. The Get methods run the same
 * parsing and fall back to default(CharName) on failure.
 */
using System;
using MongoDB.Bson;
using Quavolia.SotA.Operations;

namespace Quavolia.Common.Network
{
	public static class CharNameExt
	{
		public static bool TryGetValueAsCharName( this JSONPropertyBag Owner, string key, out CharName value )
		{
			string strValue;
			if ( !Owner.TryGetValueAsString( key, out strValue ) )
			{
				value = default(CharName);
				return false;
			}
			return TryGetCharNameFromString( out value, (string)strValue );
		}

		static bool TryGetCharNameFromString( out CharName value, string val )
		{
			// Exactly three parts are required: an id, "Ann" and "Lee" give three, but a first
			// name "Ann,Marie" makes four parts and the value is rejected.
			string[] items = val.Split( ',' );
			if ( items.Length != 3 )
			{
				value = default(CharName);
				return false;
			}
			value = new CharName();
			value.CharacterId = new ShroudDatabase.MongoObjectId( items[ 0 ] );
			value.FirstName = items[ 1 ];
			value.LastName = items[ 2 ];
			return true;
		}

		static CharName GetCharNameFromString( string val )
		{
			CharName retVal;
			// The parse result is ignored, so a malformed entry comes back as default(CharName)
			// rather than failing.
			TryGetCharNameFromString( out retVal, val );
			return retVal;
		}

		public static bool TryGetValueAsCharNameArray( this JSONPropertyBag Owner, string key, out CharName[] value )
		{
			value = null;
			return Owner.TryGetValueAsArray( key, ( obj ) => GetCharNameFromString( (string)obj ), out value );
		}

		public static CharName[] GetValueAsCharNameArray( this JSONPropertyBag Owner, string key )
		{
			return Owner.GetValueAsArray( key, ( obj ) => GetCharNameFromString( (string)obj ) );
		}

		public static CharName GetValueAsCharName( this JSONPropertyBag Owner, string key )
		{
			CharName retVal;
			TryGetValueAsCharName( Owner, key, out retVal );
			return retVal;
		}
	}

}
