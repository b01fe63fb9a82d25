/*
 * Asset that holds a team's name and icon, created from the Team/Team Settings asset menu.
 */
namespace Game.TankPlayerTeamComponents
{
	using UnityEngine;

	[CreateAssetMenu(menuName = "Team/Team Settings", fileName = "Team Settings")]
	public class TankPlayerTeamSettings : ScriptableObject
	{
		public string teamName = null;
		public Sprite icon = null;
	}
}
