using UnityEngine;

namespace Game.Emojis
{
	/// <summary>
	/// An emoji a player can show over its tank. The asset's name is the backend item id that owns
	/// it; its place in the load order is its network index, so every peer loads the same set.
	/// </summary>
	[CreateAssetMenu(menuName = "Game/Emoji Settings")]
	public class EmojiSettings : ScriptableObject
	{
		private static EmojiSettings[] _emojis;

		public static EmojiSettings[] emojis
		{
			get
			{
				if (_emojis == null)
				{
					_emojis = Resources.LoadAll<EmojiSettings>("");
					for (int i = 0; i < _emojis.Length; i++)
					{
						_emojis[i]._index = i;
					}
				}
				return _emojis;
			}
		}

		/// <summary>
		/// Written as index + 1, so 0 stands for no emoji.
		/// </summary>
		public static void WriteEmojiSettings(BitWriter writer, EmojiSettings settings)
		{
			writer.Write(settings == null ? 0 : settings.index + 1, BitUtilities.GetBitsForValue(emojis.Length), false);
		}

		public static EmojiSettings ReadEmojiSettings(BitReader reader)
		{
			int index = reader.ReadInt(BitUtilities.GetBitsForValue(emojis.Length), false) - 1;
			if (index < 0 || index >= emojis.Length)
			{
				return null;
			}
			return emojis[index];
		}

		public Sprite sprite;

		private int _index;

		/// <summary>
		/// The place in the load order; reading the list first numbers every asset.
		/// </summary>
		public int index
		{
			get
			{
				EmojiSettings[] all = emojis;
				return _index;
			}
		}
	}
}
