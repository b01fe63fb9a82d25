/*
 * Touch button configuration; GetInput builds a ButtonInputTouch that watches the listed slots for
 * the chosen gesture.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Button/Touch")]
    public class ButtonInputConfigurationTouch : ButtonInputConfiguration
    {
        [Header("Touch Settings")]
        public          int[]                   touchIndices;
        public          Rect                    allowedViewportArea     = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        /// <summary>
        /// Picks the gesture that starts a press: a touch beginning or a swipe in one of four
        /// directions.
        /// </summary>
        public          ButtonInputTouchAction  touchAction;
        
        public override InputPlatform           platform                { get { return InputPlatform.TOUCH; } }
        
        public override ButtonInput             GetInput()
        {
            return new ButtonInputTouch(this);
        }
    }
}
