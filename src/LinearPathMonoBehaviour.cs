/// <summary>
/// Component form of LinearPath, pairing it with LinearPathPoint through PathMonoBehaviour.
/// </summary>
public class LinearPathMonoBehaviour : PathMonoBehaviour<LinearPath, LinearPathPoint>
{
}
