/// <summary>
/// Collider a level sector component builds: Surface a polygon over the whole mesh, Edge an edge
/// along its top two vertices. Walls take the edge collider.
/// </summary>
public enum SceneLevelSectorComponentCollisionType
{
	Surface,
	Edge,
	Wall = Edge
}
