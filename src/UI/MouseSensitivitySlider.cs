/*
 * A Slider whose value is written to PlayerPrefs, under the key named by the input configuration,
 * whenever it is set in play mode. Start loads the saved value and falls back to the
 * configuration's default. In play mode, Awake also queues the slider's GameObject for
 * destruction.
 */
using UnityEngine;
using UnityEngine.UI;

using Utilities.Input;

namespace UI
{
    public class MouseSensitivitySlider : Slider
    {
        public JoystickInputConfigurationMouse inputConfiguration;

        public override float value { 
            get => base.value; 
            set 
            { 
                base.value = value;
                // Edit-mode changes, such as inspector edits, are not written to PlayerPrefs.
                if (!Application.isPlaying)
                {
                    return;
                }
                PlayerPrefs.SetFloat(inputConfiguration.mouseSensitivityPlayerPreference, value);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!Application.isPlaying)
            {
                return;
            }

            //Settings List must be destroyed in awake, to allow the settings list to update on a reset frame
            Destroy(gameObject);
        }
        protected override void Start()
        {
            base.Start();
            if (!Application.isPlaying)
            {
                return;
            }

            // Goes through the overridden setter, so the loaded value is written back to
            // PlayerPrefs.
            value = PlayerPrefs.GetFloat(inputConfiguration.mouseSensitivityPlayerPreference, inputConfiguration.defaultMouseSensitivity);
        }
    }
}
