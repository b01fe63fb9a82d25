/*
 * Writes a float provider's value as text into a TextMeshPro label, rounded to a set number of
 * decimals and optionally wrapped in a localized format string.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Text Float Setter")]
	[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
	public class TextFloatSetter : MonoBehaviour
	{
		[SerializeField] private FloatProviderReference _floatProvider;
		[SerializeField, Range(0, 5)] private int _decimalPlaces;
		[SerializeField] private LocalizedString _formatString;
		
		private TMPro.TextMeshProUGUI _attachedComponent;
		private string _decimalFormat;

		protected void Awake()
		{
			_attachedComponent = GetComponent<TMPro.TextMeshProUGUI>();

			// 0 gives "{0:0}", rounding to a whole number; 2 gives "{0:0.##}", so 3.456 shows as
			// 3.46 and 3.5 as 3.5.
			if (_decimalPlaces == 0)
			{
				_decimalFormat = "{0:0}";
			}
			else
			{
				_decimalFormat = "{0:0.";
				
				for (int i = 0; i < _decimalPlaces; i++)
				{
					_decimalFormat += "#";
				}

				_decimalFormat += "}";
			}
			
			_floatProvider.AddValueChangedListener(OnValueChanged, true);
		}

		protected void OnDestroy()
		{
			_floatProvider.RemoveValueChangedListener(OnValueChanged);
		}

		protected void OnValueChanged()
		{
			string value = string.Format(_decimalFormat, _floatProvider.value);

			// The formatted number replaces {0} in the localized text.
			if (!string.IsNullOrEmpty(_formatString.text))
			{
				_attachedComponent.text = string.Format(_formatString.text, value);
			}
			else
			{
				_attachedComponent.text = value;
			}
		}
	}
}
