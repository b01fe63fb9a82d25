/*
 * Maps a time in 0..1 to a value that eases from 0 up to 1 at the midpoint and back to 0; for
 * example, 0.25 gives 0.5.
 */
using UnityEngine;

public static class InterpolationUtilities
{
    public static float EaseInOutLoop(float time)
    {
        time = 1 - Mathf.Abs(time - 0.5f) * 2;
        if (time > 0.5f)
        {
            time = -(time - 1.0f) * 2;
            time *= time;
            time = -(time * 0.5f) + 1;
        }
        else
        {
            time *= 2;
            time *= time;
            time *= 0.5f;
        }

        return time;
    }
}
