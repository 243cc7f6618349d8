/*
 * Result codes with implicit values in declaration order, from Ok at 0 to PlayerNotInParty at 18,
 * so inserting a member mid-list renumbers every later code.
 */
namespace Quavolia.SotA.Operations
{
	public enum GroupErrorCode
	{
		Ok,
		NameNotFound,
		PlayerIsNotOnline,
		PlayerHasBlockedRequest,
		InvalidOperation,
		InternalServerError,
		PriviledgedOperation,
		PlayerIsBusy,
		PlayerIsNotInThisInstance,
		NameAlreadyExists,
		NameNotAllowed,
		PlayerNotInGuild,
		PlayerAlreadyInGuild,
		PlayerAlreadyInvited,
		MaxGuildInvitationsExceeded,
		BlockedByAdmin,
		PartyIsFull,
		PlayerAlreadyInParty,
		PlayerNotInParty
	}
}
