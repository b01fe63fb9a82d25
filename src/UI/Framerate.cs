/*
 * A Text component that shows the frame rate as a whole number followed by fps. A measurer created
 * in play mode is updated every frame, and the text is rewritten only when that update returns
 * true and the measured fps differs from the value shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class Framerate : Text
    {
        protected FramerateMeasurer _framerateMeasurer;
        protected float _fps;

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
            {
                return;
            }

            _framerateMeasurer = new FramerateMeasurer(1);
        }

        protected void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }


            if (!_framerateMeasurer.Update())
            {
                return;
            }
            if (Mathf.Approximately(_fps, _framerateMeasurer.fps))
            {
                return;
            }

            _fps = _framerateMeasurer.fps;
            // The format rounds to no decimals, e.g. 59.6 shows as 60 fps.
            text = string.Format("{0:0.} fps", _fps);
        }
    }
}
