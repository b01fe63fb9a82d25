// Stand-in for the engine's Camera: holds its settings (nothing renders) and does the real projection
// maths between world, viewport and screen (Screen.width x Screen.height pixels, full-screen viewport).
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		/// <summary>The first enabled, active camera tagged MainCamera, else the first enabled, active camera found.</summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var camera in FindObjectsOfType<Camera> ())
				{
					if (!camera.enabled || !camera.gameObject.activeInHierarchy) continue;
					if (camera.gameObject.CompareTag ("MainCamera")) return camera;
					if (first == null) first = camera;
				}
				return first;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>Camera space looks down -z (as the engine's), so this maps (0, 0, -d) to d in front of the camera.</summary>
		public Matrix4x4 cameraToWorldMatrix { get { return Matrix4x4.TRS (transform.position, transform.rotation, new Vector3 (1f, 1f, -1f)); } }

		/// <summary>Copies the other camera's settings, its world position and rotation, and its object's layer.</summary>
		public void CopyFrom (Camera other)
		{
			orthographic = other.orthographic; orthographicSize = other.orthographicSize;
			clearFlags = other.clearFlags; depth = other.depth; cullingMask = other.cullingMask;
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		/// <summary>Half the view's height at distance 1 (perspective) or in world units (orthographic).</summary>
		float HalfHeight (float distance) { return orthographic ? orthographicSize : Mathf.Tan (fieldOfView * 0.5f * Mathf.Deg2Rad) * distance; }

		/// <summary>A point in the camera's local frame (x right, y up, z forward) from a viewport point at distance z.</summary>
		Vector3 ViewportToLocal (Vector3 viewport)
		{
			float halfHeight = HalfHeight (viewport.z);
			return new Vector3 ((viewport.x - 0.5f) * 2f * halfHeight * aspect, (viewport.y - 0.5f) * 2f * halfHeight, viewport.z);
		}

		public Vector3 ViewportToWorldPoint (Vector3 position)
		{
			return transform.position + transform.rotation * ViewportToLocal (position);
		}

		public Vector3 WorldToViewportPoint (Vector3 position)
		{
			Vector3 local = Quaternion.Inverse (transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeight (local.z);
			return new Vector3 (local.x / (2f * halfHeight * aspect) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Ray ScreenPointToRay (Vector3 pos)
		{
			Vector3 nearPoint = ViewportToWorldPoint (new Vector3 (pos.x / Screen.width, pos.y / Screen.height, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : nearPoint - transform.position;
			return new Ray (nearPoint, direction.normalized);
		}
	}
}
