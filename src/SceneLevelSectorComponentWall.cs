/*
 * Sector wall piece that requires an EdgeCollider2D.
 */
using UnityEngine;

[RequireComponent(typeof(EdgeCollider2D))]
public class SceneLevelSectorComponentWall : SceneLevelSectorComponent
{
}
