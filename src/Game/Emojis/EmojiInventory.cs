using System;
using System.Collections.Generic;
using BackendPlatform.ClientModels;

namespace Game.Emojis
{
	/// <summary>
	/// Every emoji, in network index order, marked owned when an inventory item carries its name;
	/// the owned ones fill the selected slots in that order, and empty slots stay null.
	/// </summary>
	public class EmojiInventory
	{
		public const int selectedEmojiSlots = 4;

		public Action onRefreshed;
		public Action onSelectedRefreshed;

		protected List<Emoji> _emojis;
		protected Emoji[] _selectedEmojis;

		public List<Emoji> emojis { get { return _emojis; } }
		public Emoji[] selectedEmojis { get { return _selectedEmojis; } }

		public EmojiInventory()
		{
			EmojiSettings[] settings = EmojiSettings.emojis;
			_emojis = new List<Emoji>(settings.Length);
			for (int i = 0; i < settings.Length; i++)
			{
				_emojis.Add(new Emoji(settings[i]));
			}
			_selectedEmojis = new Emoji[selectedEmojiSlots];
		}

		public void RefreshInventory(List<InventoryItem> items)
		{
			HashSet<string> itemIds = new HashSet<string>();
			if (items != null)
			{
				for (int i = 0; i < items.Count; i++)
				{
					itemIds.Add(items[i].itemId);
				}
			}

			int slot = 0;
			for (int i = 0; i < _emojis.Count; i++)
			{
				_emojis[i].owned = itemIds.Contains(_emojis[i].settings.name);
				if (_emojis[i].owned && slot < _selectedEmojis.Length)
				{
					_selectedEmojis[slot++] = _emojis[i];
				}
			}
			for (; slot < _selectedEmojis.Length; slot++)
			{
				_selectedEmojis[slot] = null;
			}

			onRefreshed?.Invoke();
			onSelectedRefreshed?.Invoke();
		}
	}
}
