/*
 * Mouse-driven joystick. While any listed button is held, or always when none are listed, it
 * passes a position to UpdateVirtualJoystick. That position is the cursor, or with a locked cursor
 * a running position built from scaled axis deltas. input then reports only whether the position
 * moved that frame. When the buttons are let go, one release pass applies the axis and center
 * rules.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Utilities.Input
{
    public class JoystickInputMouse : JoystickInput
    {
        protected   JoystickInputConfigurationMouse          _mouseConfiguration;
        /// <summary>
        /// Last position passed to the joystick; with a locked cursor it is the running sum of
        /// scaled deltas.
        /// </summary>
        protected   Vector2                                  _mousePosition;
        /// <summary>
        /// Set on every active frame so the release pass runs even when input was false because the
        /// mouse stood still.
        /// </summary>
        private     bool                                     _mouseHeld;
        
        protected override  JoystickInputConfiguration                  _configuration { get { return _mouseConfiguration; } }
        public    override  Vector2                                     defaultCenter
        {
            get { return _mouseConfiguration.screenScale.GetScreenScale() * _mouseConfiguration.defaultPosition; }
        }
        public    override  float                                       radius
        {
            get { return _mouseConfiguration.screenScale.GetScreenScale() * _mouseConfiguration.joystickRadius; }
        }

        public JoystickInputMouse(JoystickInputConfigurationMouse configuration)
        {
            _mouseConfiguration = configuration;
            
            Initialize();
        }

        public override void Update(TouchInput[] inputs)
        {
            bool mouseInputFlag = false;
            
            if (_mouseConfiguration.mouseIndices.Length == 0)
                mouseInputFlag = true;
            else
            {
                for (int mouseArrayIndex = 0; mouseArrayIndex < _mouseConfiguration.mouseIndices.Length; mouseArrayIndex++)
                {
                    // Each button must pass ValidateInputIndex, so a button held over UI does not
                    // count.
                    if (ValidateInputIndex(_mouseConfiguration.mouseIndices[mouseArrayIndex]) &&
                        UnityEngine.Input.GetMouseButton(_mouseConfiguration.mouseIndices[mouseArrayIndex]))
                    {
                        mouseInputFlag = true;
                        break;
                    }
                }
            }
            
            if (mouseInputFlag)
            {
                Vector2 mousePosition;
                
                // Sensitivity 10 with an X delta of 0.5 moves the position 5 pixels right.
                if (Cursor.lockState == CursorLockMode.Locked)
                {
                    float mouseSensitivity = PlayerPrefs.GetFloat(_mouseConfiguration.mouseSensitivityPlayerPreference, _mouseConfiguration.defaultMouseSensitivity);
                    mousePosition = _mousePosition + new Vector2(UnityEngine.Input.GetAxis(_mouseConfiguration.mouseXAxis), UnityEngine.Input.GetAxis(_mouseConfiguration.mouseYAxis)) * mouseSensitivity;
                }
                else
                    mousePosition = UnityEngine.Input.mousePosition;
                
                bool mousePositionChanged = !mousePosition.Approximately(_mousePosition);
                
                // input is forced true so UpdateVirtualJoystick treats this as a continuing drag
                // and leaves the center where it is. Afterwards input is overwritten with whether
                // the position changed.
                input = true;
                _mousePosition = mousePosition;
                UpdateVirtualJoystick(_mousePosition);
                input = mousePositionChanged;
                _mouseHeld = true;
                
                return;
            }

            // Runs once after the buttons are let go, since both flags are cleared at the end.
            if (input || _mouseHeld)
            {
                switch (_configuration.axisType)
            	{
            		case AxisType.ResetOnRelease:
            		{
            			_axis = Vector2.zero;
            			break;
            		}               
                }
            
 			    switch (_configuration.centerType)
            	{
            		case CenterType.FixedOnInputRevert:
            		case CenterType.MobileRevert:
            		{
        				_center = defaultCenter;
                        break;                
                    }
            	}
             
                input = false;   
                _mouseHeld = false;
            }
        }
    }
}
