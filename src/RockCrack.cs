using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One crack of a Rock: a notch cut down from the top edge of the side wall and a matching notch
/// cut into the top cap, joined by the crack's wall surface. Rock cuts both shapes out with
/// Clipper, then fills in the vertex indices and positions the cuts produced.
/// </summary>
public class RockCrack
{
	/// <summary>
	/// Cut outline in the unrolled side plane (x = distance along the perimeter, y = height). It
	/// starts at the right rim point, runs down to the tip and back up to the left rim point, and
	/// closes above the top edge so the cut opens the wall.
	/// </summary>
	public List< Vector2 > sideVertices;
	/// <summary>
	/// Cut outline in the top cap plane: the right rim point, the inner point depth in from the
	/// outline, the left rim point. Rim points sit just outside the outline.
	/// </summary>
	public List< Vector2 > topVertices;

	public List< int > sideVertexIndices, topVertexIndices;
	public List< Vector3 > createdSideVertices, createdTopVertices;

	public RockCrack( float width, float crackHeight, float depth, float centerDistance, float perimeterDistance,
			float rockHeight, RockHorizontalSubdivision[] horizontal )
	{
		var halfWidth = width * 0.5f;
		var left = Mathf.Max( centerDistance - halfWidth, 0f );
		var right = Mathf.Min( centerDistance + halfWidth, perimeterDistance );

		sideVertices = new List< Vector2 >( 5 )
		{
			new Vector2( right, rockHeight ),
			new Vector2( centerDistance, rockHeight - crackHeight ),
			new Vector2( left, rockHeight ),
			new Vector2( left, rockHeight + width ),
			new Vector2( right, rockHeight + width )
		};

		// The normals point inward, the way Rock indents the perimeter.
		var margin = width * 0.01f;
		Vector2 position, normal;
		topVertices = new List< Vector2 >( 3 );
		GetOutlinePoint( horizontal, right, out position, out normal );
		topVertices.Add( position - normal * margin );
		GetOutlinePoint( horizontal, centerDistance, out position, out normal );
		topVertices.Add( position + normal * depth );
		GetOutlinePoint( horizontal, left, out position, out normal );
		topVertices.Add( position - normal * margin );
	}

	/// <summary>
	/// The crack wall: a strip joining the side cut to the top cut, which share their first and
	/// last points. Each polyline advances in step with the fraction of its length walked.
	/// </summary>
	public Mesh CreateMesh()
	{
		var mesh = new Mesh();
		if( createdSideVertices == null || createdTopVertices == null ||
				createdSideVertices.Count == 0 || createdTopVertices.Count == 0 )
		{
			return mesh;
		}

		var side = createdSideVertices;
		var top = createdTopVertices;
		var sideFractions = GetLengthFractions( side );
		var topFractions = GetLengthFractions( top );

		var vertices = new List< Vector3 >( side.Count + top.Count );
		vertices.AddRange( side );
		vertices.AddRange( top );

		var triangles = new List< int >();
		int i = 0, j = 0;
		while( i < side.Count - 1 || j < top.Count - 1 )
		{
			if( j >= top.Count - 1 || ( i < side.Count - 1 && sideFractions[ i + 1 ] <= topFractions[ j + 1 ] ) )
			{
				triangles.Add( i );
				triangles.Add( i + 1 );
				triangles.Add( side.Count + j );
				i++;
			}
			else
			{
				triangles.Add( i );
				triangles.Add( side.Count + j + 1 );
				triangles.Add( side.Count + j );
				j++;
			}
		}

		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		return mesh;
	}

	/// <summary>
	/// Position and normal of the outline at a distance along the perimeter, blended between the
	/// two subdivisions around it.
	/// </summary>
	protected static void GetOutlinePoint( RockHorizontalSubdivision[] horizontal, float distance,
			out Vector2 position, out Vector2 normal )
	{
		var next = 1;
		while( next < horizontal.Length - 1 && horizontal[ next ].x < distance )
		{
			next++;
		}

		var previousSubdivision = horizontal[ next - 1 ];
		var nextSubdivision = horizontal[ next ];
		var lerp = Mathf.InverseLerp( previousSubdivision.x, nextSubdivision.x, distance );
		position = Vector2.Lerp( previousSubdivision.position, nextSubdivision.position, lerp );
		normal = ( ( Vector2 )Vector3.Slerp( previousSubdivision.normal, nextSubdivision.normal, lerp ) ).normalized;
	}

	protected static float[] GetLengthFractions( List< Vector3 > points )
	{
		var fractions = new float[ points.Count ];
		var length = 0f;
		for( int i = 1; i < points.Count; i++ )
		{
			length += Vector3.Distance( points[ i - 1 ], points[ i ] );
			fractions[ i ] = length;
		}

		for( int i = 1; i < points.Count; i++ )
		{
			fractions[ i ] = length > 0f ? fractions[ i ] / length : ( float )i / ( points.Count - 1 );
		}

		return fractions;
	}
}
