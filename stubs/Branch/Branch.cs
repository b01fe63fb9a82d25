// Stand-in for the Branch deep-link SDK's friend-invite share: there is no share sheet here, so it
// logs the invite it would share.
using UnityEngine;

public static class Branch
{
	public static void ShareFriendInviteLink ()
	{
		Debug.Log ("Branch: would share a friend invite link (no share sheet here)");
	}
}
