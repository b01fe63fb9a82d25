/*
 * Two ways to merge several bool results: all true, or any true.
 */
namespace UIDesigner
{
	public enum BoolCombinationType
	{
		And,
		Or
	}
}
