/*
 * Six choices of byte statistic: current or peak average, overall or per delivery.
 */
namespace UI
{
    public enum AverageBytesTextType
    {
        AverageSentBytes,
        AverageSentReliableSequencedBytes,
        AverageSentUnreliableBytes,
        MaxAverageBytes,
        MaxAverageReliableSequencedBytes,
        MaxAverageUnreliableBytes
    }
}
