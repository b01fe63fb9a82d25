/*
 * Caps the screen at 960 pixels wide, keeps the first-seen aspect ratio, and sets fullscreen at 30
 * Hz.
 */
using UnityEngine;

public class AndroidResolutionScaler : MonoBehaviour {
	public static int defaultWidth { get; private set; }
	public static int defaultHeight { get; private set; }

	protected void Start() {
		if (defaultWidth == 0) {
			defaultWidth = Screen.width;
		}
		if (defaultHeight == 0) {
			defaultHeight = Screen.height;
		}
		int w = Mathf.Min(defaultWidth, 960);
		// Example: 1920x1080 gives w 960 and h 540.
		int h = Mathf.RoundToInt((float)defaultHeight / (float)defaultWidth * w);
		Screen.SetResolution(w, h, true, 30);
	}
}
