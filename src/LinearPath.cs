/*
 * Path whose points are joined by straight lines, built on the generic Path.
 */
using System;

public class LinearPath<T> : Path<T> where T : LinearPathPoint<T>, new()
{

}

[Serializable]
public class LinearPath : LinearPath<LinearPathPoint>
{
}
