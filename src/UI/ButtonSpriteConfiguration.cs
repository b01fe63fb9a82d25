/*
 * A serializable sprite set for a button: ConfigureButton puts the default sprite on the button's
 * image and replaces the button's sprite-swap states.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [Serializable]
    public class ButtonSpriteConfiguration
    {
        public Sprite defaultSprite;
        public SpriteState spriteState;

        public void ConfigureButton(Button button)
        {
            button.image.sprite = defaultSprite;
            button.spriteState = spriteState;
        }
    }
}
