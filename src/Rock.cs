/*
 * Builds a procedural rock mesh from a closed 2D path, extruded along negative z into stacked
 * layers. The side is laid out flat as a grid whose x is distance along the perimeter and whose y
 * is height; crack outlines are cut out of that grid and out of the top outline with Clipper, and
 * the results are triangulated and lifted back into 3D. Refresh runs everything under the
 * component's seed. It builds the side before the top, because the top reuses the side's top-edge
 * vertices and each crack's side vertices. It merges top, side and crack meshes into three
 * submeshes, then fits the PolygonCollider2D to the rock's cross-section at collisionHeight.
 * Clipper works on integer coordinates scaled by 1000, and the same integer points key the
 * dictionaries that share vertex indices between clipping results and mesh arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using Utilities.Extensions;

/**
 * @brief 3D face-only rock object construction.
 */

[RequireComponent( typeof( PolygonCollider2D ) )]
public class Rock : LinearPathMonoBehaviour
{
	/// <summary>
	/// Clipper and the vertex dictionaries work in integer units of 0.001; this constant and its
	/// reciprocal convert both ways, so 1.2346 becomes 1235 and comes back as 1.235.
	/// </summary>
	public const float vector2ToIntVector2Ratio = 1000f;
	public const float intVector2ToVector2Ratio = 0.001f;

	/// <summary>
	/// End layers of the extrusion. The top one's rotation and scale also transform the cap, and
	/// its perimeterPointHeightRange drives each column's topHeightOffset.
	/// </summary>
	public RockSubdivisionConfiguration	topConfiguration, bottomConfiguration;
	/// <summary>
	/// Intermediate layers, spaced evenly between the bottom at y 0 and the top at height; an empty
	/// list leaves only the two end layers.
	/// </summary>
	public List< RockSubdivisionConfiguration >	subdivisions;
	/// <summary>
	/// height is the extrusion depth, built along negative z; collisionHeight is the depth at which
	/// the collider outline is sampled, clamped to 0..height.
	/// </summary>
	public float		height, collisionHeight;
	[Range( 0, 1000 )]
	public int			randomSeed;
	/// <summary>
	/// Ranges sampled once per crack; crackHeightPercentage is a fraction of height, and
	/// crackWidth.max also sets the spacing between candidate crack slots.
	/// </summary>
	public FloatRange	crackWidth, crackHeightPercentage, crackDepth;
	/// <summary>
	/// Chance that a candidate slot gets a crack, compared against one Random.value per slot.
	/// </summary>
	[Range( 0, 1 )]
	public float		crackDensity;

	/// <summary>
	/// Returns without doing anything when either a MeshFilter or a MeshRenderer is missing, so
	/// neither the mesh nor the collider is touched.
	/// </summary>
	public void Refresh()
	{
		var meshFilter = GetComponent< MeshFilter >();
		if( meshFilter == null )
		{
			return;
		}
		if( GetComponent< MeshRenderer >() == null )
		{
			return;
		}

		// The global random state is saved and restored around the build, so the same seed and
		// settings reproduce the same rock, and other users of UnityEngine.Random keep their
		// sequence. The number and order of Random calls below shape the output: reordering them
		// changes the rock for every seed.
		var previousRandomState = Random.state;
		Random.InitState( randomSeed );

		// One Clipper instance is shared by the side, top and crack-index passes; each pass clears
		// it after executing.
		var clipper = new ClipperLib.Clipper();

		// Filled by GetPerimeterDistance with each point's start position along the perimeter as a
		// 0..1 fraction.
		var normalizedPerimeterValues = new float[ path.points ];
		var perimeterDistance = GetPerimeterDistance( normalizedPerimeterValues );

		var horizontalSubdivisions = GetHorizontalSubdivisions( normalizedPerimeterValues, perimeterDistance );
		var verticalSubdivisions = GetVerticalSubdivisions();

		// Slots are 1.5 maximum widths apart and one slot is dropped: a perimeter of 10 with
		// crackWidth.max 2 gives spacing 3, floor(10 / 3) - 1 = 2 slots, centred at 1.5 and 4.5. A
		// zero or negative max width yields no cracks.
		var crackSpacing = crackWidth.max * 1.5f;
		var crackCount = crackSpacing > 0 ? Mathf.Max( Mathf.FloorToInt( perimeterDistance / crackSpacing ) - 1, 0 ) : 0;
		var cracks = new List< RockCrack >( crackCount );
		for( int i = 0; i < crackCount; i++ )
		{
			// Each slot draws one Random.value to decide, and a kept slot draws three more for
			// width, height and depth.
			if( Random.value <= crackDensity )
			{
				var local = crackSpacing * 0.5f + i * crackSpacing;
				cracks.Add( new RockCrack( crackWidth.Lerp( Random.value ),
					crackHeightPercentage.Lerp( Random.value ) * height,
					crackDepth.Lerp( Random.value ), local, perimeterDistance, height, horizontalSubdivisions ) );
			}
		}

		// Every horizontal subdivision, including the closing duplicate of point 0, gets a random
		// top offset of 80% of the top configuration's height range;
		// GetVertexPositionForClippingPoint adds the other 20% per vertex.
		for( int i = 0; i < horizontalSubdivisions.Length; i++ )
		{
			horizontalSubdivisions[ i ].topHeightOffset = topConfiguration.perimeterPointHeightRange.Lerp( Random.value ) * 0.8f;
		}

		// Filled by CreateSideMesh with the 3D position of each path point's top-edge wall vertex,
		// keyed by path point index, and read by CreateTopMesh so the cap meets the walls.
		var topVertices = new Dictionary< int, Vector3 >();
		var sideMesh = CreateSideMesh( horizontalSubdivisions, verticalSubdivisions, cracks, clipper, topVertices, perimeterDistance );
		var topMesh = CreateTopMesh( cracks, clipper, topVertices );

		var topMeshCombineInstance = new CombineInstance
		{
			mesh = topMesh,
			transform = Matrix4x4.identity
		};
		var sideMeshCombineInstance = new CombineInstance
		{
			mesh = sideMesh,
			transform = Matrix4x4.identity
		};

		var cracksMesh = new Mesh();
		var cracksMeshCombineInstances = new CombineInstance[ cracks.Count ];
		for( int i = 0; i < cracksMeshCombineInstances.Length; i++ )
		{
			cracksMeshCombineInstances[ i ] = new CombineInstance
			{
				mesh = cracks[ i ].CreateMesh(),
				transform = Matrix4x4.identity
			};
		}
		// All crack meshes merge into a single submesh, and normals are recalculated once over the
		// merged result.
		cracksMesh.CombineMeshes( cracksMeshCombineInstances, true, false );
		cracksMesh.RecalculateNormals();
		var cracksMeshCombineInstance = new CombineInstance
		{
			mesh = cracksMesh,
			transform = Matrix4x4.identity
		};

		var finalMesh = new Mesh();
		var combineInstances = new CombineInstance[]
		{
			topMeshCombineInstance,
			sideMeshCombineInstance,
			cracksMeshCombineInstance
		};
		// mergeSubMeshes is false, so top, side and cracks stay separate submeshes in this order;
		// the side is submesh 1, which is why GetPerimeterUVScaleValue reads material slot 1.
		finalMesh.CombineMeshes( combineInstances, false, false );
		finalMesh.RecalculateBounds();
		meshFilter.sharedMesh = finalMesh;

		// The collider is derived from the layer transforms only, not from the randomised mesh
		// vertices.
		UpdateCollision( verticalSubdivisions );

		Random.state = previousRandomState;
	}

	/// <summary>
	/// Sets the 2D collider to the path outline transformed as the walls are at collisionHeight: it
	/// finds the two vertical layers around that height, blends their rotation and scale the same
	/// way GetVertexPositionForClippingPoint does, and applies the result to each path point. The
	/// random indent and height offsets of the real vertices are not included.
	/// </summary>
	protected void UpdateCollision( RockVerticalSubdivision[] verticalSubdivisions )
	{
		var clampedColliderHeight = Mathf.Clamp( collisionHeight, 0, height );
		var lastVerticalSubdivisionIndex = -1;
		// The search starts at 1 and stops before the top layer, so a height above every interior
		// layer, or no interior layers at all, falls back to the top layer; the index is at least
		// 1, so index - 1 is valid. With layers at 0, 1, 2, 3, 4 and a height of 2.5, index 3 is
		// chosen and lerp is 0.5.
		for( int i = 1; i < verticalSubdivisions.Length - 1; i++ )
		{
			if( verticalSubdivisions[ i ].y > clampedColliderHeight )
			{
				lastVerticalSubdivisionIndex = i;
				break;
			}
		}

		if( lastVerticalSubdivisionIndex < 0 )
		{
			lastVerticalSubdivisionIndex = verticalSubdivisions.Length - 1;
		}

		var bottomVerticalSubdivision = verticalSubdivisions[ lastVerticalSubdivisionIndex - 1 ];
		var topVerticalSubdivision = verticalSubdivisions[ lastVerticalSubdivisionIndex ];

		var lerp = ( clampedColliderHeight - bottomVerticalSubdivision.y ) / ( topVerticalSubdivision.y - bottomVerticalSubdivision.y );

		var bottomConfiguration = bottomVerticalSubdivision.configuration;
		var topConfiguration = topVerticalSubdivision.configuration;

		var rotation = Quaternion.Lerp(
				Quaternion.Euler( bottomConfiguration.rotation ),
				Quaternion.Euler( topConfiguration.rotation ),
				lerp ) *
				Quaternion.Lerp( bottomVerticalSubdivision.additionalRotation, topVerticalSubdivision.additionalRotation, lerp );

		var scale = Mathf.Lerp( bottomConfiguration.scale, topConfiguration.scale, lerp ) *
				Mathf.Lerp( bottomVerticalSubdivision.additionalScale, topVerticalSubdivision.additionalScale, lerp );

		// z scale is 1, so only the outline is scaled. Each point sits at -clampedColliderHeight
		// before rotation, so a tilted layer shifts the outline, and the resulting z is dropped by
		// the Vector2 assignment.
		var matrix = Matrix4x4.TRS( Vector3.zero, rotation, new Vector3( scale, scale, 1 ) );

		var localPositions = new Vector2[ path.points ];
		for( int i = 0; i < localPositions.Length; i++ )
		{
			localPositions[ i ] = matrix.MultiplyPoint(
					new Vector3( path[ i ].localPosition.x, path[ i ].localPosition.y, -clampedColliderHeight ) );
		}
		GetComponent< PolygonCollider2D >().points = localPositions;
	}

	/// <summary>
	/// Creates one entry per path point plus a closing entry. Each holds the point's distance along
	/// the perimeter, which is its x on the unrolled side, its local position, and the averaged
	/// normal used to push wall vertices in or out.
	/// </summary>
	protected RockHorizontalSubdivision[] GetHorizontalSubdivisions( float[] normalizedPerimeterValues, float perimeterDistance )
	{
		var horizontalSubdivisions = new RockHorizontalSubdivision[ path.points + 1 ];
		for( int i = 0; i < normalizedPerimeterValues.Length; i++ )
		{
			Vector2
				currentPosition = path[ i ].localPosition,
				previousPosition = path[ i ].previousPoint.localPosition,
				nextPosition = path[ i ].nextPoint.localPosition;

			// Perpendiculars of the edges entering and leaving the point; Slerp at 0.5 gives the
			// direction halfway between them and the negation flips it. Slerp runs on Vector3, so
			// z is dropped again on assignment.
			var previousNormal = ( currentPosition - previousPosition ).normalized.Perpendicular();
			var nextNormal = ( nextPosition - currentPosition ).normalized.Perpendicular();
			Vector2 averageNormal = -Vector3.Slerp( previousNormal, nextNormal, 0.5f );

			horizontalSubdivisions[ i ] = new RockHorizontalSubdivision(
					normalizedPerimeterValues[ i ] * perimeterDistance, currentPosition, averageNormal );
		}

		// A little bit of extra geometry for closing the space between the last and first subdivisions
		horizontalSubdivisions[ horizontalSubdivisions.Length - 1 ] = new RockHorizontalSubdivision( perimeterDistance,
				path[ 0 ].localPosition, horizontalSubdivisions[ 0 ].normal );

		return horizontalSubdivisions;
	}

	/// <summary>
	/// Builds subdivisions.Count + 2 layers: bottom at y 0, top at height, and each configured
	/// layer between them at even spacing. Height 4 with three configured layers gives ys 0, 1, 2,
	/// 3, 4.
	/// </summary>
	protected RockVerticalSubdivision[] GetVerticalSubdivisions()
	{
		var verticalSubdivisions = new RockVerticalSubdivision[ subdivisions.Count + 2 ];
		var subdivisionHeight = height / ( verticalSubdivisions.Length - 1 );

		verticalSubdivisions[ 0 ] = new RockVerticalSubdivision( 0, bottomConfiguration, Quaternion.identity, 1 );
		verticalSubdivisions[ verticalSubdivisions.Length - 1 ] = new RockVerticalSubdivision( height, topConfiguration, Quaternion.identity, 1 );

		for( int i = 0; i < subdivisions.Count; i++ )
		{
			var subdivisionHeightFromGround = subdivisionHeight * ( i + 1 );
			var lerp = subdivisionHeightFromGround / height;
			// Interior layers carry the bottom-to-top blend of rotation and scale as their
			// additional values, applied on top of their own configuration's rotation and scale;
			// the end layers carry identity and 1.
			verticalSubdivisions[ i + 1 ] = new RockVerticalSubdivision( subdivisionHeightFromGround, subdivisions[ i ],
					Quaternion.Lerp(
							Quaternion.Euler( bottomConfiguration.rotation ),
							Quaternion.Euler( topConfiguration.rotation ),
							lerp ),
					Mathf.Lerp( bottomConfiguration.scale, topConfiguration.scale, lerp ) );
		}

		return verticalSubdivisions;
	}

	/// <summary>
	/// Builds the wall mesh on the unrolled side plane. Grid cells are cut by every crack outline,
	/// surviving polygon corners merge into shared vertices keyed by integer position, each vertex
	/// is lifted into 3D, and the polygons are triangulated. It also fills topVertices and sets
	/// each crack's side vertex indices and created side vertices.
	/// </summary>
	protected Mesh CreateSideMesh( RockHorizontalSubdivision[] horizontalSubdivisions,
			RockVerticalSubdivision[] verticalSubdivisions, List< RockCrack > cracks, ClipperLib.Clipper clipper,
			Dictionary< int, Vector3 > topVertices, float perimeterDistance )
	{
		// Maps the integer top-left corner of each column's top cell to its path point index.
		var topPointHorizontalSubdivisionIndices = new Dictionary< IntVector2, int >( horizontalSubdivisions.Length );
		var subjectShapes = GetSubjectShapes( horizontalSubdivisions, verticalSubdivisions, topPointHorizontalSubdivisionIndices );

		var solutionShapes = new List< ClipperLib.PolyNode >();
		var crackCuttingShapes = new List< List< ClipperLib.IntPoint > >();
		// Crack side outlines are converted to integer points once and reused as clip paths for
		// every cell.
		for( int i = 0; i < cracks.Count; i++ )
		{
			var cuttingShape = new List< ClipperLib.IntPoint >( cracks[ i ].sideVertices.Count );
			for( int j = 0; j < cracks[ i ].sideVertices.Count; j++ )
			{
				cuttingShape.Add( Vector2ToIntPoint( cracks[ i ].sideVertices[ j ] ) );
			}
			crackCuttingShapes.Add( cuttingShape );
		}
		// Each cell is clipped on its own so cell boundaries stay as polygon edges and vertices;
		// only the top-level polygons of each result are collected.
		for( int i = 0; i < subjectShapes.Count; i++ )
		{
			var polyTree = new ClipperLib.PolyTree();
			clipper.AddPath( subjectShapes[ i ], ClipperLib.PolyType.ptSubject, true );
			clipper.AddPaths( crackCuttingShapes, ClipperLib.PolyType.ptClip, true );
			clipper.Execute( ClipperLib.ClipType.ctDifference, polyTree );
			for( int j = 0; j < polyTree.ChildCount; j++ )
			{
				solutionShapes.Add( polyTree.Childs[ j ] );
			}
			clipper.Clear();
		}

		// Integer point to mesh vertex index; corners shared by neighbouring cells get a single
		// index, so the wall stays connected.
		var sortedVertices = new Dictionary< IntVector2, int >();
		for( int i = 0; i < solutionShapes.Count; i++ )
		{
			AddVerticesForPolyNode( solutionShapes[ i ], sortedVertices );
		}

		var perimeterUvScaleValue = GetPerimeterUVScaleValue( perimeterDistance );

		var leftSidePerimeterPointKvps = new List< IntVector2 >();
		// The closing column lies at x equal to the whole perimeter, the same points as the x = 0
		// column reached from the other end.
		var leftSidePerimeterPointDelta = Mathf.RoundToInt( perimeterDistance * vector2ToIntVector2Ratio );

		var meshVertices = new Vector3[ sortedVertices.Count ];
		var texCoords = new Vector2[ sortedVertices.Count ];
		foreach( var vertexKvp in sortedVertices )
		{
			bool addedOnLeft = false;
			// A closing-column vertex with a partner at x 0 is not generated; its slot later gets
			// a copy of the partner's position, because generating it would draw new random indent
			// and height values and open a gap at the seam. Pairs are stored as (closing index,
			// start index).
			if( vertexKvp.Key.x == leftSidePerimeterPointDelta )
			{
				var leftVertexKvp = new IntVector2( 0, vertexKvp.Key.y );
				if( sortedVertices.TryGetValue( leftVertexKvp, out int leftSideIndex ) )
				{
					leftSidePerimeterPointKvps.Add( new IntVector2( vertexKvp.Value, leftSideIndex ) );
					addedOnLeft = true;
				}
			}
			if( !addedOnLeft )
			{
				var clippingPoint = vertexKvp.Key;
				var vertexPosition = GetVertexPositionForClippingPoint( clippingPoint,
						horizontalSubdivisions, verticalSubdivisions );

				// u is distance along the perimeter and v is height from the generated z, both
				// multiplied by the perimeter UV scale so the texture repeats a whole number of
				// times around the rock.
				var uvPosition = new Vector2(
						clippingPoint.x * intVector2ToVector2Ratio * perimeterUvScaleValue,
						-vertexPosition.z * perimeterUvScaleValue );

				meshVertices[ vertexKvp.Value ] = vertexPosition;
				texCoords[ vertexKvp.Value ] = uvPosition;

				int horizontalSubdivisionIndex;
				// Only the top-left corners of the top row, one per column, are reported.
				if( topPointHorizontalSubdivisionIndices.TryGetValue( vertexKvp.Key, out horizontalSubdivisionIndex ) )
				{
					topVertices.Add( horizontalSubdivisionIndex, vertexPosition );
				}
			}
		}

		// Seam copies share the partner's position and v but take u equal to the full perimeter,
		// so the last strip runs to the end of its repeat instead of wrapping back to 0.
		for( int i = 0; i < leftSidePerimeterPointKvps.Count; i++ )
		{
			meshVertices[ leftSidePerimeterPointKvps[ i ].x ] = meshVertices[ leftSidePerimeterPointKvps[ i ].y ];
			texCoords[ leftSidePerimeterPointKvps[ i ].x ] = new Vector2(
					perimeterDistance * perimeterUvScaleValue, texCoords[ leftSidePerimeterPointKvps[ i ].y ].y );
		}

		// Side polygons are triangulated with y flipped, since plane height becomes negative z in
		// 3D.
		var triangles = new List< int >();
		for( int i = 0; i < solutionShapes.Count; i++ )
		{
			AddTrianglesForPolyNode( solutionShapes[ i ], triangles, sortedVertices, true );
		}

		// Each crack's cut-out outline is matched back to wall vertices so the crack mesh can join
		// the walls; crackCuttingShapes[i] belongs to cracks[i] because both lists are built in
		// the same order.
		for( int i = 0; i < crackCuttingShapes.Count; i++ )
		{
			cracks[ i ].sideVertexIndices = GetVertexIndicesForCrack( crackCuttingShapes[ i ], subjectShapes,
					clipper, sortedVertices );

			cracks[ i ].createdSideVertices = new List< Vector3 >( cracks[ i ].sideVertexIndices.Count );
			for( int j = 0; j < cracks[ i ].sideVertexIndices.Count; j++ )
			{
				cracks[ i ].createdSideVertices.Add( meshVertices[ cracks[ i ].sideVertexIndices[ j ] ] );
			}
		}

		var mesh = new Mesh();
		mesh.vertices = meshVertices;
		mesh.triangles = triangles.ToArray();
		mesh.uv = texCoords;
		mesh.RecalculateNormals();
		var normals = mesh.normals;
		// After recalculation, both vertices of each seam pair get the halfway direction of their
		// two normals, so shading is continuous across the seam.
		for( int i = 0; i < leftSidePerimeterPointKvps.Count; i++ )
		{
			var slerpedNormal = Vector3.Slerp( normals[ leftSidePerimeterPointKvps[ i ].x ], normals[ leftSidePerimeterPointKvps[ i ].y ], 0.5f );
			normals[ leftSidePerimeterPointKvps[ i ].x ] = slerpedNormal;
			normals[ leftSidePerimeterPointKvps[ i ].y ] = slerpedNormal;
		}
		mesh.normals = normals;

		return mesh;
	}

	/// <summary>
	/// Builds the cap from the path outline minus each crack's top outline, taking wall top
	/// vertices where they exist and spreading heights to the remaining vertices across triangles.
	/// It needs CreateSideMesh to have run first, and it sets each crack's top vertex indices and
	/// created top vertices.
	/// </summary>
	protected Mesh CreateTopMesh( List< RockCrack > cracks, ClipperLib.Clipper clipper, Dictionary< int, Vector3 > topVertices )
	{
		// Maps each path point's integer position to its index, to look up its wall top vertex.
		var topPointHorizontalSubdivisionIndices = new Dictionary< IntVector2, int >( path.points );

		var subjectShape = new List< ClipperLib.IntPoint >();
		for( int i = 0; i < path.points; i++ )
		{
			var kvp = Vector2ToIntPoint( path[ i ].localPosition );
			subjectShape.Add( kvp );
			topPointHorizontalSubdivisionIndices.Add( ( IntVector2 )kvp, i );
		}

		var cuttingShapes = new List< List< ClipperLib.IntPoint > >();
		for( int i = 0; i < cracks.Count; i++ )
		{
			var cuttingShapeVertices = new List< ClipperLib.IntPoint >( cracks[ i ].topVertices.Count );
			for( int j = 0; j < cracks[ i ].topVertices.Count; j++ )
			{
				cuttingShapeVertices.Add( Vector2ToIntPoint( cracks[ i ].topVertices[ j ] ) );
			}
			cuttingShapes.Add( cuttingShapeVertices );
		}

		clipper.ReverseSolution = true;
		clipper.AddPath( subjectShape, ClipperLib.PolyType.ptSubject, true );
		clipper.AddPaths( cuttingShapes, ClipperLib.PolyType.ptClip, true );
		var result = new ClipperLib.PolyTree();
		clipper.Execute( ClipperLib.ClipType.ctDifference, result );
		clipper.Clear();

		var sortedVertices = new Dictionary< IntVector2, int >();
		for( int i = 0; i < result.ChildCount; i++ )
		{
			AddVerticesForPolyNode( result.Childs[ i ], sortedVertices );
		}

		// Crack top outlines are intersected against the single top outline rather than grid
		// cells.
		for( int i = 0; i < cuttingShapes.Count; i++ )
		{
			cracks[ i ].topVertexIndices = GetVertexIndicesForCrack( cuttingShapes[ i ], new List< List< ClipperLib.IntPoint > >( 1 ) { subjectShape }, clipper, sortedVertices );
		}

		// Top layer transform; unset vertices are still in untransformed path space and are placed
		// through this matrix once their height is known.
		var matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.Euler( topConfiguration.rotation ), new Vector3( topConfiguration.scale, topConfiguration.scale, 1 ) );
		var meshVertices = new Vector3[ sortedVertices.Count ];
		var isVertexSet = new bool[ sortedVertices.Count ];
		// A vertex is set when it is a path point whose wall top vertex exists; every other
		// vertex, such as a crack corner inside the cap, starts at its 2D position with z 0 and is
		// marked unset.
		foreach( var vertexKvp in sortedVertices )
		{
			int horizontalSubdivisionIndex;
			Vector3 topVertex;
			if( !topPointHorizontalSubdivisionIndices.TryGetValue( vertexKvp.Key, out horizontalSubdivisionIndex ) ||
					!topVertices.TryGetValue( horizontalSubdivisionIndex, out topVertex ) )
			{
				meshVertices[ vertexKvp.Value ] = IntVector2ToVector2( vertexKvp.Key );
				isVertexSet[ vertexKvp.Value ] = false;
			}
			else
			{
				meshVertices[ vertexKvp.Value ] = topVertex;
				isVertexSet[ vertexKvp.Value ] = true;
			}
		}

		// The first and last points of each crack's top outline take the first and last of its
		// side vertices, so the crack opening meets the wall edge; this depends on both index
		// lists starting at the crack's own first point.
		for( int i = 0; i < cracks.Count; i++ )
		{
			meshVertices[ cracks[ i ].topVertexIndices[ 0 ] ] = cracks[ i ].createdSideVertices[ 0 ];
			meshVertices[ cracks[ i ].topVertexIndices[ cracks[ i ].topVertexIndices.Count - 1 ] ] = cracks[ i ].createdSideVertices[ cracks[ i ].createdSideVertices.Count - 1 ];
			isVertexSet[ cracks[ i ].topVertexIndices[ 0 ] ] = true;
			isVertexSet[ cracks[ i ].topVertexIndices[ cracks[ i ].topVertexIndices.Count - 1 ] ] = true;
		}

		var triangles = new List< int >();
		for( int i = 0; i < result.ChildCount; i++ )
		{
			AddTrianglesForPolyNode( result.Childs[ i ], triangles, sortedVertices, false );
		}

		// Indices of triangles with at least one unset vertex.
		var bottomTriangles = new List< int >();

		var triangleCount = triangles.Count / 3;
		var triangleIndex = 0;
		for( int i = 0; i < triangleCount; i++ )
		{
			triangleIndex = i * 3;
			if( !isVertexSet[ triangles[ triangleIndex ] ] || !isVertexSet[ triangles[ triangleIndex + 1 ] ] || !isVertexSet[ triangles[ triangleIndex + 2 ] ] )
			{
				bottomTriangles.Add( i );
			}
		}

		var worldToLocalMatrix = matrix.inverse;

		// Each pass handles one triangle and restarts the scan: a fully set triangle is removed,
		// and one with some set vertices gives its unset vertices the average local z of its set
		// ones. Triangles with no set vertex are skipped until a neighbour sets one, so heights
		// spread inward from the rim. The cap of 1000 passes ends the loop even if no progress is
		// possible.
		var maxIterations = 1000;
		while( bottomTriangles.Count > 0 && maxIterations > 0 )
		{
			maxIterations--;

			for( int i = 0; i < bottomTriangles.Count; i++ )
			{
				var bottomTriangleIndex = bottomTriangles[ i ] * 3;

				var setPositionsCount = 0;
				var vertexIndex0 = triangles[ bottomTriangleIndex ];
				if( isVertexSet[ vertexIndex0 ] )
				{
					setPositionsCount++;
				}

				var vertexIndex1 = triangles[ bottomTriangleIndex + 1 ];
				if( isVertexSet[ vertexIndex1 ] )
				{
					setPositionsCount++;
				}

				var vertexIndex2 = triangles[ bottomTriangleIndex + 2 ];
				if( isVertexSet[ vertexIndex2 ] )
				{
					setPositionsCount++;
				}

				if( setPositionsCount == 0 )
				{
					continue;
				}
				if( setPositionsCount == 3 )
				{
					bottomTriangles.RemoveAt( i );
					break;
				}

				// Heights are averaged in top-layer local space: set vertices at local z -2 and -3
				// give an unset neighbour -2.5 before it is transformed back.
				var inverseSetPositionsCount = 1f / setPositionsCount;
				var averageHeight = 0f;
				if( isVertexSet[ vertexIndex0 ] )
				{
					averageHeight += worldToLocalMatrix.MultiplyPoint( meshVertices[ vertexIndex0 ] ).z * inverseSetPositionsCount;
				}

				if( isVertexSet[ vertexIndex1 ] )
				{
					averageHeight += worldToLocalMatrix.MultiplyPoint( meshVertices[ vertexIndex1 ] ).z * inverseSetPositionsCount;
				}

				if( isVertexSet[ vertexIndex2 ] )
				{
					averageHeight += worldToLocalMatrix.MultiplyPoint( meshVertices[ vertexIndex2 ] ).z * inverseSetPositionsCount;
				}

				if( !isVertexSet[ vertexIndex0 ] )
				{
					isVertexSet[ vertexIndex0 ] = true;
					meshVertices[ vertexIndex0 ] = matrix.MultiplyPoint( new Vector3( meshVertices[ vertexIndex0 ].x, meshVertices[ vertexIndex0 ].y, averageHeight ) );
				}

				if( !isVertexSet[ vertexIndex1 ] )
				{
					isVertexSet[ vertexIndex1 ] = true;
					meshVertices[ vertexIndex1 ] = matrix.MultiplyPoint( new Vector3( meshVertices[ vertexIndex1 ].x, meshVertices[ vertexIndex1 ].y, averageHeight ) );
				}

				if( !isVertexSet[ vertexIndex2 ] )
				{
					isVertexSet[ vertexIndex2 ] = true;
					meshVertices[ vertexIndex2 ] = matrix.MultiplyPoint( new Vector3( meshVertices[ vertexIndex2 ].x, meshVertices[ vertexIndex2 ].y, averageHeight ) );
				}

				bottomTriangles.RemoveAt( i );
				break;
			}
		}

		// Reached when the pass cap ran out; any vertex still unset keeps its untransformed
		// position with z 0.
		if( maxIterations <= 0 )
		{
			Debug.Log( "Maxed out on iterations" );
		}

		for( int i = 0; i < cracks.Count; i++ )
		{
			cracks[ i ].createdTopVertices = new List< Vector3 >( cracks[ i ].topVertexIndices.Count );
			for( int j = 0; j < cracks[ i ].topVertexIndices.Count; j++ )
			{
				cracks[ i ].createdTopVertices.Add( meshVertices[ cracks[ i ].topVertexIndices[ j ] ] );
			}
		}

		// Top UVs are each vertex's final x and y, so one unit spans one texture repeat.
		var texCoords = new Vector2[ meshVertices.Length ];
		for( int i = 0; i < meshVertices.Length; i++ )
		{
			texCoords[ i ] = meshVertices[ i ];
		}

		var mesh = new Mesh
		{
			vertices = meshVertices,
			triangles = triangles.ToArray(),
			uv = texCoords
		};
		mesh.RecalculateNormals();
		return mesh;
	}

	/// <summary>
	/// Stores in each slot the distance travelled from point 0 to that point, then divides by the
	/// total, which is returned. A unit square gives 0, 1, 2, 3, a total of 4, and fractions 0,
	/// 0.25, 0.5, 0.75.
	/// </summary>
	protected float GetPerimeterDistance( float[] normalizedPerimeterValues )
	{
		var perimeterDistance = 0f;
		for( int i = 0; i < normalizedPerimeterValues.Length; i++ )
		{
			normalizedPerimeterValues[ i ] = perimeterDistance;
			perimeterDistance += Vector2.Distance( path[ i ].position, path[ i ].nextPoint.position );
		}

		for( int i = 0; i < normalizedPerimeterValues.Length; i++ )
		{
			normalizedPerimeterValues[ i ] /= perimeterDistance;
		}

		return perimeterDistance;
	}

	/// <summary>
	/// Returns the factor mapping perimeter distance to u so the side texture tiles a whole number
	/// of times, using the x tiling of material slot 1. Perimeter 10.3 with tiling 1: round(10.3) =
	/// 10, factor 10 / 10.3, so u ends at exactly 10. With tiling 2, round(20.6) = 21, u ends at
	/// 10.5, which is 21 repeats after tiling.
	/// </summary>
	protected float GetPerimeterUVScaleValue( float perimeterDistance )
	{
		var meshRenderer = GetComponent< MeshRenderer >();
		// A renderer with fewer than two materials gets an empty second slot written into its
		// sharedMaterials array.
		if( meshRenderer.sharedMaterials.Length < 2 )
		{
			meshRenderer.sharedMaterials = new Material[] { meshRenderer.sharedMaterial, null };
		}

		var perimeterTextureSizeValue = 1f;
		if( meshRenderer.sharedMaterials[ 1 ] != null &&
				meshRenderer.sharedMaterials[ 1 ].mainTexture as Texture2D != null )
		{
			perimeterTextureSizeValue = meshRenderer.sharedMaterials[ 1 ].GetTextureScale( "_MainTex" ).x;
		}

		return Mathf.Round( perimeterDistance * perimeterTextureSizeValue ) / perimeterTextureSizeValue / perimeterDistance;
	}

	/// <summary>
	/// Splits the unrolled side into one quad per pair of neighbouring horizontal subdivisions and
	/// pair of neighbouring vertical layers, corners ordered top-left, top-right, bottom-right,
	/// bottom-left, added column by column from bottom to top.
	/// </summary>
	protected List< List< ClipperLib.IntPoint > > GetSubjectShapes( RockHorizontalSubdivision[] horizontalSubdivisions, RockVerticalSubdivision[] verticalSubdivisions, Dictionary< IntVector2, int > topPointHorizontalSubdivisionIndices )
	{
		var subjectShapes = new List< List< ClipperLib.IntPoint > >();
		for( int i = 1; i < horizontalSubdivisions.Length; i++ )
		{
			var xPrevious = horizontalSubdivisions[ i - 1 ].x;
			var xCurrent = horizontalSubdivisions[ i ].x;
			var polySegmentTopLeft = new ClipperLib.IntPoint();
			for( int j = 1; j < verticalSubdivisions.Length; j++ )
			{
				var yPrevious = verticalSubdivisions[ j - 1 ].y;
				var yCurrent = verticalSubdivisions[ j ].y;

				polySegmentTopLeft = Vector2ToIntPoint( new Vector2( xPrevious, yCurrent ) );

				subjectShapes.Add( new List< ClipperLib.IntPoint >( 4 )
				{
					polySegmentTopLeft, Vector2ToIntPoint( new Vector2( xCurrent, yCurrent ) ), Vector2ToIntPoint( new Vector2( xCurrent, yPrevious ) ), Vector2ToIntPoint( new Vector2( xPrevious, yPrevious ) )
				} );
			}

			// After the inner loop this holds the top-left corner of the column's top cell, at
			// (column start, height).
			topPointHorizontalSubdivisionIndices.Add( ( IntVector2 )polySegmentTopLeft, i - 1 );
		}
		return subjectShapes;
	}

	/// <summary>
	/// Gives each unseen corner the next free index, so indices stay dense from 0 and match array
	/// slots; points already present keep their first index. Only the node's own outline is read,
	/// not its children.
	/// </summary>
	protected void AddVerticesForPolyNode( ClipperLib.PolyNode node, Dictionary< IntVector2, int > organizedVertices )
	{
		for( int i = 0; i < node.m_polygon.Count; i++ )
		{
			IntVector2 key = new IntVector2( node.m_polygon[ i ] );
			if( !organizedVertices.ContainsKey( key ) )
			{
				organizedVertices.Add( key, organizedVertices.Count );
			}
		}
	}

	/// <summary>
	/// Triangulates one clipped polygon and appends its triangles as shared vertex indices.
	/// Triangulator's indices into the local list are mapped back through the node's integer
	/// points, so every point must already be registered by AddVerticesForPolyNode or the lookup
	/// throws.
	/// </summary>
	protected void AddTrianglesForPolyNode( ClipperLib.PolyNode node, List< int > triangles, Dictionary< IntVector2, int > organizedVertices, bool invertY )
	{
		var polygonPositions = new List< Vector2 >( node.m_polygon.Count );
		for( int j = 0; j < node.m_polygon.Count; j++ )
		{
			var vertexPosition = IntPointToVector2( node.m_polygon[ j ] );
			if( invertY )
			{
				vertexPosition.y = -vertexPosition.y;
			}
			polygonPositions.Add( vertexPosition );
		}

		var polygonTriangles = Triangulator.Triangulate( polygonPositions );
		for( int j = 0; j < polygonTriangles.Length; j++ )
		{
			IntVector2 findVertexKey = new IntVector2( node.m_polygon[ polygonTriangles[ j ] ] );
			triangles.Add( organizedVertices[ findVertexKey ] );
		}
	}

	/// <summary>
	/// Turns a point on the unrolled side plane into a 3D wall vertex. x picks the two horizontal
	/// subdivisions around it and y the two vertical layers; the position is interpolated along the
	/// path edge, pushed along the blended normal by a random indent, given depth -y plus a random
	/// height offset, then rotated and scaled by the blended layer transform around the origin.
	/// </summary>
	protected Vector3 GetVertexPositionForClippingPoint( IntVector2 clippingPoint,
			RockHorizontalSubdivision[] horizontalSubdivisions, RockVerticalSubdivision[] verticalSubdivisions )
	{
		var unPackedClippingPointPosition = IntVector2ToVector2( clippingPoint );
		var lastSubdivisionHorizontalIndex = -1;
		// With subdivisions at x 0, 1, 2, 3, 4, a point at 2.5 lies between 2 and 3 at 0.5; a
		// point at 4 finds no interior match and uses the last pair, 3 to 4, at 1.
		for( int j = 1; j < horizontalSubdivisions.Length - 1; j++ )
		{
			if( horizontalSubdivisions[ j ].x > unPackedClippingPointPosition.x )
			{
				lastSubdivisionHorizontalIndex = j;
				break;
			}
		}

		if( lastSubdivisionHorizontalIndex < 0 )
		{
			lastSubdivisionHorizontalIndex = horizontalSubdivisions.Length - 1;
		}

		var lastSubdivisionVerticalIndex = -1;
		for( int j = 1; j < verticalSubdivisions.Length - 1; j++ )
		{
			if( verticalSubdivisions[ j ].y > unPackedClippingPointPosition.y )
			{
				lastSubdivisionVerticalIndex = j;
				break;
			}
		}

		if( lastSubdivisionVerticalIndex < 0 )
		{
			lastSubdivisionVerticalIndex = verticalSubdivisions.Length - 1;
		}

		var previousHorizontalSubdivision = horizontalSubdivisions[ lastSubdivisionHorizontalIndex - 1 ];
		var nextHorizontalSubdivision = horizontalSubdivisions[ lastSubdivisionHorizontalIndex ];
		var previousVerticalSubdivision = verticalSubdivisions[ lastSubdivisionVerticalIndex - 1 ];
		var nextVerticalSubdivision = verticalSubdivisions[ lastSubdivisionVerticalIndex ];

		var howFarIntoHorizontalSubdivision = ( unPackedClippingPointPosition.x - previousHorizontalSubdivision.x ) /
				( nextHorizontalSubdivision.x - previousHorizontalSubdivision.x );

		var howFarIntoVerticalSubdivision = ( unPackedClippingPointPosition.y - previousVerticalSubdivision.y ) /
				( nextVerticalSubdivision.y - previousVerticalSubdivision.y );

		var horizontalPosition = Vector2.Lerp( previousHorizontalSubdivision.position, nextHorizontalSubdivision.position,
				howFarIntoHorizontalSubdivision );

		Vector2 horizontalNormal = Vector3.Slerp( previousHorizontalSubdivision.normal, nextHorizontalSubdivision.normal,
				howFarIntoHorizontalSubdivision );

		var configuration0 = previousVerticalSubdivision.configuration;
		var configuration1 = nextVerticalSubdivision.configuration;

		// Rotation and scale combine the layer configurations' own values with the layers'
		// additional values, as in UpdateCollision.
		var additionalRotation = Quaternion.Lerp( Quaternion.Euler( configuration0.rotation ),
				Quaternion.Euler( configuration1.rotation ), howFarIntoVerticalSubdivision ) *
				Quaternion.Lerp( previousVerticalSubdivision.additionalRotation, nextVerticalSubdivision.additionalRotation, howFarIntoVerticalSubdivision );

		var additionalScale = Mathf.Lerp( configuration0.scale, configuration1.scale, howFarIntoVerticalSubdivision ) *
				Mathf.Lerp( previousVerticalSubdivision.additionalScale, nextVerticalSubdivision.additionalScale, howFarIntoVerticalSubdivision );

		var interpolatedPerimeterHeightRange = new FloatRange(
				Mathf.Lerp( configuration0.perimeterPointHeightRange.min, configuration1.perimeterPointHeightRange.min, howFarIntoVerticalSubdivision ),
				Mathf.Lerp( configuration0.perimeterPointHeightRange.max, configuration1.perimeterPointHeightRange.max, howFarIntoVerticalSubdivision ) );

		var intepolatedPerimeterIndentRange = new FloatRange(
				Mathf.Lerp( configuration0.perimeterPointIndentRange.min, configuration1.perimeterPointIndentRange.min, howFarIntoVerticalSubdivision ),
				Mathf.Lerp( configuration0.perimeterPointIndentRange.max, configuration1.perimeterPointIndentRange.max, howFarIntoVerticalSubdivision ) );

		// Each vertex draws two Random values, indent first and height second.
		horizontalPosition += horizontalNormal * intepolatedPerimeterIndentRange.Lerp( Random.value );

		var rotationMatrix = Matrix4x4.TRS( Vector3.zero, additionalRotation, new Vector3( additionalScale, additionalScale, 1 ) );

		Vector3 vertexPosition;
		// Top-edge vertices use the column's topHeightOffset blend plus 20% of a fresh random
		// height. At the top the blended range is the top configuration's, so the result weights
		// two values from that range by 0.8 and 0.2.
		if( Mathf.Approximately( unPackedClippingPointPosition.y, height ) )
		{
			vertexPosition = new Vector3( horizontalPosition.x, horizontalPosition.y,
					-unPackedClippingPointPosition.y +
					Mathf.Lerp( previousHorizontalSubdivision.topHeightOffset, nextHorizontalSubdivision.topHeightOffset,
					howFarIntoHorizontalSubdivision ) +
					interpolatedPerimeterHeightRange.Lerp( Random.value ) * 0.2f );
		}
		else
		{
			vertexPosition = new Vector3( horizontalPosition.x, horizontalPosition.y,
					-unPackedClippingPointPosition.y + interpolatedPerimeterHeightRange.Lerp( Random.value ) );
		}
		vertexPosition = rotationMatrix.MultiplyPoint( vertexPosition );
		return vertexPosition;
	}
	
	/// <summary>
	/// Returns the mesh vertex indices along one crack's cut-out outline. The crack shape is
	/// intersected with the subject shapes keeping collinear points, so the points where the crack
	/// crosses cell edges remain. Several pieces are merged into one outline with those crossing
	/// points put back, the outline is rotated to start at the crack's first point, and points with
	/// no mesh vertex are dropped.
	/// </summary>
	protected List< int > GetVertexIndicesForCrack( List< ClipperLib.IntPoint > clippingShape,
			List< List< ClipperLib.IntPoint > > subjectShapes, ClipperLib.Clipper clipper,
			Dictionary< IntVector2, int > organizedVertices )
	{
		var intersectedSolution = new List< List< ClipperLib.IntPoint > >();
		clipper.ReverseSolution = true;
		clipper.PreserveCollinear = true;
		clipper.AddPath( clippingShape, ClipperLib.PolyType.ptSubject, true );
		clipper.AddPaths( subjectShapes, ClipperLib.PolyType.ptClip, true );
		clipper.Execute( ClipperLib.ClipType.ctIntersection, intersectedSolution );
		clipper.ReverseSolution = false;
		clipper.PreserveCollinear = false;
		clipper.Clear();

		List< ClipperLib.IntPoint > intersectionPoints;
		// A difference with no clip paths returns the union of the pieces, merging those that
		// touch along cell edges; the first polygon is taken as the outline.
		if( intersectedSolution.Count > 1 )
		{
			clipper.ReverseSolution = true;
			clipper.AddPaths( intersectedSolution, ClipperLib.PolyType.ptSubject, true );
			var subtractedSolution = new List< List< ClipperLib.IntPoint > >();
			clipper.Execute( ClipperLib.ClipType.ctDifference, subtractedSolution );
			clipper.ReverseSolution = false;
			clipper.Clear();
			intersectionPoints = subtractedSolution[ 0 ];

			// Merging drops the corners where pieces met. Each outline edge is checked for a piece
			// point lying strictly inside it; one found is inserted before the edge's end and the
			// shortened edge is checked again, so an edge crossing several cell boundaries is
			// split at each.
			var previousPosition = intersectionPoints[ intersectionPoints.Count - 1 ];
			for( int i = 0; i < intersectionPoints.Count; i++ )
			{
				var line = new IntLine2D( ( IntVector2 )previousPosition, ( IntVector2 )intersectionPoints[ i ] );

				var foundPoint = false;
				for( int j = 0; j < intersectedSolution.Count; j++ )
				{
					for( int k = 0; k < intersectedSolution[ j ].Count; k++ )
					{
						IntVector2 subPoint = ( IntVector2 )intersectedSolution[ j ][ k ];
						if( line.point0 == subPoint || line.point1 == subPoint || !line.PointIsOnLine( subPoint ) )
						{
							continue;
						}

						intersectionPoints.Insert( i, ( ClipperLib.IntPoint )subPoint );
						foundPoint = true;
						break;
					}
					if( foundPoint )
					{
						break;
					}
				}

				if( foundPoint )
				{
					i--;
				}
				else
				{
					previousPosition = intersectionPoints[ i ];
				}
			}
		}
		else
		{
			intersectionPoints = intersectedSolution[ 0 ];
		}

		// Finds the first crack point present in the outline and backs off by its position in the
		// crack shape: crack point 1 at outline index 3 gives start 2, and crack point 2 at index
		// 0 in a six-point outline gives start 4.
		var firstClippingPointInIntersection = -1;
		for( int i = 0; i < clippingShape.Count; i++ )
		{
			for( int j = 0; j < intersectionPoints.Count; j++ )
			{
				if( clippingShape[ i ] == intersectionPoints[ j ] )
				{
					firstClippingPointInIntersection = j - i;
					if( firstClippingPointInIntersection < 0 )
					{
						firstClippingPointInIntersection = intersectionPoints.Count + firstClippingPointInIntersection;
					}
					break;
				}
			}
			if( firstClippingPointInIntersection >= 0 )
			{
				break;
			}
		}

		var vertexIndices = new List< int >();
		for( int i = 0; i < intersectionPoints.Count; i++ )
		{
			// Walks the whole outline once from the start index, wrapping around.
			var currentLocalIndex = ( firstClippingPointInIntersection + i ) % intersectionPoints.Count;
			var intVertex = new IntVector2( intersectionPoints[ currentLocalIndex ] );

			int vertexIndex;
			// Points not in organizedVertices are skipped, so the list can be shorter than the
			// outline.
			if( organizedVertices.TryGetValue( intVertex, out vertexIndex ) )
			{
				vertexIndices.Add( vertexIndex );
			}
		}

		return vertexIndices;
	}

	/// <summary>
	/// Rounds to the nearest 0.001 unit for Clipper.
	/// </summary>
	protected ClipperLib.IntPoint Vector2ToIntPoint( Vector2 position )
	{
		return new ClipperLib.IntPoint( Mathf.RoundToInt( position.x * vector2ToIntVector2Ratio ), Mathf.RoundToInt( position.y * vector2ToIntVector2Ratio ) );
	}

	protected Vector2 IntPointToVector2( ClipperLib.IntPoint position )
	{
		return new Vector2( position.X * intVector2ToVector2Ratio, position.Y * intVector2ToVector2Ratio );
	}

	/// <summary>
	/// These overloads go through IntVector2 with the default ratio or a given one; the ratio
	/// versions multiply one way and divide the other, so the same ratio passed to both makes an
	/// inverse pair.
	/// </summary>
	protected IntVector2 Vector2ToIntVector2( Vector2 position )
	{
		return new IntVector2( position * vector2ToIntVector2Ratio );
	}

	protected Vector2 IntVector2ToVector2( IntVector2 position )
	{
		return new Vector2( position.x * intVector2ToVector2Ratio, position.y * intVector2ToVector2Ratio );
	}

	protected IntVector2 Vector2ToIntVector2( Vector2 position, float ratio )
	{
		return new IntVector2( position * ratio );
	}

	protected Vector2 IntVector2ToVector2( IntVector2 position, float ratio )
	{
		return new Vector2( position.x / ratio, position.y / ratio );
	}
}
