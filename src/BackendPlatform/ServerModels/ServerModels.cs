using System.Collections.Generic;
using BackendPlatform.ClientModels;

namespace BackendPlatform.ServerModels
{
	/// <summary>
	/// A connection ticket checked: validPlayer when the backend knew it, with the player it was issued to.
	/// </summary>
	public class AddPlayerResult : BackendResult
	{
		public bool validPlayer;
		public string playerId;
		public string displayName;
	}

	public class GetPlayerFriendsListResult : BackendResult
	{
		public List<GetPlayerFriendsListResultFriend> friends = new List<GetPlayerFriendsListResultFriend>();
	}

	public class GetPlayerCombinedInfoResult : BackendResult
	{
		public List<InventoryItem> inventoryItems;
		public Dictionary<string, int> virtualCurrency;
		public Dictionary<string, string> playerData;
		public List<PlayerMembership> memberships;
	}

	public class GivePlayerStarsResult : BackendResult
	{
		/// <summary>
		/// The player's star total for the star chest.
		/// </summary>
		public int stars;
	}

	public class GivePlayerChestResult : BackendResult
	{
		public string chestSlotsJson;
		public int chestIndex;
	}

	/// <summary>
	/// The engram added to the player's unopened pickups, by its Drop&lt;Engram&gt; name ("Name_TierN").
	/// </summary>
	public class GivePlayerEngramResult : BackendResult
	{
		public string engramName;
	}
}
