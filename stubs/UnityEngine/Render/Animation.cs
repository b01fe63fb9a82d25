// Stand-in for the engine's legacy Animation component: clips and states hold their times; no pose is
// applied (Sample does nothing). A playing state advances by Time.deltaTime at each frame's start while
// its Animation is enabled and active, and stops (rewound) at its clip's length, which a test may set
// (anim["Intro"].clip.length = 2); a clip queued with PlayQueued then starts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AnimationState
	{
		[System.NonSerialized] internal bool playing;

		internal AnimationState (AnimationClip clip) { this.clip = clip; }

		public AnimationClip clip { get; private set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float weight { get; set; }
		public float normalizedTime
		{
			get { return clip.length > 0f ? time / clip.length : 0f; }
			set { time = value * clip.length; }
		}
	}

	public sealed class Animation : Behaviour
	{
		static readonly List<Animation> _playing = new List<Animation> ();

		static Animation ()
		{
			StandIn.Hooks.frameStart += () => { foreach (var a in _playing.ToArray ()) a.Advance (Time.deltaTime); };
			StandIn.Hooks.reset += () => _playing.Clear ();
		}

		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState> ();
		readonly Queue<string> _queued = new Queue<string> ();
		AnimationClip _clip;

		public AnimationClip clip { get { return _clip; } set { _clip = value; if (value != null) State (value.name, value); } }

		/// <summary>The state of the clip of that name; a name not seen before gets an empty clip (length 0).</summary>
		public AnimationState this[string name] { get { return State (name, null); } }

		public bool isPlaying { get { return _states.Values.Any (s => s.playing); } }

		public AnimationClip GetClip (string name) { AnimationState s; return _states.TryGetValue (name, out s) ? s.clip : null; }

		public bool Play () { return Play (PlayMode.StopSameLayer); }
		public bool Play (PlayMode mode) { return _clip != null && Play (_clip.name, mode); }
		public bool Play (string animation, PlayMode mode)
		{
			StopStates ();
			var state = this[animation];
			state.playing = state.enabled = true;
			state.weight = 1f;
			if (!_playing.Contains (this)) _playing.Add (this);
			return true;
		}

		public AnimationState PlayQueued (string animation)
		{
			if (isPlaying) _queued.Enqueue (animation); else Play (animation, PlayMode.StopSameLayer);
			return this[animation];
		}

		public void Sample () { }

		public void Stop ()
		{
			StopStates ();
			foreach (var s in _states.Values) s.time = 0f;
		}

		AnimationState State (string name, AnimationClip clip)
		{
			AnimationState state;
			if (!_states.TryGetValue (name, out state))
				_states[name] = state = new AnimationState (clip ?? new AnimationClip { name = name });
			return state;
		}

		void StopStates ()
		{
			_queued.Clear ();
			foreach (var s in _states.Values) s.playing = s.enabled = false;
			_playing.Remove (this);
		}

		void Advance (float deltaTime)
		{
			if (this == null) { _playing.Remove (this); return; }
			if (!enabled || !gameObject.activeInHierarchy) return;
			foreach (var s in _states.Values.Where (s => s.playing).ToList ())
			{
				s.time += deltaTime;
				if (s.time < s.clip.length) continue;
				s.playing = s.enabled = false;
				s.time = 0f;
			}
			if (isPlaying) return;
			_playing.Remove (this);
			if (_queued.Count > 0) Play (_queued.Dequeue (), PlayMode.StopSameLayer);
		}
	}
}
