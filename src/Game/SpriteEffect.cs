/*
 * Pooled effect that, once activated, feeds spriteSwapper the elapsed time every frame until its
 * duration is reached, then returns itself to its recycler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class SpriteEffect : Effect
	{
		public SpriteRenderer spriteRenderer;
		public SpriteSwapper spriteSwapper;

		public override void OnActivate()
		{
			base.OnActivate();

			StartCoroutine(PlaySpriteAnimation());
		}

		protected IEnumerator PlaySpriteAnimation()
		{
			float duration = spriteSwapper.duration;
			
			for(float counter = 0.0f; counter < duration; counter += Time.deltaTime)
			{
				spriteSwapper.Update(spriteRenderer, counter);
				yield return null;
			}

			recycler.DeactivateObject(this);
		}
	}
}
