/// <summary>
/// Edge of a triangle: Side0 runs point0 to point1, Side1 point1 to point2, Side2 point2 to point0.
/// </summary>
public enum Triangle2DIntersectionSide
{
	Side0,
	Side1,
	Side2
}
