using System;
using UnityEngine;
using SelectableAnimationCurveType = SelectableAnimationCurve.Type;

[Serializable]
public class SelectableAnimationCurve
{
    /// <summary>
    /// How the curve is used: not at all (None, also named unused), set by hand, as a constant or
    /// a line, or applied once on creation (Delayed).
    /// </summary>
    public enum Type { None = 0, unused = None, Custom, Constant, Linear, Delayed }

    public AnimationCurve curve;

    /// <summary>
    /// Hidden in the Inspector, so the type is only changed through the setters.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected SelectableAnimationCurveType _type;
    public SelectableAnimationCurveType type
    {
        get
        {
            return _type;
        }
    }

    /// <summary>
    /// Editor-only: calls are stripped from builds, so these setters do nothing at runtime.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void SetType(SelectableAnimationCurveType type)
    {
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void SetConstant(float constant)
    {
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void SetLinear(float time0, float value0, float time1, float value1)
    {
    }
}
