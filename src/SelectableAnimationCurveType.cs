/// <summary>
/// How a SelectableAnimationCurve's curve was set: by hand, as a constant, or as a line.
/// </summary>
public enum SelectableAnimationCurveType
{
	Custom,
	Constant,
	Linear
}
