using UnityEngine;

namespace Utilities.Input
{
    // Data structure to hold processed button data
    public abstract class ButtonInput : InputBase 
    {
        /// <summary>
        /// Cycles NONE, PRESSED, HELD, RELEASED, NONE; PRESSED and RELEASED each last for a single
        /// Update.
        /// </summary>
        public              ButtonInputState    inputState { get; protected set; }

        public ButtonInput()
        {
            inputState = ButtonInputState.NONE;
        }
    }
}
