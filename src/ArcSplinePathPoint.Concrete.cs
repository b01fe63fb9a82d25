/*
 * Closes the generic ArcSplinePathPoint over itself so it can be serialized and used.
 */
using System;

[Serializable]
public class ArcSplinePathPoint : ArcSplinePathPoint<ArcSplinePathPoint>
{
}
