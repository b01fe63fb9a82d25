/*
 * Persists the music, sound, on-screen joystick and high frame rate toggles in PlayerPrefs as 1 or
 * 0, and raises a change event when a setter stores a new value. Sound and frame rate also drive
 * AudioListener.volume and Application.targetFrameRate. Initialize applies both from the saved
 * values before the first scene loads.
 */
using UnityEngine;

namespace Game
{
    public static class UserSettings
    {
        /// <summary>
        /// Matches the default of 0 used when reading the HighFPS key.
        /// </summary>
        public const int highFPSDefaultValue = 0;

        private const string _musicKey = "Music";
        private const string _soundKey = "Sound";
        private const string _showJoysticksKey = "ShowJoysticks";
        private const string _highFPSKey = "HighFPS";

        public static System.Action<bool> onMusicChanged;
        public static System.Action<bool> onSoundChanged;
        public static System.Action<bool> onShowJoysticksChanged;
        public static System.Action<bool> onHighFPSChanged;

        public static bool music
        {
            get
            {
                // A missing key reads as enabled for music, sound and joysticks.
                return (PlayerPrefs.GetInt(_musicKey, 1) != 0);
            }

            set
            {
                int valueInt = (value ? 1 : 0);

                // The event fires after the write, so a handler that reads the property sees the
                // new value.
                if (PlayerPrefs.GetInt(_musicKey, 1) != valueInt)
                {
                    PlayerPrefs.SetInt(_musicKey, valueInt);
                    onMusicChanged?.Invoke(value);
                }
            }
        }

        public static bool sound
        {
            get
            {
                return (PlayerPrefs.GetInt(_soundKey, 1) != 0);
            }

            set
            {
                bool setting = (PlayerPrefs.GetInt(_soundKey, 1) != 0);
                int valueInt = (value ? 1 : 0);
                // Volume is applied on every set, even when the stored value is unchanged; saving
                // and the event happen only on a change.
                AudioListener.volume = valueInt;

                if (setting != value)
                {
                    PlayerPrefs.SetInt(_soundKey, valueInt);
                    onSoundChanged?.Invoke(value);
                }
            }
        }

        public static bool showJoysticks
        {
            get
            {
                return (PlayerPrefs.GetInt(_showJoysticksKey, 1) != 0);
            }

            set
            {
                int valueInt = (value ? 1 : 0);

                if (PlayerPrefs.GetInt(_showJoysticksKey, 1) != valueInt)
                {
                    PlayerPrefs.SetInt(_showJoysticksKey, valueInt);
                    onShowJoysticksChanged?.Invoke(value);
                }
            }
        }

        public static bool highFPS
        {
            get
            {
                return (PlayerPrefs.GetInt(_highFPSKey, 0) != 0);
            }

            set
            {
                bool setting = (PlayerPrefs.GetInt(_highFPSKey, 0) != 0);
                int valueInt = (value ? 1 : 0);
                // Example: true sets 60 fps and false sets 30 fps on every call; saving and the
                // event follow only a change.
                Application.targetFrameRate = (value ? 60 : 30);

                if (setting != value)
                {
                    PlayerPrefs.SetInt(_highFPSKey, valueInt);
                    onHighFPSChanged?.Invoke(value);
                }
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // Applies the stored sound and frame rate at startup, because the setters run only
            // when something assigns them.
            AudioListener.volume = (PlayerPrefs.GetInt(_soundKey, 1) == 0 ? 0 : 1);
            Application.targetFrameRate = (PlayerPrefs.GetInt(_highFPSKey, 0) != 0 ? 60 : 30);
        }
    }
}
