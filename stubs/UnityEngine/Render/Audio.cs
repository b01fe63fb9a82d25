// Stand-in for the engine's audio: sources, clips, the listener and mixer groups hold their settings;
// nothing is heard. A source counts as playing from Play until its clip's length (settable by a test)
// has elapsed in game time, or until Stop; a looping one until Stop.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;

		static AudioListener () { StandIn.Hooks.reset += () => volume = 1f; }
	}

	public sealed class AudioSource : Behaviour
	{
		[System.NonSerialized] bool _playing;
		[System.NonSerialized] float _endsAt;

		public AudioClip clip { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float volume { get; set; } = 1f;

		public bool isPlaying { get { return _playing && clip != null && (loop || Time.time < _endsAt); } }

		public void Play () { PlayDelayed (0f); }
		public void PlayDelayed (float delay)
		{
			_playing = clip != null;
			if (_playing) _endsAt = Time.time + delay + clip.length;
		}
		public void Stop () { _playing = false; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
