using UnityEngine;

namespace Game
{
	/// <summary>
	/// Shows its sprites one after another, evenly over duration seconds.
	/// </summary>
	[System.Serializable]
	public class SpriteSwapper
	{
		public Sprite[] sprites;
		public float duration;

		public void Update(SpriteRenderer spriteRenderer, float time)
		{
			if (sprites.Length == 0)
			{
				return;
			}

			int index = duration > 0.0f ? Mathf.FloorToInt(time / duration * sprites.Length) : 0;
			spriteRenderer.sprite = sprites[Mathf.Clamp(index, 0, sprites.Length - 1)];
		}
	}
}
