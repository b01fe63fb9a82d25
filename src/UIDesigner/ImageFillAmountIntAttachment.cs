/*
 * Int counterpart of the float fill attachment: maps an int's position between a minimum and a
 * maximum onto the attached Image's fill amount.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Graphic Fill Amount Int")]
    public class ImageFillAmountIntAttachment : MonoBehaviour
    {
        [SerializeField] private IntProviderReference _value;
        [SerializeField] private IntProviderReference _minValue;
        [SerializeField] private IntProviderReference _maxValue;

        private Image _image;

        protected void Awake()
        {
            // The Image is fetched once from the same GameObject.
            _image = GetComponent<Image>();
            _value.AddValueChangedListener(OnValueChanged, false);
            _minValue.AddValueChangedListener(OnValueChanged, false);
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
            // Both differences are cast to float before dividing; value 3, min 0, max 4 gives
            // 0.75, whereas integer division would give 0.
            _image.fillAmount = (float)(_value.value - _minValue.value) / (float)(_maxValue.value - _minValue.value);
        }
    }
}
