/*
 * Sector surface piece that requires a PolygonCollider2D.
 */
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
public class SceneLevelSectorComponentSurface : SceneLevelSectorComponent
{
}
