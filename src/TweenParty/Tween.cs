/*
 * Runs tweens from one shared per-frame driver. Before the first scene loads, a hidden persistent
 * GameObject is created with a SceneListener that ticks every active tween. Each frame the
 * listener advances each tween's time and calls its Update. Finished tweens are taken out of the
 * list, marked inactive, and then have their completion handlers invoked. Tween<T> adds typed
 * values, and derives the eased progress and the finished test from the elapsed time, the delay
 * and the duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TweenParty
{
	public abstract class Tween<T> : Tween where T : ITweenValues
	{
		[NonSerialized] protected T _tweenValues;

		protected void Start(T values, Action completionHandler)
		{
			_tweenValues = values;
			Start(completionHandler);
		}

		protected float GetNormalizedTime()
		{
			// The delay is subtracted and the result clamped to [0, duration] before easing. With
			// delay 0.5, duration 2 and time 1.5, Ease receives 1.0 and 2.
			return _tweenValues.easing.Ease(Mathf.Clamp(_currentTime - _tweenValues.delay, 0, _tweenValues.duration), _tweenValues.duration);
		}

		/// <summary>
		/// A tween ends once its time reaches duration plus delay. With a duration of 0 and no
		/// delay, it ends on its first tick.
		/// </summary>
		protected bool GetFinished() { return _currentTime >= _tweenValues.duration + _tweenValues.delay; }
	}

	public class SceneListener : Tween.SceneListenerInternal { }
	public abstract class Tween
	{
		public class SceneListenerInternal : MonoBehaviour
		{
			private List<Tween> _removedTweens;
			protected void Awake() { _removedTweens = new List<Tween>(); }

			protected void Update()
			{
				// The list is compacted in place. Each surviving tween moves down by the number
				// already removed. For A, B, C where only B finishes, C moves into B's slot and
				// the tail is trimmed afterwards.
				for (int index = 0; index < _statics._activeTweens.Count; index++)
				{
					_statics._activeTweens[index]._currentTime += Time.deltaTime;
					if (_statics._activeTweens[index].Update())
					{
						_removedTweens.Add(_statics._activeTweens[index]);
					}
					else
					{
						_statics._activeTweens[index - _removedTweens.Count] = _statics._activeTweens[index];
					}
				}

				if (_removedTweens.Count > 0)
				{
					// After compaction, all the removed tweens are in the last slots, so cutting
					// that many entries off the end removes exactly them.
					_statics._activeTweens.RemoveRange(_statics._activeTweens.Count - _removedTweens.Count, _removedTweens.Count);
					for (int index = 0; index<_removedTweens.Count; index++)
					{
						// The tween is marked inactive before its handler runs. A handler can then
						// restart the same tween, and it is added back to the list.
						_removedTweens[index]._active = false;
						if (_removedTweens[index]._completionHandler != null)
						{
							_removedTweens[index]._completionHandler.Invoke();
						}
					}
					_removedTweens.RemoveRange(0, _removedTweens.Count);
				}
			}
		}

		private class Statics
		{
			public SceneListener _sceneListener;
			public List<Tween> _activeTweens;
			public Statics()
			{
				GameObject gameObject = new GameObject("_tweenStatics");
				_sceneListener = gameObject.AddComponent<SceneListener>();
				// The driver object survives scene loads, so tweens keep running across scenes.
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				_activeTweens = new List<Tween>();
			}
		}

		private static Statics _statics;
		protected float _currentTime;
		private bool _active;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialize() { _statics = new Statics(); }

		protected abstract bool Update();

		public bool active { get { return _active; } }
		
		public void Stop()
		{
			if (_active)
			{
				// Stopping removes the tween without invoking its completion handler.
				_statics._activeTweens.Remove(this);
				_active = false;
			}
		}

		private event Action _completionHandler;
		/// <summary>
		/// Calling Start again resets the time and replaces the handler, but adds the tween to the
		/// list only if it is not already active.
		/// </summary>
		protected virtual void Start(Action completionHandler)
		{
			_completionHandler = completionHandler;
			_currentTime = 0;
			if (!_active)
			{
				_active = true;
				_statics._activeTweens.Add(this);
			}
		}
	}
}
