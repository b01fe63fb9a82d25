using System;
using UnityEngine;

[Serializable]
public class SelectableAnimationCurve
{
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
