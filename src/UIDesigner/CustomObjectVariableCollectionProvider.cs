using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Provides a custom object as a variable collection by using a custom object variable as a context.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Variable Collection/Custom Object")]
	public class CustomObjectVariableCollectionProvider : VariableCollectionProvider
	{
		public CustomObjectVariableReference variableReference;

		/// <summary>
		/// The referenced custom object is exposed as a variable collection.
		/// </summary>
		public override VariableCollection value
		{
			get
			{
				return variableReference.value;
			}
		}

		protected void Awake()
		{
			// Notifies its own listeners whenever the referenced variable changes.
			variableReference.AddValueChangeListener(OnValueChanged);
		}

		protected void OnDestroy()
		{
			variableReference.RemoveValueChangeListener(OnValueChanged);
		}
	}
}
