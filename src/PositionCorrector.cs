/*
 * Spreads a position offset over a fixed duration. UpdateCorrectionAmount sets the total offset
 * and restarts the timer, and each GetPositionCorrection call returns the share for the time that
 * has passed.
 */
using UnityEngine;

public class PositionCorrector
{
    protected float _correctionDuration;
    protected Vector2 _correctionAmount;
    protected float _correctionTime;

    public PositionCorrector(float correctionDuration)
    {
        _correctionDuration = correctionDuration;
    }

    public void UpdateCorrectionAmount(Vector2 correctionAmount)
    {
        _correctionAmount = correctionAmount;
        _correctionTime = _correctionDuration;
    }

    public void ClearCorrectionAmount()
    {
        _correctionAmount = Vector2.zero;
        _correctionTime = 0.0f;
    }

    public Vector2 GetPositionCorrection(float deltaTime)
    {
        if (_correctionTime <= 0.0f)
        {
            return Vector2.zero;
        }
        // Clamping keeps the shares summing to the full amount. With a duration of 0.5 and steps
        // of 0.2, the calls return 0.4, 0.4, then 0.2 of the amount.
        deltaTime = Mathf.Min(deltaTime, _correctionTime);
        _correctionTime -= deltaTime;
        return _correctionAmount * (deltaTime / _correctionDuration);
    }
}
