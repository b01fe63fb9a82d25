namespace Social
{
	/// <summary>
	/// Online while the player is found in one of the listed games.
	/// </summary>
	public enum SocialUserOnlineStatus
	{
		Offline,
		Online
	}
}
