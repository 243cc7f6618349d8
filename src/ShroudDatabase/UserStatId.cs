/*
 * Stat ids with mixed explicit values. Test3 is 6 and CompositeTest1 restarts at 3, so
 * CompositeTest2 and CompositeTest3 take 4 and 5. CraftingCreatedItemCount resets to 7, which
 * makes NpcKills 10 and the last quest 28, and inserting a member shifts every implicit value
 * after it.
 */
namespace ShroudDatabase
{
	public enum UserStatId
	{
		None,
		Test1,
		Test2,
		Test3 = 6,
		CompositeTest1 = 3,
		CompositeTest2,
		CompositeTest3,
		CraftingCreatedItemCount = 7,
		CraftingModifiedItemCount,
		CraftingTotal,
		NpcKills,
		PlayerKills,
		ExploreOwlsHead,
		FriendedLordBritish,
		FriendedDarkstarr,
		ExploreBraemar,
		JoinedParty,
		JoinedGuild,
		Quest_Soltown_Key_Without_a_Lock,
		Quest_Soltown_It_Looks_Pretty_Good_On_You,
		Quest_Soltown_The_Bouncers_Iron_Blade,
		Quest_Ardo_Necro_Home_Is_Where_Your_Heart_Is,
		Quest_Ardo_Necro_City_of_Cutthroat_Hearts,
		Quest_Ardo_Necro_Report_Received_Filed_and_Ignored,
		Quest_Ardo_Necro_A_Writ_of_Betrayal,
		Quest_Ardo_Necro_A_Ring_of_Betrayal,
		Quest_Ardo_Necro_The_Minister_of_Vipers,
		Quest_Ardo_Necro_The_Vipers_Strike,
		Quest_Ardo_Necro_The_Court_of_Souls
	}
}
