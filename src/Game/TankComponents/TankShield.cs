/*
 * Animates a shield mesh: colours follow health, a damage flash fades back over time, and tweened
 * show, hide and destroy sequences drive scale, spin and alpha through a shared alpha multiplier.
 */
using System;

using Utilities.Singletons;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Game.TankComponents
{
	public class TankShield : MonoBehaviour
	{
		/// <summary>
		/// Turning the shield visible this way skips the show animation and sets full size and full
		/// alpha at once.
		/// </summary>
		public bool visible
		{
			get { return gameObject.activeSelf; }
			set
			{
				gameObject.SetActive(value);
				if (value)
				{
					transform.localScale = Vector3.one;
					// A damage time of zero puts the flash long in the past, so no flash plays.
					_lastDamageTime = 0f;
					_alphaMultiplier = 1f;
				}
			}
		}
		
		public Color maxEdgeColor;
		public Color maxCenterColor;
		public Color minEdgeColor;
		public Color minCenterColor;
		public Color damageEdgeColor;
		public Color damageCenterColor;
		public float damageFlashDuration;
		
		[HideInInspector]
		public float normalizedHealth;
		
		public Transform transform { get; protected set; }

		protected Renderer  _meshRenderer;
		protected float     _defaultAnimationRange;
		protected float     _defaultAnimationValue;
		protected float     _alphaMultiplier;
		protected float     _lastDamageTime;
		
		protected MaterialPropertyBlock _meshRendererPropertyBlock;
		
		
		protected void Awake()
		{
			transform = GetComponent<Transform>();
			_meshRenderer = GetComponent<MeshRenderer>();
			_meshRendererPropertyBlock = new MaterialPropertyBlock();
			
			if (_meshRenderer != null)
			{
				// Shader defaults are read once so Update can ease back to them after a flash.
				_defaultAnimationRange = _meshRenderer.sharedMaterial.GetFloat("_AnimationRange");
				_defaultAnimationValue = _meshRenderer.sharedMaterial.GetFloat("_AnimationValue");
			}
			
			// The shield starts hidden until Show or visible turns it on.
			gameObject.SetActive(false);
		}

		protected void Update()
		{
			if (_meshRenderer == null)
				return;
			
			_meshRenderer.GetPropertyBlock(_meshRendererPropertyBlock);
			
			// Lerp clamps t, so at t of 0 the full damage look shows and from 1 on only the health
			// colours remain. Example: with a 0.5 s flash duration, 0.25 s after Damage the look
			// is halfway back.
			float t = (Time.time - _lastDamageTime) / damageFlashDuration;
			
			// Health colours run from the min colours at normalizedHealth 0 to the max colours at
			// 1.
			Color edgeColor = Color.Lerp(damageEdgeColor, Color.Lerp(minEdgeColor, maxEdgeColor, normalizedHealth), t);
			Color centerColor = Color.Lerp(damageCenterColor, Color.Lerp(minCenterColor, maxCenterColor, normalizedHealth), t);
			edgeColor.a *= _alphaMultiplier;
			centerColor.a *= _alphaMultiplier;
			_meshRendererPropertyBlock.SetColor("_EdgeColor", edgeColor);
			_meshRendererPropertyBlock.SetColor("_CenterColor", centerColor);
			
			// A flash briefly raises the animation range to 5 and the value to 1.
			float animationRange = Mathf.Lerp(5f, _defaultAnimationRange, t);
			float animationValue = Mathf.Lerp(1f, _defaultAnimationValue, t);
			_meshRendererPropertyBlock.SetFloat("_AnimationRange", animationRange);
			_meshRendererPropertyBlock.SetFloat("_AnimationValue", animationValue);

			_meshRenderer.SetPropertyBlock(_meshRendererPropertyBlock);
			
			// World rotation is reset to identity at the end of each Update.
			transform.rotation = Quaternion.identity;
		}
		
		
		public void Show()
		{
			gameObject.SetActive(true);
			this.transform.localRotation = Quaternion.identity;
			this.transform.localScale = Vector3.zero;
			this._lastDamageTime = 0f;
			this._alphaMultiplier = 0f;
			// Show grows the shield from zero scale and zero alpha while spinning it in, over 0.15
			// to 0.25 s.
			SingletonMonoBehaviour<Tweening>.instance.LocalRotationTo(this.transform, 0.2f, new Vector3(0f, 0f, 720f), 0f, TweenEasing.Back.EaseOut, true, false);
			SingletonMonoBehaviour<Tweening>.instance.ScaleTo(this.transform, 0.25f, Vector3.one, 0f, TweenEasing.Back.EaseOut, false, false);
			SingletonMonoBehaviour<Tweening>.instance.CustomAction(this.transform, 0.15f, this.AnimateShowAlpha, 0f, TweenEasing.Quadratic.EaseOut, false);
		}
		
		public void Hide()
		{
			SingletonMonoBehaviour<Tweening>.instance.LocalRotationTo(this.transform, 0.2f, new Vector3(0f, 0f, -720f), 0.05f, TweenEasing.Back.EaseIn, true, false);
			SingletonMonoBehaviour<Tweening>.instance.CustomAction(this.transform, 0.15f, this.AnimateHideAlpha, 0.1f, TweenEasing.Quadratic.EaseIn, false);
			// The scale tween's completion deactivates the object once it has shrunk to zero.
			SingletonMonoBehaviour<Tweening>.instance.ScaleTo(this.transform, 0.25f, Vector3.zero, 0f, TweenEasing.Back.EaseIn, false, false).SetCompletionHandler(this.OnHidden);
		}
		
		public void Destroy()
		{
			SingletonMonoBehaviour<Tweening>.instance.LocalRotationTo(this.transform, 0.2f, new Vector3(0f, 0f, 360f), 0f, TweenEasing.Quadratic.EaseOut, true, true);
			SingletonMonoBehaviour<Tweening>.instance.CustomAction(this.transform, 0.2f, this.AnimateHideAlpha, 0f, TweenEasing.Quadratic.EaseOut, false);
			// Destroy grows the shield to double size while fading, then deactivates it like Hide.
			SingletonMonoBehaviour<Tweening>.instance.ScaleTo(this.transform, 0.2f, new Vector3(2f, 2f, 2f), 0f, TweenEasing.Back.EaseIn, false, false).SetCompletionHandler(this.OnHidden);
		}
		
		public void Damage()
		{
			// Restarts the flash that Update fades out over damageFlashDuration.
			this._lastDamageTime = Time.time;
		}
		
		protected void OnHidden()
		{
			gameObject.SetActive(false);
		}
		
		protected void AnimateShowAlpha(Transform transform, float t)
		{
			this._alphaMultiplier = t;
		}
		
		protected void AnimateHideAlpha(Transform transform, float t)
		{
			this._alphaMultiplier = 1f - t;
		}
	}
}
