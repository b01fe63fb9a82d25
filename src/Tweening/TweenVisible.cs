using UnityEngine;

/// <summary>
/// Shows its object by activating it and scaling it up from zero to its scale at Awake, and hides
/// it by scaling it down to zero and then deactivating it.
/// </summary>
public class TweenVisible : TweenVisibleBase
{
	public float duration = 0.2f;
	public SerializedTweenEasing showEasing;
	public SerializedTweenEasing hideEasing;

	protected Vector3 _shownScale;
	protected Tweening.TweenReference _tweenReference;

	protected virtual void Awake()
	{
		_shownScale = transform.localScale;
		_visible = gameObject.activeSelf;
	}

	protected override void Tween(bool visible, float delay)
	{
		// A tween already running is replaced; its callback has been replaced too.
		_tweenReference.Stop();

		if (visible && !gameObject.activeSelf)
		{
			// The first activation runs Awake, which reads the shown scale.
			gameObject.SetActive(true);
			transform.localScale = Vector3.zero;
		}

		_tweenReference = Tweening.instance.ScaleTo(transform, duration, visible ? _shownScale : Vector3.zero, delay, visible ? showEasing.function : hideEasing.function)
			.SetCompletionHandler(OnScaled).GetReference();
	}

	protected override void Snap(bool visible)
	{
		_tweenReference.Stop();
		gameObject.SetActive(visible);

		if (visible)
		{
			transform.localScale = _shownScale;
		}
	}

	protected void OnScaled()
	{
		if (!_visible)
		{
			gameObject.SetActive(false);
		}

		OnTweenFinished();
	}
}
