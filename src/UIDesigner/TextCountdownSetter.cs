/*
 * Rewrites a TextMeshPro text with the time left until a DateTime variable. It redraws only when
 * the seconds part of that remaining time changes. Fields are zero-padded and joined by colons.
 * The precision setting adds day, hour and minute fields ahead of the seconds, and an optional
 * localized format string wraps the result.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
	/// <summary>
	/// A component that sets a text's value to the remaining time based on a DateTime.
	/// </summary>
	[AddComponentMenu("UI Designer/Attachments/Text Countdown Setter")]
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TextCountdownSetter : ValueSetterAttachment<TextMeshProUGUI, DateTimeVariableReference>
	{
		[SerializeField]
		private CountdownPrecision precision;

		[SerializeField]
		private LocalizedString _formatString;

		/// <summary>
		/// Reused on every redraw so that no new builder is allocated each time.
		/// </summary>
		private StringBuilder _builder;
		private int _previousSeconds;
		
		protected override void Awake()
		{
			base.Awake();

			_builder = new StringBuilder(8);
		}

		protected void Update()
		{
			// After the target time passes, remaining is negative, and AddTime shows the fields as
			// 00.
			var remaining = _value.value - DateTime.UtcNow;

			// Let's make sure we're not going to update the text when it doesn't need it
			if (remaining.Seconds == _previousSeconds)
			{
				return;
			}
			_previousSeconds = remaining.Seconds;

			_builder.Length = 0;

			// Each field is added only when precision is at or above that field's level.
			if (precision >= CountdownPrecision.Day)
			{
				AddTime(remaining.Days);
				_builder.Append(':');
			}

			if (precision >= CountdownPrecision.Hour)
			{
				AddTime(remaining.Hours);
				_builder.Append(':');
			}

			if (precision >= CountdownPrecision.Minute)
			{
				AddTime(remaining.Minutes);
				_builder.Append(':');
			}

			AddTime(remaining.Seconds);

			if (!string.IsNullOrEmpty(_formatString.text))
			{
				_attachedComponent.text = string.Format(_formatString.text, _builder.ToString());
				return;
			}

			_attachedComponent.text = _builder.ToString();
		}

		protected void AddTime(int t)
		{
			// Padding happens before clamping. For example, 7 gives "07", 42 gives "42", and -3
			// passes the check and then clamps to 0, giving "00".
			if (t < 10)
			{
				_builder.Append('0');
			}

			_builder.Append(Mathf.Max(t, 0));
		}

		/// <summary>
		/// Change notifications are ignored, because Update polls the variable every frame.
		/// </summary>
		protected override void OnValueChanged()
		{
		}
	}
}
