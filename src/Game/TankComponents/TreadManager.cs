using UnityEngine;

namespace Game.TankComponents
{
	/// <summary>
	/// Scrolls each tread's texture by how far that tread edge moved forward since the last frame,
	/// so the treads appear to roll with straight driving and turning.
	/// </summary>
	public class TreadManager : MonoBehaviour
	{
		[Header("Renderers")]
		public Renderer leftTreadRenderer;
		public Renderer rightTreadRenderer;
		[Header("Scale")]
		[Space]
		public float treadScale;
		
		protected TankMovementTreads    _movement;
		protected MaterialPropertyBlock _leftTreadPropertyBlock;
		protected MaterialPropertyBlock _rightTreadPropertyBlock;
		
		protected Vector3 _previousPosition;
		protected Quaternion _previousRotation;
		protected Vector2 _leftTreadMaterialScale;
		protected Vector2 _rightTreadMaterialScale;
		protected float  _leftTreadVOffset;
		protected float  _rightTreadVOffset;
		
		
		protected void Awake()
		{
			_movement = GetComponent<TankMovementTreads>();
			_previousRotation = Quaternion.identity;
			
			_leftTreadPropertyBlock = new MaterialPropertyBlock();
			_rightTreadPropertyBlock = new MaterialPropertyBlock();
			
			// Base tiling is read from the shared material and reused in every property block
			// write.
			_leftTreadMaterialScale = this.leftTreadRenderer.sharedMaterial.mainTextureScale;
			_rightTreadMaterialScale = this.rightTreadRenderer.sharedMaterial.mainTextureScale;
		}
		
		protected void LateUpdate()
		{
			Transform transform = _movement.transform;
			
			if (transform == null)
				return;
			
			leftTreadRenderer.GetPropertyBlock(_leftTreadPropertyBlock);
			rightTreadRenderer.GetPropertyBlock(_rightTreadPropertyBlock);
			
			// Inverting last frame's pose maps world points into the previous local space, where a
			// tread edge started at y of 0.
			Matrix4x4 matrix = Matrix4x4.TRS(_previousPosition, _previousRotation, Vector3.one).inverse;
			
			// The edge's new local y is how far that tread moved forward; turning in place gives
			// the two treads opposite signs.
			float leftTreadDelta = matrix.MultiplyPoint3x4(transform.TransformPoint(new Vector3(_movement.treadWidth *  -0.5f, 0f, 0f))).y * treadScale;
			float rightTreadDelta = matrix.MultiplyPoint3x4(transform.TransformPoint(new Vector3(_movement.treadWidth *  0.5f, 0f, 0f))).y * treadScale;
			
			_leftTreadVOffset += leftTreadDelta;
			_rightTreadVOffset += rightTreadDelta;
			
			// Subtracting the floor keeps each offset in 0..1. Example: 0.9 + 0.3 = 1.2 wraps to
			// 0.2, and -0.1 wraps to 0.9.
			_leftTreadVOffset -= Mathf.Floor(_leftTreadVOffset);
			_rightTreadVOffset -= Mathf.Floor(_rightTreadVOffset);
			
			// In _MainTex_ST, x and y hold the tiling and w holds the vertical offset.
			_leftTreadPropertyBlock.SetVector("_MainTex_ST", new Vector4(_leftTreadMaterialScale.x, _leftTreadMaterialScale.y, 0f, _leftTreadVOffset));
			_rightTreadPropertyBlock.SetVector("_MainTex_ST", new Vector4(_rightTreadMaterialScale.x, _rightTreadMaterialScale.y, 0f, _rightTreadVOffset));
			
			leftTreadRenderer.SetPropertyBlock(this._leftTreadPropertyBlock);
			rightTreadRenderer.SetPropertyBlock(this._rightTreadPropertyBlock);
			
			// Saved so the next frame measures movement from this pose.
			_previousPosition = transform.position;
			_previousRotation = transform.rotation;
		}
	}
}
