/*
 * Scale factor for pixel sizes designed at a reference resolution, blending between width-based
 * and height-based scaling.
 */
using UnityEngine;

namespace Utilities.Input
{
    [System.Serializable]
    public class JoystickScreenScale
    {
        public              Vector2     referenceResolution = new Vector2(1920.0f, 1080.0f);
        [Range(0.0f, 1.0f)]
        public              float       widthHeightRatioBalance = 0.0f;
        
        public float GetScreenScale()
        {
            float widthScale = (float)Screen.width / referenceResolution.x;
            float heightScale = (float)Screen.height / referenceResolution.y;
            // Balance 0 uses width only and 1 height only: 1920x1200 against 1920x1080 gives 1.0
            // at 0 and about 1.111 at 1.
            return Mathf.Lerp(widthScale, heightScale, widthHeightRatioBalance);
        }
    }
}
