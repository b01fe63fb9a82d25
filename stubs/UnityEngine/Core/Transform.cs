// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local/world placement and the
// rectangle layout of UI elements (anchors, pivot, size).
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform> ();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform () { }

		#region hierarchy
		public Transform parent { get { return m_parent; } set { SetParent (value, true); } }
		public void SetParent (Transform p) { SetParent (p, true); }
		public void SetParent (Transform parent, bool worldPositionStays)
		{
			if (parent == m_parent) return;
			for (var t = parent; t != null; t = t.m_parent)
				if (t == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			Attach (parent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = m_parent != null ? m_parent.lossyScale : Vector3.one;
				m_localScale = new Vector3 (Div (scale.x, ps.x), Div (scale.y, ps.y), Div (scale.z, ps.z));
			}
			Engine.RefreshTree (m_gameObject);
		}
		static float Div (float a, float b) { return b == 0f ? a : a / b; }
		internal void Attach (Transform parent)
		{
			if ((object)m_parent != null) Engine.RemoveRef (m_parent.m_children, this);
			m_parent = parent;
			if (parent != null) parent.m_children.Add (this);
		}
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
		/// throws a UnityException saying the transform child is out of bounds.
		/// </summary>
		public Transform GetChild (int index) { return m_children[index]; }
		public IEnumerator GetEnumerator () { return m_children.ToArray ().GetEnumerator (); }
		/// <summary>
		/// A root transform gives 0 here, whereas Unity gives its position among the scene's root
		/// objects.
		/// </summary>
		public int GetSiblingIndex () { return m_parent == null ? 0 : m_parent.m_children.IndexOf (this); }
		public void SetSiblingIndex (int index)
		{
			// Root transforms stay where they are here, whereas Unity reorders them among the
			// scene's root objects.
			if (m_parent == null) return;
			var list = m_parent.m_children;
			Engine.RemoveRef (list, this);
			list.Insert (Mathf.Clamp (index, 0, list.Count), this);
		}
		public void SetAsLastSibling () { SetSiblingIndex (int.MaxValue); }
		public void SetAsFirstSibling () { SetSiblingIndex (0); }
		#endregion

		#region placement
		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler (value); }
		}
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4 (m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4 (value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse (m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler (value); }
		}
		public Vector3 lossyScale
		{
			get
			{
				var s = m_localScale;
				// Multiplies local scales axis by axis and ignores rotation, whereas Unity derives
				// lossyScale from the world matrix, so the two differ under a rotated parent with
				// non-uniform scale.
				for (var t = m_parent; t != null; t = t.m_parent)
					s = new Vector3 (s.x * t.m_localScale.x, s.y * t.m_localScale.y, s.z * t.m_localScale.z);
				return s;
			}
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation (value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = FromTo (Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = FromTo (Vector3.up, value); } }

		/// <summary>The shortest rotation turning direction a into direction b.</summary>
		static Quaternion FromTo (Vector3 a, Vector3 b)
		{
			a = a.normalized; b = b.normalized;
			var axis = Vector3.Cross (a, b);
			float dot = Mathf.Clamp (Vector3.Dot (a, b), -1f, 1f);
			if (axis.sqrMagnitude < 1e-12f)
			{
				if (dot > 0f) return Quaternion.identity;
				axis = Vector3.Cross (a, Mathf.Abs (a.x) < 0.9f ? Vector3.right : Vector3.up);
			}
			return Quaternion.AngleAxis (Mathf.Acos (dot) * Mathf.Rad2Deg, axis.normalized);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS (m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? m : m_parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint (Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4 (position); }
		public Vector3 TransformDirection (Vector3 direction) { return rotation * direction; }
		public Vector3 TransformVector (Vector3 vector) { return localToWorldMatrix.MultiplyVector (vector); }
		public Vector3 InverseTransformPoint (Vector3 position) { return worldToLocalMatrix.MultiplyPoint3x4 (position); }
		public Vector3 InverseTransformDirection (Vector3 direction) { return Quaternion.Inverse (rotation) * direction; }
		public Vector3 InverseTransformVector (Vector3 vector) { return worldToLocalMatrix.MultiplyVector (vector); }

		public void Rotate (Vector3 eulers) { m_localRotation = m_localRotation * Quaternion.Euler (eulers); }
		public void Rotate (Vector3 axis, float angle) { m_localRotation = m_localRotation * Quaternion.AngleAxis (angle, axis); }
		public void Rotate (Vector3 eulers, Space relativeTo) { if (relativeTo == Space.Self) Rotate (eulers); else rotation = Quaternion.Euler (eulers) * rotation; }
		#endregion

		internal virtual void CopyFrom (Transform t)
		{
			m_localPosition = t.m_localPosition;
			m_localRotation = t.m_localRotation;
			m_localScale = t.m_localScale;
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 m_anchorMin = new Vector2 (0.5f, 0.5f), m_anchorMax = new Vector2 (0.5f, 0.5f);
		Vector2 m_pivot = new Vector2 (0.5f, 0.5f), m_sizeDelta = new Vector2 (100f, 100f);

		internal RectTransform () { }

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

		Rect parentRect { get { var p = m_parent as RectTransform; return p != null ? p.rect : new Rect (0f, 0f, 0f, 0f); } }
		/// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
		Vector2 anchorReference
		{
			get
			{
				var pr = parentRect;
				float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
				float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
				return new Vector2 (pr.xMin + ax * pr.width, pr.yMin + ay * pr.height);
			}
		}
		public Rect rect
		{
			get
			{
				var pr = parentRect;
				float w = m_sizeDelta.x + (m_anchorMax.x - m_anchorMin.x) * pr.width;
				float h = m_sizeDelta.y + (m_anchorMax.y - m_anchorMin.y) * pr.height;
				return new Rect (-m_pivot.x * w, -m_pivot.y * h, w, h);
			}
		}
		public Vector2 anchoredPosition
		{
			get { var r = anchorReference; return new Vector2 (m_localPosition.x - r.x, m_localPosition.y - r.y); }
			set { var r = anchorReference; m_localPosition = new Vector3 (value.x + r.x, value.y + r.y, m_localPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { var a = anchoredPosition; return new Vector3 (a.x, a.y, m_localPosition.z); }
			set { anchoredPosition = new Vector2 (value.x, value.y); m_localPosition.z = value.z; }
		}
		public Vector2 offsetMin
		{
			get { var a = anchoredPosition; return new Vector2 (a.x - m_sizeDelta.x * m_pivot.x, a.y - m_sizeDelta.y * m_pivot.y); }
			set
			{
				var o = offsetMin;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_sizeDelta = new Vector2 (m_sizeDelta.x - dx, m_sizeDelta.y - dy);
				var a = anchoredPosition;
				anchoredPosition = new Vector2 (a.x + dx * (1f - m_pivot.x), a.y + dy * (1f - m_pivot.y));
			}
		}
		public Vector2 offsetMax
		{
			get { var a = anchoredPosition; return new Vector2 (a.x + m_sizeDelta.x * (1f - m_pivot.x), a.y + m_sizeDelta.y * (1f - m_pivot.y)); }
			set
			{
				var o = offsetMax;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_sizeDelta = new Vector2 (m_sizeDelta.x + dx, m_sizeDelta.y + dy);
				var a = anchoredPosition;
				anchoredPosition = new Vector2 (a.x + dx * m_pivot.x, a.y + dy * m_pivot.y);
			}
		}

		internal override void CopyFrom (Transform t)
		{
			base.CopyFrom (t);
			var r = t as RectTransform;
			if (r == null) return;
			m_anchorMin = r.m_anchorMin; m_anchorMax = r.m_anchorMax; m_pivot = r.m_pivot; m_sizeDelta = r.m_sizeDelta;
		}
	}
}
