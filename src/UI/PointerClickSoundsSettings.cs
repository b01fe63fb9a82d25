using UnityEngine;

namespace UI
{
    /// <summary>
    /// The clips PointerClickSounds plays. Either may be left empty for silence.
    /// </summary>
    [CreateAssetMenu(fileName = "PointerClickSoundsSettings", menuName = "UI/Pointer Click Sounds Settings")]
    public class PointerClickSoundsSettings : ScriptableObject
    {
        public AudioClip clickSound;
        public AudioClip downSound;

        protected static PointerClickSoundsSettings _defaultSettings;

        /// <summary>
        /// The asset at Resources/PointerClickSoundsSettings, or null when there is none.
        /// </summary>
        public static PointerClickSoundsSettings defaultSettings
        {
            get
            {
                if (_defaultSettings == null)
                {
                    _defaultSettings = Resources.Load<PointerClickSoundsSettings>("PointerClickSoundsSettings");
                }

                return _defaultSettings;
            }
        }
    }
}
