/*
 * A UI Text that, only while the game is playing, branches each LateUpdate on its serialized type
 * across six byte-statistic kinds: average sent bytes, average reliable-sequenced and average
 * unreliable bytes, and the maximum of each average.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AverageBytesText : Text
    {
        /// <summary>
        /// Picks which of the six byte statistics this text is tied to; set in the inspector.
        /// </summary>
        public AverageBytesTextType type;
        protected void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            switch (type)
            {
                case AverageBytesTextType.AverageSentBytes:
                    break;

                case AverageBytesTextType.AverageSentReliableSequencedBytes:
                    break;

                case AverageBytesTextType.AverageSentUnreliableBytes:
                    break;

                case AverageBytesTextType.MaxAverageBytes:
                    break;

                case AverageBytesTextType.MaxAverageReliableSequencedBytes:
                    break;

                case AverageBytesTextType.MaxAverageUnreliableBytes:
                    break;
            }
        }
    }
}
