/*
 * Shows a gem cost for opening a chest at one gem per ten minutes, rounded up. The cost uses the
 * time left until the stored unlock time, or the full unlock hours when no time is stored. It
 * refreshes when either value changes.
 */
using TMPro;
using UnityEngine;
using Utilities.Extensions;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Text Chest Open Gem Cost Setter")]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextChestOpenGemCostSetter : ValueSetterAttachment<TextMeshProUGUI, DateTimeVariableReference>
    {
        public const int minutesPerGem = 10;
        [SerializeField]
        private IntProviderReference _hoursToUnlock;

        protected override void Awake()
        {
            base.Awake();

            // Also refreshes on changes to the unlock hours, besides the date value the base class
            // watches.
            _hoursToUnlock.AddValueChangedListener(OnValueChanged, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _hoursToUnlock.RemoveValueChangedListener(OnValueChanged);
        }

        protected override void OnValueChanged()
        {
            // The minimum date means no unlock time has been stored.
            if (_value.value != System.DateTime.MinValue)
            {
                // 25 minutes left gives 2.5, rounded up to 3 gems; a time already past gives zero
                // or less.
                _attachedComponent.text = Mathf.CeilToInt((float)(_value.value - System.DateTime.UtcNow).TotalMinutes / minutesPerGem).ToString();
            }
            else
            {
                // Computed in integers before the cast: 3 hours gives 180 / 10 = 18 gems.
                _attachedComponent.text = Mathf.CeilToInt((float)(_hoursToUnlock.value * 60 / minutesPerGem)).ToString();
            }
        }
    }
}
