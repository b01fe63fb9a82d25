/*
 * Drives a filled Image from a progress value and tints extra images by threshold lists.
 * ProgressBar clamps the value to 0 through 1 for the fill but passes it unclamped to each colour
 * image. It applies defaultProgress in Awake. It can also resize its own width relative to the
 * width it had at Awake.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    [System.Serializable]
    public class ColorProgressImageColor
    {
        public Color color;
        public float maxPercentage;
    }

    [System.Serializable]
    public class ColorProgressImage
    {
        public Image image;
        public ColorProgressImageColor[] colors;
        public void SetProgress(float value)
        {
            // An empty colour list leaves the image's colour untouched.
            if (colors.Length == 0)
            {
                return;
            }

            // Defaults to the last color; the first entry whose maxPercentage is at or above the
            // value picks its color. Example: bounds 0.3, 0.6, 1.0 with value 0.5 gives the
            // second color.
            Color computedColor = colors[colors.Length - 1].color;
            for (int i = 0; i < colors.Length; i++)
            {
                if (colors[i].maxPercentage >= value)
                {
                    computedColor = colors[i].color;
                    break;
                }
            }

            image.color = computedColor;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ProgressBar : UIBehaviour
    {
        public ColorProgressImage[] colorProgressImages;
        public Image fill;
        public float defaultProgress;

        protected RectTransform _rectTransform;
        protected float _defaultWidth;

        protected override void Awake()
        {
            base.Awake();
            if (!Application.isPlaying)
            {
                return;
            }

            _rectTransform = GetComponent<RectTransform>();
            _defaultWidth = _rectTransform.sizeDelta.x;

            SetProgress(defaultProgress);
        }

        public void SetProgress(float value)
        {
            fill.fillAmount = Mathf.Clamp(value, 0.0f, 1.0f);
            for (int i = 0; i < colorProgressImages.Length; i++)
            {
                // The colour images get the raw value, so a value above every bound keeps the last
                // colour.
                colorProgressImages[i].SetProgress(value);
            }
        }
        public void SetRelativeWidth(float value, float padding=0)
        {
            Vector2 sizeDelta = _rectTransform.sizeDelta;
            // Requires Awake to have run in play mode. Example: default width 200, value 0.5 and
            // padding 10 give 90; the 0.1 floor keeps the width positive for values at or below
            // zero.
            _rectTransform.sizeDelta = new Vector2(Mathf.Max(_defaultWidth * value - padding, 0.1f), sizeDelta.y);
        }
    }
}
