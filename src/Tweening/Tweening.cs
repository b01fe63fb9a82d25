using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Singletons;

/// <summary>
/// Runs the tweens that game code starts by call: each frame's Update advances every active tween
/// by the frame time. Each tween waits out its delay, takes its start value from the transform
/// then, and runs its completion handler once when it reaches the end. The unscaledTime arguments
/// change nothing: the game never scales time, so game time and unscaled time are one clock.
/// </summary>
public class Tweening : SingletonMonoBehaviour<Tweening>
{
	/// <summary>
	/// A handle on a started tween. The default value refers to no tween: it is inactive and Stop
	/// does nothing.
	/// </summary>
	public struct TweenReference
	{
		private Tween _tween;

		public TweenReference(Tween tween)
		{
			_tween = tween;
		}

		public bool active { get { return _tween != null && _tween.active; } }

		/// <summary>
		/// With complete set the tween first jumps to its end and runs its completion handler;
		/// otherwise it ends where it is, without the handler.
		/// </summary>
		public void Stop(bool complete = false)
		{
			if (active)
			{
				_tween.Stop(complete);
			}
		}
	}

	public class Tween
	{
		internal Transform _transform;
		internal float _duration;
		internal float _delay;
		internal Func<float, float, float> _easing;
		internal Action<Transform> _begin;
		internal Action<Transform, float> _action;
		internal Action _completionHandler;
		internal float _time;
		internal bool _begun;
		internal bool _active = true;

		public bool active { get { return _active; } }

		public Tween SetCompletionHandler(Action completionHandler)
		{
			_completionHandler = completionHandler;
			return this;
		}

		public TweenReference GetReference()
		{
			return new TweenReference(this);
		}

		/// <summary>
		/// Moves the tween on by deltaTime; true once it has reached its end.
		/// </summary>
		internal bool Step(float deltaTime)
		{
			_time += deltaTime;

			if (_time < _delay)
			{
				return false;
			}

			Apply(Mathf.Min(_time - _delay, _duration));
			return _time - _delay >= _duration;
		}

		internal void Stop(bool complete)
		{
			if (complete && _transform != null)
			{
				Apply(_duration);
			}

			_active = false;

			if (complete && _completionHandler != null)
			{
				_completionHandler();
			}
		}

		private void Apply(float time)
		{
			if (!_begun)
			{
				_begun = true;

				if (_begin != null)
				{
					_begin(_transform);
				}
			}

			_action(_transform, _easing(time, _duration));
		}
	}

	protected List<Tween> _tweens = new List<Tween>();

	/// <summary>
	/// Scales to scale (or by adding scale to the start scale when relative).
	/// </summary>
	public Tween ScaleTo(Transform transform, float duration, Vector3 scale, float delay, Func<float, float, float> easing, bool relative = false, bool unscaledTime = false)
	{
		Vector3 from = Vector3.zero;
		return Add(transform, duration, delay, easing,
			t => { from = t.localScale; if (relative) { scale += from; } },
			(t, v) => t.localScale = Vector3.LerpUnclamped(from, scale, v));
	}

	public Tween LocalPositionTo(Transform transform, float duration, Vector3 position, float delay, Func<float, float, float> easing, bool relative = false, bool unscaledTime = false)
	{
		Vector3 from = Vector3.zero;
		return Add(transform, duration, delay, easing,
			t => { from = t.localPosition; if (relative) { position += from; } },
			(t, v) => t.localPosition = Vector3.LerpUnclamped(from, position, v));
	}

	/// <summary>
	/// Interpolates the Euler angles per component, so a target of 720 degrees spins twice.
	/// </summary>
	public Tween LocalRotationTo(Transform transform, float duration, Vector3 eulerAngles, float delay, Func<float, float, float> easing, bool relative = false, bool unscaledTime = false)
	{
		Vector3 from = Vector3.zero;
		return Add(transform, duration, delay, easing,
			t => { from = t.localEulerAngles; if (relative) { eulerAngles += from; } },
			(t, v) => t.localEulerAngles = Vector3.LerpUnclamped(from, eulerAngles, v));
	}

	/// <summary>
	/// Calls action(transform, eased progress) each frame from the end of the delay on.
	/// </summary>
	public Tween CustomAction(Transform transform, float duration, Action<Transform, float> action, float delay, Func<float, float, float> easing, bool unscaledTime = false)
	{
		return Add(transform, duration, delay, easing, null, action);
	}

	protected Tween Add(Transform transform, float duration, float delay, Func<float, float, float> easing, Action<Transform> begin, Action<Transform, float> action)
	{
		Tween tween = new Tween();
		tween._transform = transform;
		tween._duration = duration;
		tween._delay = delay;
		tween._easing = easing ?? TweenEasing.Linear.EaseIn;
		tween._begin = begin;
		tween._action = action;
		_tweens.Add(tween);
		return tween;
	}

	protected void Update()
	{
		// Tweens started by a handler in this pass wait for the next frame.
		int count = _tweens.Count;
		for (int i = 0; i < count; i++)
		{
			Tween tween = _tweens[i];
			if (!tween._active)
			{
				continue;
			}

			// A destroyed transform ends its tween without the handler.
			if (tween._transform == null)
			{
				tween._active = false;
				continue;
			}

			if (tween.Step(Time.deltaTime) && tween._active)
			{
				tween._active = false;

				if (tween._completionHandler != null)
				{
					tween._completionHandler();
				}
			}
		}

		_tweens.RemoveAll(t => !t._active);
	}
}
