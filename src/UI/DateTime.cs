/*
 * A text attachment that writes a clock or countdown as colon-separated two-digit fields,
 * optionally after a prefix. Precision adds the day, hour and minute fields in front of the
 * seconds, each one when precision is at or above that level. Both UpdateTime overloads rebuild
 * the text in a reused StringBuilder, and only when the seconds value differs from the previous
 * call, so calling them every frame is cheap.
 */
using System;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DateTime : TextAttachment
    {
        public DateTimePrecision precision;

        protected StringBuilder _builder;
        /// <summary>
        /// Starts at 0, so a first call whose seconds value is 0 is skipped until the seconds
        /// change.
        /// </summary>
        protected int _previousSeconds;
        protected string _prefix;


        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
            {
                return;
            }

            // Created only in play mode, so UpdateTime requires Awake to have run in play mode.
            _builder = new StringBuilder(8);
        }

        public void UpdateTime(System.DateTime dt)
        {
            // Only the seconds field is compared; a call with the same seconds value as the
            // previous call leaves the text unchanged.
            if (dt.Second == _previousSeconds)
            {
                return;
            }
            _previousSeconds = dt.Second;

            _builder.Length = 0;

            if (!string.IsNullOrEmpty(_prefix))
            {
                _builder.Append(_prefix);
            }

            // If precision is at or above Hours and Minutes but below Days, a time of 9:05:03 is
            // written as 09:05:03.
            if (precision >= DateTimePrecision.Days)
            {
                AddTime(dt.Day);
                _builder.Append(':');
            }
            if (precision >= DateTimePrecision.Hours)
            {
                AddTime(dt.Hour);
                _builder.Append(':');
            }
            if (precision >= DateTimePrecision.Minutes)
            {
                AddTime(dt.Minute);
                _builder.Append(':');
            }
            AddTime(dt.Second);
            text = _builder.ToString();
        }
        public void UpdateTime(TimeSpan ts)
        {
            if (ts.Seconds == _previousSeconds)
            {
                return;
            }
            _previousSeconds = ts.Seconds;

            _builder.Length = 0;

            if (!string.IsNullOrEmpty(_prefix))
            {
                _builder.Append(_prefix);
            }

            if (precision >= DateTimePrecision.Days)
            {
                // ts.Days is the whole-day count and can take more than two digits; the other
                // TimeSpan components are remainders within their unit.
                AddTime(ts.Days);
                _builder.Append(':');
            }
            if (precision >= DateTimePrecision.Hours)
            {
                AddTime(ts.Hours);
                _builder.Append(':');
            }
            if (precision >= DateTimePrecision.Minutes)
            {
                AddTime(ts.Minutes);
                _builder.Append(':');
            }
            AddTime(ts.Seconds);
            text = _builder.ToString();
        }

        public void SetPrefix(string p)
        {
            _prefix = p;
        }

        protected void AddTime(int t)
        {
            // Values under 10 get a leading zero, e.g. 7 becomes 07; because of the Max, a
            // negative value such as -3 prints as 00.
            if (t < 10)
            {
                _builder.Append('0');
            }
            _builder.Append(Mathf.Max(t, 0));
        }
    }
}
