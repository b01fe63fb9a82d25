/*
 * Plays optional sounds when the pointer goes down on this object and when it clicks it. Awake
 * picks the assigned settings or the shared default, adds one non-looping AudioSource for each
 * clip present, and looks up a Button on the same object. Each pointer handler stays silent when
 * that Button exists and is disabled or not interactable. Otherwise the handler stops and replays
 * its source, so a quick repeat starts the clip from the beginning.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class PointerClickSounds : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        public PointerClickSoundsSettings settings;

        protected AudioSource _clickSource;
        protected AudioSource _downSource;
        protected Button _button;

        protected void Awake()
        {
            PointerClickSoundsSettings usedSettings = settings;
            if (usedSettings == null)
            {
                usedSettings = PointerClickSoundsSettings.defaultSettings;
            }
            if (usedSettings == null)
            {
                // With no settings at all, no sources are created and the Button is not fetched,
                // so both handlers have nothing to play.
                return;
            }

            if (usedSettings.clickSound != null)
            {
                _clickSource = CreateAudioSourceForClip(usedSettings.clickSound);
            }
            if (usedSettings.downSound != null)
            {
                _downSource = CreateAudioSourceForClip(usedSettings.downSound);
            }

            _button = GetComponent<Button>();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Without a Button on the object, the sounds play on every event.
            if (_button != null)
            {
                if (!_button.interactable || !_button.enabled)
                    return;
            }

            if (_clickSource != null)
            {
                _clickSource.Stop();
                _clickSource.Play();
            }
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (_button != null)
            {
                if (!_button.interactable || !_button.enabled)
                    return;
            }

            if (_downSource != null)
            {
                _downSource.Stop();
                _downSource.Play();
            }
        }

        protected AudioSource CreateAudioSourceForClip(AudioClip clip)
        {
            AudioSource a = gameObject.AddComponent<AudioSource>();
            a.clip = clip;
            a.loop = false;
            a.playOnAwake = false;
            // A spatialBlend of 0 makes the sound fully 2D, so it does not change with the
            // listener's position.
            a.spatialBlend = 0;
            return a;
        }
    }
}
