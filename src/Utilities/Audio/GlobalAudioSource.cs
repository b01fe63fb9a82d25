/*
 * Plays a configured clip as non-spatial sound through a static pool of AudioSource components
 * that all sit on one GameObject kept across scene loads, so every instance shares them. Each Play
 * call first creates that GameObject and the recycler if needed. It then sends every source that
 * has stopped back to the recycler, takes one pooled entry, and gives it an AudioSource if it
 * lacks one. Finally it plays the clip, passing a random 0–1 value to the pitch and volume ranges.
 * A null clip makes the call do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Utilities.Recycling;

namespace Utilities.Audio
{
    [System.Serializable]
    public class GlobalAudioSource
    {
        private class PlayingAudioSource : RecycleableObject<PlayingAudioSource>
        {
            public AudioSource      source;
        
            /// <summary>
            /// Clears the clip and disables the component so an idle pooled source holds no clip
            /// and stays silent, while the AudioSource itself is kept for the next activation.
            /// </summary>
            public override void    OnDeactivate()
            {
                base.OnDeactivate();
                source.clip = null;
                source.enabled = false;
            }
        
            public void Play(GlobalAudioSource audioSource)
            {
                source.enabled = true;
                source.clip = audioSource.clip;
                source.outputAudioMixerGroup = audioSource.mixerGroup;
                source.pitch = audioSource.pitchRange.Lerp(Random.value);
                source.volume = audioSource.volumeRange.Lerp(Random.value);
                source.Play();
            }
        }        
    
        public                                          AudioClip   clip;
        public                                          FloatRange  pitchRange = new FloatRange(1.0f, 1.0f);
        public                                          FloatRange  volumeRange = new FloatRange(1.0f, 1.0f);
        public                                          AudioMixerGroup mixerGroup = null;
    
        private static GameObject                       _audioSourceGameObject = null;
        private static ObjectRecycler<PlayingAudioSource> _sources = null;
    
        private static void Play(GlobalAudioSource audioSource)
        {
            if (audioSource.clip == null)
                return;

            // A destroyed UnityEngine.Object compares equal to null, so this also rebuilds the
            // host object and a fresh recycler if the old host was destroyed.
            if (_audioSourceGameObject == null)
            {
                _audioSourceGameObject = new GameObject("AmbientAudioSources");
                Object.DontDestroyOnLoad(_audioSourceGameObject);
            
                _sources = new ObjectRecycler<PlayingAudioSource>();
            }
        
            // Check if we've got an audio source that has completed playing.
            {
                LinkedListNode<PlayingAudioSource> node = _sources.firstActiveNode;
                while(node != null)
                {
                    PlayingAudioSource source = node.Value;
                    // The next node is read before the current one may be deactivated, since
                    // deactivation can unlink it from the active list.
                    node = node.Next;
                
                    if (source.source.isPlaying)
                        continue;
                
                    // If it's completed, let's recycle it.
                    source.recycler.DeactivateObject(source);
                }
            }
        
            PlayingAudioSource audioSourceInstance = _sources.ActivateObject();
            // Entries without an AudioSource get one added to the shared host, set fully 2D and
            // not playing on awake; recycled entries keep theirs.
            if (audioSourceInstance.source == null)
            {
                audioSourceInstance.source = _audioSourceGameObject.AddComponent<AudioSource>();
                audioSourceInstance.source.spatialBlend = 0.0f;
                audioSourceInstance.source.playOnAwake = false;
            }
        
            audioSourceInstance.Play(audioSource);
        }
    
        public void Play()  { Play(this); }
    }
}
