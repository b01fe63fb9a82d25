namespace Game.Emojis
{
	/// <summary>
	/// One emoji in a player's inventory.
	/// </summary>
	public class Emoji
	{
		public EmojiSettings settings { get; protected set; }
		public bool owned { get; set; }

		public Emoji(EmojiSettings settings)
		{
			this.settings = settings;
		}
	}
}
