/*
 * The six relations an int comparison can test between two values.
 */
namespace UIDesigner
{
	public enum IntComparisonType
	{
		NotEqual,
		Equal,
		LessThan,
		GreaterThan,
		LessThanOrEqualTo,
		GreaterThanOrEqualTo
	}
}
