/*
 * Asset wrapper that stores one GlobalAudioSource setup and forwards Play to it.
 */
using UnityEngine;

namespace Utilities.Audio
{
    [CreateAssetMenu(menuName="Audio/Global Audio Source Settings", fileName="Global Audio Source Settings")]
    public class GlobalAudioSourceSettings : ScriptableObject
    {
        public GlobalAudioSource settings;
        
        public void Play() { settings.Play(); }
    }
}
