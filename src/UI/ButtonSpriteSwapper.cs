/*
 * Makes a button's image alternate between its starting sprite and a swap sprite, changing at most
 * once every swapInterval seconds. Awake records the starting sprite, and Update flips whichever
 * of the two is showing once the next swap time has passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class ButtonSpriteSwapper : MonoBehaviour
    {
        public Sprite swapSprite;
        public float swapInterval;

        protected Button _button;
        protected Image _buttonImage;
        protected Sprite _defaultButtonSprite;


        protected float _nextSwapTime;


        protected void Awake()
        {
            _button = GetComponent<Button>();
            _buttonImage = _button.image;
            _defaultButtonSprite = _buttonImage.sprite;
        }
        protected void Update()
        {
            if (Time.time > _nextSwapTime)
            {
                bool swapped = _buttonImage.sprite == swapSprite;
                // If another component has set a third sprite, neither case holds. The swapper
                // then pauses without moving its timer and resumes as soon as either known sprite
                // is back.
                bool needsSwap = !swapped && _buttonImage.sprite == _defaultButtonSprite;

                if (!swapped && !needsSwap)
                {
                    return;
                }

                _nextSwapTime = Time.time + swapInterval;

                if (swapped)
                {
                    _buttonImage.sprite = _defaultButtonSprite;
                }
                if (needsSwap)
                {
                    _buttonImage.sprite = swapSprite;
                }
            }
        }
    }
}
