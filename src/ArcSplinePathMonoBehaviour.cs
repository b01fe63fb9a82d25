/// <summary>
/// Component form of ArcSplinePath, pairing it with ArcSplinePathPoint through PathMonoBehaviour.
/// </summary>
public class ArcSplinePathMonoBehaviour : PathMonoBehaviour<ArcSplinePath, ArcSplinePathPoint>
{

}
