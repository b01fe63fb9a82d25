// Stand-in for the engine's UnityEngine.UI: graphics hold what is set (nothing is drawn or laid out);
// the controls' events are real: a button click, a toggle's isOn and a slider's value invoke the
// listeners. A click is OnPointerClick(new PointerEventData(EventSystem.current)) or onClick.Invoke().
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color _color = Color.white;

		public virtual Color color { get { return _color; } set { _color = value; } }
		public virtual Material material { get; set; }
	}

	public class Image : Graphic
	{
		float _fillAmount = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01 (value); } }
	}

	public class Text : Graphic
	{
		string _text = "";

		public virtual string text { get { return _text; } set { _text = value ?? ""; } }
		public FontStyle fontStyle { get; set; }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Image image { get; set; }
		public SpriteState spriteState { get; set; }

		/// <summary>
		/// Only this component's own flag counts in this stub, unlike Unity, which also returns
		/// false when an enclosing CanvasGroup disallows interaction.
		/// </summary>
		public virtual bool IsInteractable () { return m_Interactable; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent ();

		public ButtonClickedEvent onClick { get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent ()); } set { m_OnClick = value; } }

		public virtual void OnPointerClick (PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive () && IsInteractable ()) onClick.Invoke ();
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent ();

		[SerializeField] bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (onValueChanged != null) onValueChanged.Invoke (value);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent ();

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set (m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set (m_Value); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent ()); } set { m_OnValueChanged = value; } }

		public virtual float value { get { return m_Value; } set { Set (value); } }

		void Set (float input)
		{
			// The value is only clamped in this stub, unlike Unity, whose Slider also rounds it
			// when its wholeNumbers setting is on.
			float clamped = Mathf.Clamp (input, m_MinValue, m_MaxValue);
			if (m_Value == clamped) return;
			m_Value = clamped;
			onValueChanged.Invoke (clamped);
		}
	}

	public class InputField : Selectable
	{
		string _text = "";

		/// <summary>
		/// Setting the text raises no change event and applies no validation or character limit in
		/// this stub, unlike Unity's InputField, which does both.
		/// </summary>
		public string text { get { return _text; } set { _text = value ?? ""; } }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public bool vertical { get; set; } = true;
		public float horizontalNormalizedPosition { get; set; }
	}

	public interface IMeshModifier
	{
		void ModifyMesh (VertexHelper verts);
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public abstract void ModifyMesh (VertexHelper vh);
	}

	public class VertexHelper
	{
		readonly List<UIVertex> _vertices = new List<UIVertex> ();

		public int currentVertCount { get { return _vertices.Count; } }

		public void AddVert (UIVertex v) { _vertices.Add (v); }
		public void PopulateUIVertex (ref UIVertex vertex, int i) { vertex = _vertices[i]; }
		public void SetUIVertex (UIVertex vertex, int i) { _vertices[i] = vertex; }
	}
}
