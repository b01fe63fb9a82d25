using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// One marker in the spawn selector row; the selector positions it through rectTransform and
    /// tints it to show whether it is selected.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(Image))]
    public class SpawnMenuSpawnPointSelectorPlayer : MonoBehaviour
    {
        // UI
        public Color selectedColor;
        public Color unselectedColor;

        // data
        public RectTransform rectTransform { get; protected set; }

        // Sub-components
        protected Image _image;

        protected void Awake()
        {
            // Cached once, so the selector can set the position every frame without repeated
            // lookups.
            rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();
        }

        public void UpdateSelected(bool selected)
        {
            // Writes the colour only when it differs from the current one.
            Color color = selected == true ? selectedColor : unselectedColor;

            if (_image.color != color)
            {
                _image.color = color;
            }
        }
    }
}
