/*
 * Gathers character, guild, party, plot access, starting context and social enums. In the
 * [System.Flags] enums, composite members are ORed bits, so HasFlag on a composite returns true
 * only when every one of its bits is set.
 */
namespace ShroudDatabase
{
	public enum CharacterGender
	{
		Male,
		Female,
		Neuter
	}

	public enum CharacterTitle
	{
		None,
		Adventurer,
		Ancestor,
		Archduke,
		Archivist,
		Artisan,
		Baron,
		Benefactor,
		Cartographer,
		Citizen,
		Count,
		Curator,
		Governor,
		Duke,
		Earl,
		Edelmann,
		Explorer,
		Founder,
		GrandDuke,
		HighBaron,
		Highness,
		HoherEdelmann,
		ImmortalAdventurer,
		Knight,
		KnightCommander,
		KnightMarshal,
		Lord,
		LordMarshal,
		LordOfTheManor,
		Marquis,
		Navigator,
		NobleCitizen,
		Patron,
		Pilgrim,
		Pioneer,
		Prince,
		MasterOfHats,
		RoyalAncestor,
		RoyalArchivist,
		RoyalArtisan,
		RoyalCartographer,
		RoyalCurator,
		RoyalKnightMarshal,
		RoyalLordMarshal,
		RoyalNavigator,
		RoyalPatron,
		RoyalTinkerer,
		Sir,
		Tinkerer,
		Viscount,
		KnightOfNewBritannia,
		RoyalFounder,
		Sovereign,
		Regent,
		Chancellor,
		CourtierOfNewBritannia,
		Taskmaster,
		RoyalHistorian,
		RoyalWarrantHolder,
		RoyalCrier,
		BaronFounder,
		EminenceGrise,
		Outlander,
		Hospitaller
	}

	/// <summary>
	/// AnyLocation (3) is CurrentLocation | OtherLocations, PlotAndNonPlotStorage (0xC) is
	/// PlotStorage | NonPlotStorage, and All (0xF) is all four bits.
	/// </summary>
	[System.Flags]
	public enum ClearBankStorageFlags
	{
		None = 0,
		CurrentLocation = 1,
		OtherLocations = 2,
		PlotStorage = 4,
		NonPlotStorage = 8,
		AnyLocation = 3,
		PlotAndNonPlotStorage = 0xC,
		All = 0xF
	}

	public enum EmoteTeachability
	{
		NotTeachable,
		Teachable,
		Reteachable
	}

	/// <summary>
	/// Officer (0x13) is Invite 1 + KickMember 2 + SetDescription 0x10, without KickOfficer,
	/// SetPermissions or InitiateWar; Leader (0x3F) holds all six bits.
	/// </summary>
	[System.Flags]
	public enum GuildUserPermissions
	{
		None = 0,
		Invite = 1,
		KickMember = 2,
		KickOfficer = 4,
		SetPermissions = 8,
		SetDescription = 0x10,
		InitiateWar = 0x20,
		Officer = 0x13,
		Leader = 0x3F
	}

	public enum GuildWarEndReason
	{
		None,
		ForfeitedByGuildA,
		ForfeitedByGuildB,
		Expired
	}

	/// <summary>
	/// Leader (7) holds Invite, KickMember and SetPermissions together.
	/// </summary>
	[System.Flags]
	public enum PartyMemberPermissions
	{
		None = 0,
		Invite = 1,
		KickMember = 2,
		SetPermissions = 4,
		Leader = 7
	}

	public enum PlotAccessPermissions
	{
		Public,
		Restricted,
		Private
	}

	public enum StartingCharacterContextID
	{
		None,
		NewCharacter,
		Fighter,
		Mage,
		Ranger
	}

	/// <summary>
	/// Friend (1) and Block (4) are separate bits, so a single value can hold both as 5.
	/// </summary>
	[System.Flags]
	public enum SocialStatus
	{
		None = 0,
		Friend = 1,
		Block = 4
	}
}
