namespace Social
{
	/// <summary>
	/// Decided by the tags of the backend friend list entry.
	/// </summary>
	public enum SocialUserFriendStatus
	{
		None,
		Unknown,
		Friends,
		SentRequest,
		ReceievedRequest
	}
}
