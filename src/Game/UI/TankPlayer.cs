using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.UI
{
	/// <summary>
	/// One roster badge: the player's name, tank image and stars, with the local player's name in its
	/// own colour. It is updated every frame, so it writes only what changed.
	/// </summary>
	public class TankPlayer : MonoBehaviour
	{
		public TextMeshProUGUI playerName;
		public Image tankImage;
		public GameObject[] stars;
		public Color defaultColor = Color.white;
		public Color localPlayerColor = Color.white;

		public void UpdatePlayer(Game.TankPlayer.TankPlayerReference player, bool localPlayer)
		{
			string name = player.name;
			if (playerName != null)
			{
				if (playerName.text != name)
				{
					playerName.text = name;
				}

				Color color = localPlayer ? localPlayerColor : defaultColor;
				if (playerName.color != color)
				{
					playerName.color = color;
				}
			}

			var tankSettings = player.tankSettings;
			Sprite sprite = tankSettings != null ? tankSettings.tankImage : null;
			if (tankImage != null && tankImage.sprite != sprite)
			{
				tankImage.sprite = sprite;
			}

			int starCount = player.stars;
			for (int i = 0; i < stars.Length; i++)
			{
				bool active = i < starCount;
				if (stars[i].activeSelf != active)
				{
					stars[i].SetActive(active);
				}
			}
		}
	}
}
