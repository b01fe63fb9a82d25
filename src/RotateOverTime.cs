using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    /// <summary>
    /// Degrees per second around each local axis; (0, 90, 0) turns a quarter each second.
    /// </summary>
    public Vector3 rotationRate;

    protected Transform _transform;

    protected void Awake()
    {
        // Cache the transform component
        _transform = transform;
    }

    protected void Update()
    {
        // Rotate our object at the specified rate
        _transform.Rotate(rotationRate * Time.deltaTime);
    }
}
