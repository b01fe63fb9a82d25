/*
 * Drives an Image's fill amount from a float's position between a minimum and a maximum,
 * recalculating when any of the three providers changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Graphic Fill Amount Float")]
    public class ImageFillAmountFloatAttachment : MonoBehaviour
    {
        [SerializeField] private FloatProviderReference _value;
        [SerializeField] private FloatProviderReference _minValue;
        [SerializeField] private FloatProviderReference _maxValue;

        private Image _image;

        protected void Awake()
        {
            // The Image must be on the same GameObject; it is fetched once here.
            _image = GetComponent<Image>();
            _value.AddValueChangedListener(OnValueChanged, true);
            _minValue.AddValueChangedListener(OnValueChanged, true);
            _maxValue.AddValueChangedListener(OnValueChanged, true);
        }

        protected void OnDestroy()
        {
            _value.RemoveValueChangedListener(OnValueChanged);
            _minValue.RemoveValueChangedListener(OnValueChanged);
            _maxValue.RemoveValueChangedListener(OnValueChanged);
        }

        protected void OnValueChanged()
        {
            // Linear normalization: value 30 with min 10 and max 50 gives (30 - 10) / (50 - 10) =
            // 0.5.
            _image.fillAmount = (_value.value - _minValue.value) / (_maxValue.value - _minValue.value);
        }
    }
}
