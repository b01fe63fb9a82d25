using System;
using UnityEngine;

/// <summary>
/// Something that is shown and hidden with a tween. Show and Hide always end by calling their
/// callback, also when the object was already in that state.
/// </summary>
public abstract class TweenVisibleBase : MonoBehaviour
{
	/// <summary>
	/// The state the last Show, Hide or set went to; set while the tween is still running.
	/// </summary>
	protected bool _visible;
	protected Action _onTweenFinished;

	/// <summary>
	/// Setting jumps to the state at once, with no tween and no callback.
	/// </summary>
	public bool visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			_onTweenFinished = null;
			Snap(value);
		}
	}

	public void Show(Action onShown = null, float delay = 0f)
	{
		_visible = true;
		_onTweenFinished = onShown;
		Tween(true, delay);
	}

	public void Hide(Action onHidden = null, float delay = 0f)
	{
		_visible = false;
		_onTweenFinished = onHidden;
		Tween(false, delay);
	}

	/// <summary>
	/// Starts the tween to the state; it must end by calling OnTweenFinished.
	/// </summary>
	protected abstract void Tween(bool visible, float delay);
	protected abstract void Snap(bool visible);

	/// <summary>
	/// Runs after each show or hide tween; calls the callback given to Show or Hide.
	/// </summary>
	protected virtual void OnTweenFinished()
	{
		Action onTweenFinished = _onTweenFinished;
		_onTweenFinished = null;

		if (onTweenFinished != null)
		{
			onTweenFinished();
		}
	}
}
