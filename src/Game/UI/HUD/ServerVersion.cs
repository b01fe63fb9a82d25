/*
 * Builds, on the first OnGUI call, a white upper-left GUI style whose font size scales with screen
 * height against a 1200-pixel reference, and derives a label rectangle in the same scale.
 */
using UnityEngine;

namespace Game.UI.HUD
{
    public class ServerVersion : MonoBehaviour
    {
        protected GUIStyle _serverVersionStyle;

        protected void OnGUI()
        {
            // On a 600-pixel-tall screen the scale is 0.5, giving font size 15 and a label 300
            // wide and 15 high at (10.5, 2.5); the font size is set only once, on the first call.
            float scale = Screen.height / 1200.0f;

            if (_serverVersionStyle == null)
            {
                _serverVersionStyle = new GUIStyle();
                _serverVersionStyle.fontSize = Mathf.RoundToInt(30 * scale);
                _serverVersionStyle.normal.textColor = Color.white;
                _serverVersionStyle.alignment = TextAnchor.UpperLeft;
            }

            float width = 600.0f * scale;
            Rect labelRect = new Rect(21.0f * scale, 5.0f * scale, width, 30.0f * scale);
        }
    }
}
