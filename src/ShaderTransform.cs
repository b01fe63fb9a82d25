/*
 * Passes an extra transform to the material through a MaterialPropertyBlock as the matrix
 * _TransformMatrix, leaving the GameObject's own transform untouched. Awake sets up the block and
 * renderer. UpdateMatrix must be called after position, rotation or scale change, and ClearMatrix
 * removes the override.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class ShaderTransform : MonoBehaviour
{
    public new Transform transform
    {
        get;
        protected set;
    }

    public Vector3 position = Vector3.zero;
    public Vector3 rotation = Vector3.zero;
    public Vector3 scale = Vector3.one;

    [NonSerialized]
    protected MaterialPropertyBlock _propertyBlock;
    [NonSerialized]
    protected MeshRenderer _renderer;
    [NonSerialized]
    protected int _matrixPropertyId;

    [NonSerialized]
    protected Vector3 _lastUpdatedPosition;
    [NonSerialized]
    protected Vector3 _lastUpdatedRotation;
    [NonSerialized]
    protected Vector3 _lastUpdatedScale;
    [NonSerialized]
    protected Matrix4x4 _lastUpdatedTransformMatrix;

    protected void Awake()
    {
        Initialize();
    }

    public void UpdateMatrix()
    {
        // These fields are only written here and record the inputs of the last matrix sent.
        _lastUpdatedPosition = position;
        _lastUpdatedRotation = rotation;
        _lastUpdatedScale = scale;
        _lastUpdatedTransformMatrix = transform.localToWorldMatrix;
        // Wrapping TRS between localToWorld and worldToLocal applies the offset in the object's
        // local frame while the result acts on world-space points.
        _propertyBlock.SetMatrix(_matrixPropertyId, transform.localToWorldMatrix * Matrix4x4.TRS(position, Quaternion.Euler(rotation), scale) * transform.worldToLocalMatrix);
        _renderer.SetPropertyBlock(_propertyBlock);
    }

    public void ClearMatrix()
    {
        // Clear removes every property in the block, not just the matrix.
        _propertyBlock.Clear();
        _renderer.SetPropertyBlock(_propertyBlock);
    }

    protected void Initialize()
    {
        transform = GetComponent<Transform>();
        _propertyBlock = new MaterialPropertyBlock();
        _renderer = GetComponent<MeshRenderer>();
        _matrixPropertyId = Shader.PropertyToID("_TransformMatrix");
    }
}
