/*
 * Confirms or dismisses a pending friend request. Yes sends it to the id held in the shared string
 * variable, and both answers clear that variable.
 */
using UnityEngine;
using Social;
using UIDesigner;

namespace Game.UI
{
	public class SendFriendInvite : MonoBehaviour
	{
		[SerializeField] private StringVariableReference _friendRequestIdReference;

		public void OnYesClicked()
		{
			SocialUser.localUser.SendFriendRequest(_friendRequestIdReference.value);

			_friendRequestIdReference.SetValue(null);
		}

		public void OnNoClicked()
		{
			_friendRequestIdReference.SetValue(null);
		}
	}
}
