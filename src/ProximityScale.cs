/*
 * Scales the object each frame by its distance to proximityTransform. The distance passes through
 * distanceRange, is inverted so that nearer gives a larger t, is eased, and is then mapped onto
 * scaleRange as a uniform scale.
 */
using UnityEngine;

public class ProximityScale : MonoBehaviour
{
    public new Transform transform
    {
        get;
        protected set;
    }

    public Transform proximityTransform;
    public FloatRange distanceRange;
    public FloatRange scaleRange;

    public SerializedTweenEasing easing;

    protected void Awake()
    {
        transform = GetComponent<Transform>();
    }

    protected void LateUpdate()
    {
        // Measured in proximityTransform's local space, and the Vector2 assignment drops the local
        // z, so only x and y count.
        Vector2 localPosition = proximityTransform.InverseTransformPoint(transform.position);
        float distance = localPosition.magnitude;
        float t = easing.function(1.0f - distanceRange.InverseLerp(distance), 1.0f);
        float scale = scaleRange.LerpUnclamped(t);
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
