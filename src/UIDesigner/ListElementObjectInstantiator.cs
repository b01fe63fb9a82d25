/*
 * Instantiates list elements and hands each one its position plus a snapshot of the extra int
 * providers' current values.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/List Element Instantiator")]
	public class ListElementObjectInstantiator : ObjectInstantiatorAttachment<ListElement>
	{
		[SerializeField] private IntProviderReference[] _extraIndexProviders;
		private int[] _extraIndices;

		protected override void Awake()
		{
			// The buffer is sized before base.Awake and reused for every created element.
			_extraIndices = new int[_extraIndexProviders.Length];
			base.Awake();
		}

		protected override void OnObjectCreated(ListElement createdObject, int index)
		{
			for (int i = 0; i < _extraIndices.Length; i++)
			{
				_extraIndices[i] = _extraIndexProviders[i].value;
			}

			createdObject.Initialize(index, _extraIndices);
		}
	}
}
