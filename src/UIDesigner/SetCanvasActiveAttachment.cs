/*
 * Shows or hides the attached Canvas by enabling the component, leaving the GameObject active. It
 * is driven by a bool provider and applied once at the end of the first frame.
 */
using System.Collections;
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Set Canvas Active")]
	[RequireComponent(typeof(Canvas))]
	public class SetCanvasActiveAttachment : MonoBehaviour
	{
		[SerializeField] private BoolProviderReference _value;
		[SerializeField] private bool _inverse;
		
		private Canvas _attachedComponent;

		protected void Awake()
		{
			_attachedComponent = GetComponent<Canvas>();
			_value.AddValueChangedListener(OnValueChanged, false);
		}

		protected void Start()
		{
			CoroutineHelper.StartCoroutineOnInstance(OnValueChangedAtEndOfFrame());
		}

		protected void OnDestroy()
		{
			_value.RemoveValueChangedListener(OnValueChanged);
		}

		protected void OnValueChanged()
		{
			// Enabled when the value is true, unless _inverse flips it.
			_attachedComponent.enabled = _value.value == !_inverse;
		}

		protected IEnumerator OnValueChangedAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			OnValueChanged();
		}
	}
}
