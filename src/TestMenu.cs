/*
 * Draws three stacked, full-width buttons with Unity's immediate-mode GUI, sized from the screen
 * on every call; pressing any of them loads the scene named by sceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestMenu : MonoBehaviour
{
    public string       sceneName;

    protected const float   _widthPaddingPercent = 0.1f;
    protected const float   _heightPaddingPercent = 0.066f;
    protected GUIStyle      _buttonStyle;

    protected void Start()
    {
        Debug.Log( "Loaded Test Menu");
    }

    protected void OnGUI()
    {
        // The style copies GUI.skin, which can only be used inside OnGUI, so it is built lazily on
        // the first call and reused afterwards.
        if ( _buttonStyle == null)
        {
            _buttonStyle = new GUIStyle( GUI.skin.button);
            _buttonStyle.fontSize = 50;
        }

        // compute rect
        float           xPadding = Screen.width * _widthPaddingPercent;
        float           yPadding = Screen.height * _heightPaddingPercent;
        float           imageWidth = Screen.width - (xPadding * 2);
        // Four vertical paddings surround the three rows; with a height of 1000, yPadding is 66
        // and imageHeight is (1000 - 264) * 0.33 = 242.88.
        float           imageHeight = (Screen.height - (yPadding * 4)) * 0.33f;

        // button rects
        Rect            buttonRect1 = new Rect( xPadding, yPadding, imageWidth, imageHeight);
        // Each row starts one padding and one image height below the previous one, giving y of 66,
        // 374.88 and 683.76 in that example.
        Rect            buttonRect2 = new Rect( xPadding, yPadding * 2 + imageHeight, imageWidth, imageHeight);
        Rect            buttonRect3 = new Rect( xPadding, yPadding * 3 + (imageHeight * 2), imageWidth, imageHeight);

        // draw buttons
        if ( GUI.Button( buttonRect1, "LAN", _buttonStyle))
        {
            SceneManager.LoadScene( sceneName);
        }

        if ( GUI.Button( buttonRect2, "Online", _buttonStyle))
        {
            SceneManager.LoadScene( sceneName);
        }

        if ( GUI.Button( buttonRect3, "Host", _buttonStyle))
        {
            SceneManager.LoadScene( sceneName);
        }
    }
}
