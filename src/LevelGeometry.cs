using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ClipperLib;

#if UNITY_EDITOR
using UnityEditor;
#endif

[SelectionBase]
public class LevelGeometry : MonoBehaviour, ISerializationCallbackReceiver
{
	[HideInInspector, SerializeField]
	public Material defaultFloorMaterial;
	[HideInInspector, SerializeField]
	public Material defaultWallMaterial;
	[HideInInspector, SerializeField]
	protected List<LevelVertex> _vertices;
	[HideInInspector, SerializeField]
	protected List<LevelEdge> _edges;
	[HideInInspector, SerializeField]
	protected List<LevelSector> _sectors;
	
	protected Dictionary<long, int> _vertexIndices;
	protected Dictionary<long, int> _edgeIndices;
	private static Collider2D[] _searchColliders = new Collider2D[10];

	public static LevelGeometry GetLevelGeometryInScene()
	{
		LevelGeometry level = FindObjectOfType<LevelGeometry>();
		if( level != null ) return level;

		level = new GameObject("LevelGeometry") { hideFlags = HideFlags.NotEditable | HideFlags.DontSaveInBuild }.AddComponent<LevelGeometry>();
		level.InitializeValues( true );
		return level;
	}
	
	public List<LevelVertex> vertices { get { return _vertices; } }
	public List<LevelEdge> edges { get { return _edges; } }
	public List<LevelSector> sectors { get { return _sectors; } }

	public void OnBeforeSerialize()
	{
		InitializeValues( false );
	}
	
	public void OnAfterDeserialize()
	{
		InitializeValues( true );
	}

	public void InitializeValues( bool force = false )
	{
		if( _vertices == null ) _vertices = new List<LevelVertex>();
		if( _edges == null ) _edges = new List<LevelEdge>();
		if( _sectors == null ) _sectors = new List<LevelSector>();

		if( !force && _vertexIndices != null && _edgeIndices != null &&
			_vertexIndices.Count == _vertices.Count &&
			_edgeIndices.Count == _edges.Count ) return;

		if( _vertexIndices == null ) _vertexIndices = new Dictionary<long, int>( _vertices.Count );
		else _vertexIndices.Clear();
		if( _edgeIndices == null ) _edgeIndices = new Dictionary<long, int>( _edges.Count );
		else _edgeIndices.Clear();

		for( int i = 0; i < _vertices.Count; i++ )
		{
			( _vertices[i] as ILevelItemInternal ).levelGeometry = this;
			_vertexIndices.Add( ( _vertices[i] as ILevelItemIdInternal ).id, i );
		}

		for( int i = 0; i < _edges.Count; i++ )
		{
			( _edges[i] as ILevelItemInternal ).levelGeometry = this;
			_edgeIndices.Add( ( _edges[i] as ILevelItemIdInternal ).id, i );
		}

		for( int i = 0; i < _sectors.Count; i++ )
		{
			( _sectors[i] as ILevelItemInternal ).levelGeometry = this;
			( _sectors[i] as ILevelSectorInternal ).OnDeserialized( i );
		}
	}

	public void RefreshSceneSectors( bool force = true )
	{
		for( int i = 0; i < _sectors.Count; i++ ) _sectors[i].RefreshSceneSector( false, force );

        SceneLevelSector[] sectors = FindObjectsOfType<SceneLevelSector>();
		for( int i = 0; i < sectors.Length; i++ )
		{
			if( ( sectors[i] as ISceneLevelSectorInternal ).index >= _sectors.Count ) DestroyImmediate( sectors[i].gameObject );
		}
	}

	public void SampleSceneSectorValues()
	{
		for( int i = 0; i < _sectors.Count; i++ ) _sectors[i].SampleSceneSectorValues();
	}
	
	public void AddShape( List<IntVector2> shape )
	{
		if( !IntPolygon2D.IsValid( shape ) ) return;

		PrepareToChangeGeometry( "Add Sector" );
		 
		IntPolygon2D.CorrectWindingOrder( shape );

		List<IntPoint> originalPoints = new List<IntPoint>( shape.Count );
		
		for( int i = 0; i < shape.Count - 1; i++ )
		{
			originalPoints.Add( new IntPoint( shape[i].x, shape[i].y ) );
		}
		PolyNode shapeNode = new PolyNode();
		shapeNode.m_polygon = originalPoints;
		
		List<PolyNode> shapes = new List<PolyNode>( 1 );
		shapes.Add( shapeNode );
		
		List<LevelSectorSplitInfo> splitSectors = new List<LevelSectorSplitInfo>();

		Clipper clipper = new Clipper( 0 );
		clipper.ReverseSolution = true;

		List<LevelSector> overlappingSectors = GetOverlappingSectors( shape );
		for( int i = 0; i < overlappingSectors.Count; i++ )
		{
		    ( overlappingSectors[i] as ILevelSectorInternal ).Split( shapes, splitSectors, clipper );
		    clipper.Clear();
		}
		
		for( int i = 0; i < splitSectors.Count; i++ )
		{
		    LevelSector newSector = new LevelSector();
		    ( newSector as ILevelItemInternal ).levelGeometry = this;
		    ( newSector as ILevelItemInternal ).index = _sectors.Count;
		    ( newSector as ILevelSectorInternal ).Create( splitSectors[i].node, splitSectors[i].sector );
		    _sectors.Add( newSector );
		    overlappingSectors.Add( newSector );
		}

		for( int i = 0; i < shapes.Count; i++ )
		{
		    LevelSector newSector = new LevelSector();
		    ( newSector as ILevelItemInternal ).levelGeometry = this;
		    ( newSector as ILevelItemInternal ).index = _sectors.Count;
		    ( newSector as ILevelSectorInternal ).Create( shapes[i], null );
		    _sectors.Add( newSector );
		    overlappingSectors.Add( newSector );
		}

        for( int i = 0; i < overlappingSectors.Count; i++ )
        {
            overlappingSectors[i].RefreshSceneSector( false, true );
        }
    }
    
    public void DeleteVertex( LevelVertex vertex, bool registerUndo = true )
    {
        if( vertex == null ) return;
        if( !( vertex as ILevelVertexInternal ).canDelete ) return;

        int index = ( vertex as ILevelItemInternal ).index;
        if( index < 0 ) return;

        if( registerUndo ) PrepareToChangeGeometry( "Delete Vertex" );
        
        ( vertex as ILevelVertexInternal ).OnDeleted();
        _vertexIndices.Remove( ( vertex as ILevelItemIdInternal ).id );

        for( int i = index; i < _vertices.Count - 1; i++ )
        {
            _vertices[i] = _vertices[i + 1];
            ( _vertices[i] as ILevelItemInternal ).index = i;
        }
        _vertices.RemoveAt( _vertices.Count - 1 );
    }
    
    public void DeleteVertices( List<LevelVertex> vertices, bool registerUndo = true )
    {
        if( vertices == null || vertices.Count == 0 ) return;
        
        if( registerUndo ) PrepareToChangeGeometry( "Delete Vertices" );

        int minIndex = int.MaxValue;
        int deletedVertexCount = 0;
        for( int i = 0; i < vertices.Count; i++ )
        {
            LevelVertex vertex = vertices[i];
            if( vertex == null ) continue;
            if( !( vertex as ILevelVertexInternal ).canDelete ) continue;

            int index = ( vertex as ILevelItemInternal ).index;
            if( index < 0 ) continue;
            
            ( vertex as ILevelVertexInternal ).OnDeleted();
            _vertexIndices.Remove( ( vertex as ILevelItemIdInternal ).id );

            _vertices[index] = null;
            deletedVertexCount++;
            if( index < minIndex ) minIndex = index;
        }
        
        int jump = 1;
        for( int i = minIndex; i < _vertices.Count; i++ )
        {
            int fromIndex = i + jump;
            if( fromIndex >= _vertices.Count ) break;

            LevelVertex fromVertex = _vertices[fromIndex];
            while( fromVertex == null )
            {
                jump++;
                fromIndex = i + jump;
                if( fromIndex >= _vertices.Count ) break;
                fromVertex = _vertices[fromIndex];
            }
            if( fromVertex == null ) break;

            _vertices[i] = fromVertex;
            ( fromVertex as ILevelItemInternal ).index = i;
        }

        _vertices.RemoveRange( _vertices.Count - deletedVertexCount, deletedVertexCount );
    }
    
    public void DeleteSector( LevelSector sector, bool registerUndo = true )
    {
        if( sector == null ) return;

        int index = ( sector as ILevelItemInternal ).index;
        if( index < 0 ) return;
        
        if( registerUndo ) PrepareToChangeGeometry( "Delete Sector" );
        
        ( sector as ILevelSectorInternal ).OnDeleted();

        for( int i = index; i < _sectors.Count - 1; i++ )
        {
            _sectors[i] = _sectors[i + 1];
            ( _sectors[i] as ILevelItemInternal ).index = i;
        }
        _sectors.RemoveAt( _sectors.Count - 1 );

        for( int i = 0; i < _sectors.Count; i++ )
        {
            _sectors[i].RefreshSceneSector( false, true );
        }
    }

    public void DeleteSectors( List<LevelSector> deletedSectors, bool registerUndo = true )
    {
        if( deletedSectors == null || deletedSectors.Count == 0 ) return;
        
        if( registerUndo ) PrepareToChangeGeometry( "Delete Sectors" );

		HashSet<int> deleteSectorIndices = new HashSet<int>();
        for( int i = 0; i < deletedSectors.Count; i++ )
        {
            LevelSector sector = deletedSectors[i];
            if( sector == null ) continue;

            int index = ( sector as ILevelItemInternal ).index;
            if( index < 0 ) continue;
        
            ( sector as ILevelSectorInternal ).OnDeleted();
            deleteSectorIndices.Add( index );
        }

		List<LevelSector> newSectors = new List<LevelSector>( _sectors.Count );
        for( int i = 0; i < _sectors.Count; i++ )
        {
			if( !deleteSectorIndices.Contains( i ) ) newSectors.Add( _sectors[i] );
        }

		_sectors = newSectors;
        for( int i = 0; i < _sectors.Count; i++ ) ( _sectors[i] as ILevelItemInternal ).index = i;
        for( int i = 0; i < _sectors.Count; i++ ) _sectors[i].RefreshSceneSector( false, true );
    }

	public void MergeSectors( LevelSector targetSector, List<LevelSector> mergedSectors, bool registerUndo = true )
	{
		if( targetSector == null ) return;
		if( mergedSectors.Count == 0 ) return;

		if( registerUndo ) PrepareToChangeGeometry( "Merge Sectors" );

		List<LevelSector> neighbors = new List<LevelSector>( mergedSectors.Count );
		List<LevelEdge> mergedSectorEdges = new List<LevelEdge>();
		bool continueMerge = true;
		while( continueMerge )
		{
			continueMerge = false;
			for( int i = 0; i < mergedSectors.Count; i++ )
			{
				int edgeCount = mergedSectorEdges.Count;
				mergedSectors[i].AddBorderingEdgesToList( mergedSectorEdges, targetSector );
				mergedSectors[i].AddBorderingEdgesToList( mergedSectorEdges, neighbors );

				if( edgeCount != mergedSectorEdges.Count )
				{
					continueMerge = true;
					for( int j = 0; j < neighbors.Count; j++ ) neighbors[j].AddBorderingEdgesToList( mergedSectorEdges, mergedSectors[i] );
					neighbors.Add( mergedSectors[i] );
					mergedSectors.RemoveAt( i );
					i--;
				}
			}
		}

        if( neighbors.Count == 0 ) return;

		if( !( targetSector as ILevelSectorInternal ).MergeSectors( neighbors ) ) return;

		HashSet<int> deletedSectorIndices = new HashSet<int>();
		for( int i = 0; i < neighbors.Count; i++ )
		{
			( neighbors[i] as ILevelSectorInternal ).OnMerged();
			deletedSectorIndices.Add( neighbors[i].index );
		}
		
		List<LevelSector> newSectors = new List<LevelSector>( _sectors.Count );
        for( int i = 0; i < _sectors.Count; i++ )
        {
			if( !deletedSectorIndices.Contains( i ) ) newSectors.Add( _sectors[i] );
        }

		List<long> deleteEdgeIds = new List<long>( mergedSectorEdges.Count );
		for( int i = 0; i < mergedSectorEdges.Count; i++ ) deleteEdgeIds.Add( ( mergedSectorEdges[i] as ILevelItemIdInternal ).id );
		DeleteEdges( deleteEdgeIds, true );
		
		_sectors = newSectors;
		for( int i = 0; i < _sectors.Count; i++ ) ( _sectors[i] as ILevelItemInternal ).index = i;
        for( int i = 0; i < _sectors.Count; i++ ) _sectors[i].RefreshSceneSector( false, true );
	}

	public LevelVertex GetNearestVertex( Vector2 point )
	{
		LevelSector sector = GetSector( point );
		if( sector == null ) return null;
		return sector.GetNearestVertex( point );
	}

	public LevelVertex GetNearestVertex( Vector2 point, float radius )
	{
		int sectorCount = Physics2D.OverlapCircleNonAlloc( point, radius, _searchColliders, 2048 );

		LevelVertex nearestVertex = null;
		for( int i = 0; i < sectorCount; i++ )
		{
			LevelSector sector = GetSectorFromCollider( _searchColliders[i] );
			if( sector == null ) continue;

			LevelVertex vertex = sector.GetNearestVertex( point );
			if( vertex == null ) continue;

			if( nearestVertex == null )
			{
				nearestVertex = vertex;
			}
			else
			{
				Vector2 nearestPoint = nearestVertex.point * 0.03125f;
				if( Vector2.SqrMagnitude( vertex.point * 0.03125f - point ) < Vector2.SqrMagnitude( nearestPoint - point ) ) nearestVertex = vertex;
			}
		}

		return nearestVertex;
	}

	public LevelEdge GetNearestEdge( Vector2 point, float radius, out Vector2 nearestPoint )
	{
		int sectorCount = Physics2D.OverlapCircleNonAlloc( point, radius, _searchColliders, 2048 );
		Vector2 nearest = Vector2.zero;

		LevelEdge nearestEdge = null;
		for( int i = 0; i < sectorCount; i++ )
		{
			LevelSector sector = GetSectorFromCollider( _searchColliders[i] );
			if( sector == null ) continue;

			Vector2 resultPoint;
			LevelEdge edge = sector.GetNearestEdge( point, out resultPoint );
			if( edge == null ) continue;

			if( nearestEdge == null )
			{
				nearestEdge = edge;
				nearest = resultPoint;
			}
			else if( Vector2.SqrMagnitude( resultPoint - point ) < Vector2.SqrMagnitude( nearest - point ) )
			{
				nearestEdge = edge;
				nearest = resultPoint;
			}
		}

		nearestPoint = nearest;
		return nearestEdge;
	}

	public LevelShape GetHole( Vector2 point, out LevelSector sector )
	{
		if( GetSector( point ) != null )
		{
			sector = null;
			return null;
		}

		IntVector2 fixedPoint = new IntVector2( point * 32.0f );
		LevelSector resultSector = null;
		LevelShape hole = null;
		for( int i = 0; i < _sectors.Count; i++ )
		{
			for( int j = 0; j < _sectors[i].holes.Count; j++ )
			{
				if( _sectors[i].holes[j].ContainsPoint( fixedPoint ) )
				{
					if( hole != null )
					{
						if( hole.ContainsShape( _sectors[i].holes[j] ) )
						{
							resultSector = _sectors[i];
							hole = _sectors[i].holes[j];
						}
					}
					else
					{
						resultSector = _sectors[i];
						hole = _sectors[i].holes[j];
					}
				}
			}
		}
		
		sector = resultSector;
		return hole;
	}

	public LevelEdge GetEdge( int vertexIndex0, int vertexIndex1 ) { return GetEdge( GetEdgeIndex( vertexIndex0, vertexIndex1 ) ); }
	public LevelEdge GetEdge( long vertexId0, long vertexId1 )     { return GetEdge( GetEdgeIndex( vertexId0, vertexId1 ) ); }
	public LevelEdge GetEdge( LevelVertex vertex0, LevelVertex vertex1 )      { return GetEdge( GetEdgeIndex( vertex0, vertex1 ) ); }
	public LevelEdge GetEdge( long id )                            { return GetEdge( GetEdgeIndex( id ) ); }
	public LevelEdge GetEdge( IntVector2 point0, IntVector2 point1 )       { return GetEdge( GetEdgeIndex( point0, point1 ) ); }

	public LevelEdge GetEdge( int index )
	{
		if( index < 0 || index >= _edges.Count ) return null;
		return _edges[index];
	}
	
	public void Draw()
	{
		Gizmos.color = Color.cyan;
		for( int i = 0; i < _vertices.Count; i++ ) Gizmos.DrawSphere( _vertices[i].point, 0.5f / 32.0f );

		Gizmos.color = new Color( 0.0f, 1.0f, 1.0f, 0.25f );
		for( int i = 0; i < _edges.Count; i++ ) Gizmos.DrawLine( _edges[i].vertex0.point, _edges[i].vertex1.point );
	}
	
	protected int GetVertexIndex( IntVector2 point )
	{
		return GetVertexIndex( GetVertexId( point ) );
	}

	protected int GetVertexIndex( long id )
	{
		int index;
		if( !_vertexIndices.TryGetValue( id, out index ) ) return -1;
		return index;
	}

	protected int GetEdgeIndex( int vertexIndex0, int vertexIndex1 )
	{
		return GetEdgeIndex( GetEdgeId( vertexIndex0, vertexIndex1 ) );
	}

	protected int GetEdgeIndex( LevelVertex vertex0, LevelVertex vertex1 )
	{
		return GetEdgeIndex( ( vertex0 as ILevelItemInternal ).index, ( vertex1 as ILevelItemInternal ).index );
	}

	protected int GetEdgeIndex( IntVector2 point0, IntVector2 point1 )
	{
		int index0 = GetVertexIndex( point0 );
		if( index0 < 0 ) return -1;
		
		int index1 = GetVertexIndex( point1 );
		if( index1 < 0 ) return -1;
		
		return GetEdgeIndex( index0, index1 );
	}

	protected int GetEdgeIndex( long vertexId0, long vertexId1 )
	{
		int vertexIndex0;
		if( !_vertexIndices.TryGetValue( vertexId0, out vertexIndex0 ) ) return -1;
		
		int vertexIndex1;
		if( !_vertexIndices.TryGetValue( vertexId1, out vertexIndex1 ) ) return -1;
		
		return GetEdgeIndex( vertexIndex0, vertexIndex1 );
	}

	protected int GetEdgeIndex( long id )
	{
		int index;
		if( !_edgeIndices.TryGetValue( id, out index ) ) return -1;
		return index;
	}

	protected LevelVertex GetVertex( long id ) { return GetVertex( GetVertexIndex( id ) ); }
	protected LevelVertex GetVertex( IntVector2 point ) { return GetVertex( GetVertexIndex( point ) ); }
	
	protected LevelVertex GetVertex( int index )
	{
		if( index < 0 || index >= _vertices.Count ) return null;
		return _vertices[index];
	}

	protected LevelSector GetSector( int index )
	{
		if( index < 0 || index >= _sectors.Count ) return null;
		return _sectors[index];
	}
	
	protected LevelVertex AddVertex( IntVector2 point )
	{
		long id = GetVertexId( point );
		LevelVertex vertex = GetVertex( id );
		if( vertex != null ) return vertex;
		
		vertex = new LevelVertex( point );
		( vertex as ILevelItemInternal ).levelGeometry = this;
		
		_vertexIndices.Add( id, _vertices.Count );
		_vertices.Add( vertex );
		return vertex;
	}
	
	protected LevelEdge AddEdge( int vertexIndex0, int vertexIndex1 )
	{
		return AddEdge( vertexIndex0, vertexIndex1, -1 );
	}

	protected LevelEdge AddEdge( LevelVertex vertex0, LevelVertex vertex1, int sectorIndex )
	{
		return AddEdge( ( vertex0 as ILevelItemInternal ).index, ( vertex1 as ILevelItemInternal ).index, sectorIndex );
	}

	protected LevelEdge AddEdge( LevelVertex vertex0, LevelVertex vertex1 )
	{
		return AddEdge( ( vertex0 as ILevelItemInternal ).index, ( vertex1 as ILevelItemInternal ).index );
	}
	
	protected LevelEdge AddEdge( int vertexIndex0, int vertexIndex1, int sectorIndex )
	{
		LevelVertex vertex0 = GetVertex( vertexIndex0 );
		LevelVertex vertex1 = GetVertex( vertexIndex1 );
		if( vertex0 == null || vertex1 == null )
		{
			UnityEngine.Debug.Log( "Can't get vertices!" );
			return null;
		}
		if( vertex0.point == vertex1.point )
		{
			UnityEngine.Debug.Log( "Zero length edge: " + vertex0.point );
			return null;
		}

		long id = GetEdgeId( vertexIndex0, vertexIndex1 );
		LevelEdge edge = GetEdge( id );
		if( edge != null ) return edge;

		edge = new LevelEdge();
		( edge as ILevelItemInternal ).levelGeometry = this;
		( edge as ILevelEdgeInternal ).OnCreated( vertexIndex0, vertexIndex1, sectorIndex );
		_edgeIndices.Add( id, _edges.Count );
		_edges.Add( edge );

		( vertex0 as ILevelVertexInternal ).AddFollowingVertex( vertex1 );
		( vertex1 as ILevelVertexInternal ).AddLeadingVertex( vertex0 );

		return edge;
	}

	protected void DeleteEdge( LevelEdge edge )
	{
		if( edge == null ) return;

		int index = ( edge as ILevelItemInternal ).index;
		if( index < 0 ) return;

		( edge as ILevelEdgeInternal ).OnDeleted();
		_edgeIndices.Remove( ( edge as ILevelItemIdInternal ).id );

		for( int i = index; i < _edges.Count - 1; i++ )
		{
			_edges[i] = _edges[i + 1];
			( _edges[i] as ILevelItemInternal ).index = i;
		}
		_edges.RemoveAt( _edges.Count - 1 );
	}
	
	protected void DeleteEdges( List<long> edgeIds, bool removeVertices = false )
	{
		if( edgeIds == null || edgeIds.Count == 0 ) return;

		List<LevelVertex> deletedVertices = null;
		if( removeVertices ) deletedVertices = new List<LevelVertex>( edgeIds.Count );

		int minIndex = int.MaxValue;
		int deletedEdgeCount = 0;
		for( int i = 0; i < edgeIds.Count; i++ )
		{
			LevelEdge edge = GetEdge( edgeIds[i] );
			if( edge == null ) continue;

			int index = ( edge as ILevelItemInternal ).index;
			if( index < 0 ) continue;

			( edge as ILevelEdgeInternal ).OnDeleted();
			if( deletedVertices != null )
			{
				if( edge.vertex0.leadingEdges <= ( ( i == 0 ) ? 1 : 0 ) && edge.vertex0.followingEdges == 0 )
				{
					deletedVertices.Add( edge.vertex0 );	
				}
			}
			_edgeIndices.Remove( ( edge as ILevelItemIdInternal ).id );

			_edges[index] = null;
			deletedEdgeCount++;
			if( index < minIndex ) minIndex = index;
		}
		
		int jump = 1;
        for( int i = minIndex; i < _edges.Count; i++ )
        {
            int fromIndex = i + jump;
            if( fromIndex >= _edges.Count ) break;

            LevelEdge fromEdge = _edges[fromIndex];
            while( fromEdge == null )
            {
                jump++;
                fromIndex = i + jump;
                if( fromIndex >= _edges.Count ) break;
                fromEdge = _edges[fromIndex];
            }
            if( fromEdge == null ) break;

            _edges[i] = fromEdge;
            ( fromEdge as ILevelItemInternal ).index = i;
        }

		_edges.RemoveRange( _edges.Count - deletedEdgeCount, deletedEdgeCount );
		
		if( deletedVertices != null ) DeleteVertices( deletedVertices, false );
	}
	
	protected List<LevelSector> GetOverlappingSectors( List<IntVector2> points )
	{
		Vector2 boundsMin = new Vector2( float.MaxValue, float.MaxValue );
		Vector2 boundsMax = new Vector2( float.MinValue, float.MinValue );
		for( int i = 0; i < points.Count; i++ )
		{
			Vector2 point = points[i] * 0.03125f;
			if( point.x < boundsMin.x ) boundsMin.x = point.x;
			if( point.y < boundsMin.y ) boundsMin.y = point.y;
			if( point.x > boundsMax.x ) boundsMax.x = point.x;
			if( point.y > boundsMax.y ) boundsMax.y = point.y;
		}

		Vector2 offset = new Vector2( 0.5f, 0.5f ) * 0.0625f;
		boundsMin -= offset;
		boundsMax += offset;
		
		return GetOverlappingSectors( boundsMin, boundsMax );
	}
	
	protected List<LevelSector> GetOverlappingSectors( Vector2 min, Vector2 max )
	{
		Collider2D[] colliders = Physics2D.OverlapAreaAll( min, max, 2048 );
		List<LevelSector> foundSectors = new List<LevelSector>();
		for( int i = 0; i < colliders.Length; i++ )
		{
		    LevelSector sector = GetSectorFromCollider( colliders[i] );
		    if( sector != null ) foundSectors.Add( sector );
		}
		return foundSectors;
	}

	protected LevelSector GetSector( Vector2 point )
	{
		Collider2D collider = Physics2D.OverlapPoint( point, 2048 );
		return GetSectorFromCollider( collider );
	}

	protected LevelSector GetSector( Vector2 point, float radius )
	{
		Collider2D collider = Physics2D.OverlapCircle( point, radius, 2048 );
		return GetSectorFromCollider( collider );
	}

	protected LevelSector GetSectorFromCollider( Collider2D collider )
	{
		if( collider == null ) return null;

		SceneLevelSectorComponent component = collider.GetComponent<SceneLevelSectorComponent>();
		if( component == null ) return null;

		return _sectors[component.sector.index];
	}

	protected void OnChangeVertexIndex( long id, int index )
	{
		if( !_vertexIndices.ContainsKey( id ) ) return;
		_vertexIndices[id] = index;
	}
	
	protected void OnChangeEdgeIndex( long id, int index )
	{
		if( !_edgeIndices.ContainsKey( id ) ) return;
		_edgeIndices[id] = index;
	}

	protected bool OnChangeVertexId( long oldId, long newId )
	{
		if( _vertexIndices.ContainsKey( newId ) ) return false;
		
		int index = GetVertexIndex( oldId );
		if( index < 0 ) return false;
		
		_vertexIndices.Remove( oldId );
		_vertexIndices.Add( newId, index );
		return true;
	}

	protected void OnChangeEdgeId( long oldId, long newId )
	{
		int index = GetEdgeIndex( oldId );
		if( index < 0 ) return;
		
		_edgeIndices.Remove( oldId );
		if( !_edgeIndices.ContainsKey( newId ) ) _edgeIndices.Add( newId, index );
	}
	
	protected long GetVertexId( IntVector2 point )
	{
		TypeConverter converter;
		converter.longValue = 0;
		converter.intValue0 = point.x;
		converter.intValue1 = point.y;
		return converter.longValue;
	}
	
	protected long GetEdgeId( int vertexIndex0, int vertexIndex1 )
	{
		TypeConverter converter;
		converter.longValue = 0;
		converter.intValue0 = vertexIndex0;
		converter.intValue1 = vertexIndex1;
		return converter.longValue;
	}

	protected void PrepareToChangeGeometry( string undoName )
	{
		SampleSceneSectorValues();
	}

	[Conditional("UNITY_EDITOR")]
	protected void RegisterUndo( string name )
	{
	}
	
    public abstract class LevelItemInternal : ILevelItemInternal
    {
        [NonSerialized]
        protected LevelGeometry _levelGeometry;
        
        protected abstract int GetIndex();
        protected abstract void SetIndex( int index );

        LevelGeometry ILevelItemInternal.levelGeometry { get { return GetLevelGeometry(); } set { SetLevelGeometry( value ); } }
        int ILevelItemInternal.index { get { return GetIndex(); } set { SetIndex( value ); } }
        
        protected virtual LevelGeometry GetLevelGeometry()
        {
            return _levelGeometry;
        }
        
        protected virtual void SetLevelGeometry( LevelGeometry geometry )
        {
            _levelGeometry = geometry;
        }

        protected virtual void RegisterUndo( string name )
        {
            _levelGeometry.PrepareToChangeGeometry( name );
        }
    }

    [Serializable]
    public class LevelEdgeInternal : LevelItemInternal, ILevelItemIdInternal, ILevelEdgeInternal
    {
		[HideInInspector, SerializeField]
		protected int _vertexIndex0;
		[HideInInspector, SerializeField]
		protected int _vertexIndex1;
		[HideInInspector, SerializeField]
		protected int _sectorIndex = -1;
		[HideInInspector, SerializeField]
		protected Material _wallMaterial;
			
		long ILevelItemIdInternal.id { get { return GetId(); } }

		int ILevelEdgeInternal.vertexIndex0 { get { return _vertexIndex0; } set { if( _vertexIndex0 == value ) return; long oldId = GetId(); long newId = _levelGeometry.GetEdgeId( value, _vertexIndex1 ); _levelGeometry.OnChangeEdgeId( oldId, newId ); if( _sectorIndex >= 0 ) ( _levelGeometry.GetSector( _sectorIndex ) as ILevelSectorInternal ).UpdateEdgeId( oldId, newId ); _vertexIndex0 = value; } }
		int ILevelEdgeInternal.vertexIndex1 { get { return _vertexIndex1; } set { if( _vertexIndex1 == value ) return; long oldId = GetId(); long newId = _levelGeometry.GetEdgeId( _vertexIndex0, value ); _levelGeometry.OnChangeEdgeId( oldId, newId ); if( _sectorIndex >= 0 ) ( _levelGeometry.GetSector( _sectorIndex ) as ILevelSectorInternal ).UpdateEdgeId( oldId, newId ); _vertexIndex1 = value; } }
		int ILevelEdgeInternal.sectorIndex { get { return _sectorIndex; } set { _sectorIndex = value; } }
		Material ILevelEdgeInternal.wallMaterial { get { return _wallMaterial; } set { _wallMaterial = value; } }

		void ILevelEdgeInternal.OnCreated( int vertexIndex0, int vertexIndex1, int sectorIndex )
		{
			_vertexIndex0 = vertexIndex0;
			_vertexIndex1 = vertexIndex1;
			_sectorIndex = sectorIndex;
		}

		void ILevelEdgeInternal.OnDeleted()
		{
			LevelVertex vertex0 = GetVertex( _vertexIndex0 );
			LevelVertex vertex1 = GetVertex( _vertexIndex1 );
			if( vertex0 != null ) ( vertex0 as ILevelVertexInternal ).RemoveFollowingVertex( _vertexIndex1 );
			if( vertex1 != null ) ( vertex1 as ILevelVertexInternal ).RemoveLeadingVertex( _vertexIndex0 );
		}

		protected override int GetIndex() { return _levelGeometry.GetEdgeIndex( GetId() ); }
		protected override void SetIndex( int index ) { _levelGeometry.OnChangeEdgeIndex( GetId(), index ); }

		protected void SectorSplit( IntVector2 point )
		{
			LevelSector sector = GetSector( _sectorIndex );
			if( sector != null ) ( sector as ILevelSectorInternal ).SplitEdge( this as LevelEdge, point );
		}
		
		protected long GetId() { return _levelGeometry.GetEdgeId( _vertexIndex0, _vertexIndex1 ); }
		protected LevelVertex GetVertex( int index ) { return _levelGeometry.GetVertex( index ); }
		protected LevelVertex GetVertex( IntVector2 point ) { return _levelGeometry.GetVertex( point ); }
		protected LevelEdge GetEdge( long id ) { return _levelGeometry.GetEdge( id ); }
		protected LevelSector GetSector( int index ) { return _levelGeometry.GetSector( index ); }
		protected long GetEdgeId( int vertexIndex0, int vertexIndex1 ) { return _levelGeometry.GetEdgeId( vertexIndex0, vertexIndex1 ); }
    }
    
    [Serializable]
    public abstract class LevelSectorInternal : LevelItemInternal, ILevelSectorInternal
    {
        [NonSerialized]
        protected int _index = -1;
        
        [HideInInspector, SerializeField]
        protected LevelShape _shape;
        [HideInInspector, SerializeField]
        protected List<LevelShape> _holes;
		[HideInInspector, SerializeField]
		protected SceneLevelSector _sceneSector;
		[HideInInspector, SerializeField]
		protected int _floorHeight;
		[HideInInspector, SerializeField]
		protected byte _version;
		[HideInInspector, SerializeField]
		protected Material _floorMaterial;

		SceneLevelSector ILevelSectorInternal.sceneSector { get { return _sceneSector; } }
		
		void ILevelSectorInternal.Create( PolyNode node, LevelSector copySector )
		{
		    PopulateShape( node );
		    if( copySector == null )
		    {
		        Dictionary<LevelSector,int> matches = new Dictionary<LevelSector, int>();
		        if( _shape != null ) _shape.AddNeighboringSectorsToDictionary( matches );
		        if( _holes != null )
		        {
		            for( int i = 0; i < _holes.Count; i++ ) _holes[i].AddNeighboringSectorsToDictionary( matches );
		        }
		        
		        LevelSector foundSector = null;
		        int foundCount = 0;
		        foreach( KeyValuePair<LevelSector,int> kvp in matches )
		        {
		            if( kvp.Value > foundCount )
		            {
		                foundSector = kvp.Key;
		                foundCount = kvp.Value;
		            }
		        }
		        
		        copySector = foundSector;
		    }
		    if( copySector != null )
		    {
		        _floorHeight = copySector._floorHeight;
		        _floorMaterial = copySector._floorMaterial;
		    }
		    
		    CreateSceneSector();
		}
		
		void ILevelSectorInternal.OnDeserialized( int index )
		{
		    _index = index;
		}
		
		void ILevelSectorInternal.Split( List<PolyNode> shapes, List<LevelSectorSplitInfo> splitSectors, Clipper clipper )
		{
		    Split( shapes, splitSectors, clipper );
		}

		bool ILevelSectorInternal.MergeSectors( List<LevelSector> sectors )
		{
			List<List<IntPoint>> points = new List<List<IntPoint>>( _holes.Count + 1 );
			points.Add( GetIntPointsFromShape( _shape ) );
			for( int i = 0; i < _holes.Count; i++ ) points.Add( GetIntPointsFromShape( _holes[i] ) );
			for( int i = 0; i < sectors.Count; i++ )
			{
				points.Add( GetIntPointsFromShape( sectors[i]._shape ) );
				for( int j = 0; j < sectors[i]._holes.Count; j++ ) points.Add( GetIntPointsFromShape( sectors[i]._holes[j] ) );
			}

			PolyTree resultPolyTree = new PolyTree();
			Clipper clipper = new Clipper( 0 );
			clipper.ReverseSolution = true;
			clipper.StrictlySimple = true;
			clipper.AddPaths( points, ClipperLib.PolyType.ptSubject, true );
			clipper.Execute( ClipType.ctUnion, resultPolyTree );

			if( resultPolyTree.ChildCount != 1 ) return false;
			
			AddColinearPointsToList( resultPolyTree.Childs[0].Contour, points, null, null );
			for( int i = 0; i < resultPolyTree.Childs[0].ChildCount; i++ )
			{
				AddColinearPointsToList( resultPolyTree.Childs[0].Childs[i].Contour, points, null, null );
			}

			PopulateShape( resultPolyTree.Childs[0] );
			
			return true;
		}

		void ILevelSectorInternal.UpdateEdgeId( long oldId, long newId )
		{
			if( _shape != null ) ( _shape as ILevelShapeInternal ).UpdateEdgeId( oldId, newId );
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).UpdateEdgeId( oldId, newId );
		}

		bool ILevelSectorInternal.CanDeleteVertex( LevelVertex vertex )
		{
			if( _shape != null && !( _shape as ILevelShapeInternal ).CanDeleteVertex( vertex ) ) return false;
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) if( !( _holes[i] as ILevelShapeInternal ).CanDeleteVertex( vertex ) ) return false;
			return true;
		}
		
		void ILevelSectorInternal.OnDeleted()
		{
			if( _shape != null ) ( _shape as ILevelShapeInternal ).OnDeleted();
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).OnDeleted();
			DestroyImmediate( _sceneSector.gameObject );
		}

		void ILevelSectorInternal.OnMerged()
		{
			DestroyImmediate( _sceneSector.gameObject );
		}

		void ILevelSectorInternal.OnDeleteVertex( long deletedEdgeId0, long deletedEdgeId1, long newEdgeId )
		{
			if( _shape != null ) ( _shape as ILevelShapeInternal ).OnDeleteVertex( deletedEdgeId0, deletedEdgeId1, newEdgeId );
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).OnDeleteVertex( deletedEdgeId0, deletedEdgeId1, newEdgeId );
			RefreshSceneSector( false, true );
		}
		
		void ILevelSectorInternal.OnChangeVertexPosition()
		{
		    RefreshSceneSector( false, true );
		}
		
		void ILevelSectorInternal.SplitEdge( LevelEdge edge, IntVector2 point )
		{
			if( _shape != null ) ( _shape as ILevelShapeInternal ).SplitEdge( edge, point );
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).SplitEdge( edge, point );
		}
		
		public virtual void RefreshSceneSector( bool refreshNeighbors = true, bool force = true )
		{
		    if( _sceneSector == null ) CreateSceneSector();
		    if( !force && ( _sceneSector as ISceneLevelSectorInternal ).version == _version ) return;
		    
		    Vector3 origin;
		    Mesh sectorMesh = Triangulator.CreateMesh( GetAllSectorPoints(), out origin );
		    origin.z = _floorHeight * ( -1.0f / 32.0f );
		    
		    List<SceneLevelSectorComponentWallConfiguration> wallConfigurations = new List<SceneLevelSectorComponentWallConfiguration>();
			if( _shape != null ) AddShapeWallConfigurationsToList( _shape, wallConfigurations );
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) AddShapeWallConfigurationsToList( _holes[i], wallConfigurations );
		    
		    if( _version == byte.MaxValue ) _version = 0;
			else _version++;
		    ISceneLevelSectorInternal sceneSector = _sceneSector;
		    sceneSector.index = _index;
		    sceneSector.SetFloor( sectorMesh, origin, _floorHeight, 11 );
			_sceneSector.SetFloorMaterial( _floorMaterial == null ? _levelGeometry.defaultFloorMaterial : _floorMaterial, false );
		    sceneSector.SetWalls( wallConfigurations );
			_sceneSector.SetWallMaterial( _levelGeometry.defaultWallMaterial, false );
		    sceneSector.version = _version;
		    _sceneSector.gameObject.isStatic = true;

		    if( !refreshNeighbors ) return;
		    
		    List<LevelSector> neighbors = GetNeighboringSectors();
		    for( int i = 0; i < neighbors.Count; i++ ) neighbors[i].RefreshSceneSector( false, true );
		}

		public void SampleSceneSectorValues()
		{
			if( _sceneSector == null ) return;

			_floorMaterial = _sceneSector.GetFloorMaterial();
			int index = 0;
			if( _shape != null ) index = SampleShapeWallMaterials( _shape, index );
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) index = SampleShapeWallMaterials( _holes[i], index );
		}

	    public bool OverlapsShape( IntVector2[] shape )
	    {
			if( _holes != null )
			{
				for( int i = 0; i < _holes.Count; i++ ) if( _holes[i].ContainsShape( shape ) ) return false;
			}
			return _shape.OverlapsShape( shape );
	    }
		
		public List<LevelSector> GetNeighboringSectors()
		{
		    List<LevelSector> neighbors = new List<LevelSector>();
		    if( _shape != null ) _shape.AddNeighboringSectorsToList( neighbors );
		    if( _holes != null )
		    {
		        for( int i = 0; i < _holes.Count; i++ ) _holes[i].AddNeighboringSectorsToList( neighbors );
		    }
		    return neighbors;
		}

		public List<LevelEdge> GetEdges()
		{
			List<LevelEdge> edges = new List<LevelEdge>();
			if( _shape != null ) for( int i = 0; i < _shape.edges; i++ ) edges.Add( _shape[i] );
			if( _holes != null ) for( int h = 0; h < _holes.Count; h++ ) for( int i = 0; i < _holes[h].edges; i++ ) edges.Add( _holes[h][i] );
			return edges;
		}

	    protected override void SetLevelGeometry( LevelGeometry geometry )
	    {
	        base.SetLevelGeometry( geometry );
			if( _shape != null ) ( _shape as ILevelShapeInternal ).levelGeometry = _levelGeometry;
			if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).levelGeometry = _levelGeometry;
	    }

		protected void Split( List<PolyNode> shapes, List<LevelSectorSplitInfo> splitSectors, Clipper clipper )
		{
		    // Split sector means try adding the points of the new shape to the existing edges
		    if( shapes.Count == 0 )
		    {
		        for( int i = 0; i < splitSectors.Count; i++ )
		        {
		            SplitEdgesWithPointList( splitSectors[i].node.Contour );
		            for( int j = 0; j < splitSectors[i].node.ChildCount; j++ )
		            {
		                SplitEdgesWithPointList( splitSectors[i].node.Childs[j].Contour );
		            }
		        }

		        return;
		    }

		    List<List<IntPoint>> sectorPoints = new List<List<IntPoint>>( _holes.Count + 1 );
    		sectorPoints.Add( GetIntPointsFromShape( _shape ) );
		    for( int i = 0; i < _holes.Count; i++ )
		    {
		        sectorPoints.Add( GetIntPointsFromShape( _holes[i] ) );
		    }

		    List<List<IntPoint>> newPoints = new List<List<IntPoint>>( shapes.Count );
		    for( int i = 0; i < shapes.Count; i++ )
		    {
		        newPoints.Add( shapes[i].Contour );
		        for( int j = 0; j < shapes[i].ChildCount; j++ )
		        {
		            newPoints.Add( shapes[i].Childs[j].Contour );
		        }
		    }

		    List<List<IntPoint>> splitSectorPoints = new List<List<IntPoint>>( splitSectors.Count );
		    for( int i = 0; i < splitSectors.Count; i++ )
		    {
		        splitSectorPoints.Add( splitSectors[i].node.Contour );
		        for( int j = 0; j < splitSectors[i].node.ChildCount; j++ )
		        {
		            splitSectorPoints.Add( splitSectors[i].node.Childs[j].Contour );
		        }
		    }

		    clipper.AddPaths( sectorPoints, PolyType.ptSubject, true );
		    clipper.AddPaths( newPoints, PolyType.ptClip, true );

		    // Find the new shapes that don't fit into this sector, and make sure
		    //  that edges are recorded with the new shape
		    PolyTree resultPolyTree = new PolyTree();
		    List<List<IntPoint>> result = new List<List<IntPoint>>();
		    
		    bool firstSplitShapeFound = false;
		    if( clipper.Execute( ClipType.ctDifference, result ) && result.Count > 0 )
		    {
		        clipper.Clear();
				clipper.StrictlySimple = true;
		        clipper.AddPaths( result, PolyType.ptSubject, true );
		        clipper.Execute( ClipType.ctUnion, resultPolyTree );
				clipper.StrictlySimple = false;

		        for( int i = 0; i < resultPolyTree.ChildCount; i++ )
		        {
		            AddColinearPointsToList( resultPolyTree.Childs[i].Contour, sectorPoints, newPoints, splitSectorPoints );
		            for( int j = 0; j < resultPolyTree.Childs[i].ChildCount; j++ )
		            {
		                AddColinearPointsToList( resultPolyTree.Childs[i].Childs[j].Contour, sectorPoints, newPoints, splitSectorPoints );
		            }
		        }

		        if( resultPolyTree.ChildCount > 0 )
		        {
		            PopulateShape( resultPolyTree.Childs[0] );
		            firstSplitShapeFound = true;
		        }
		        for( int i = 1; i < resultPolyTree.ChildCount; i++ )
		        {
		            splitSectors.Add( new LevelSectorSplitInfo( resultPolyTree.Childs[i], this as LevelSector ) );
		        }
		    }

		    clipper.Clear();
	        clipper.AddPaths( sectorPoints, PolyType.ptSubject, true );
	        clipper.AddPaths( newPoints, PolyType.ptClip, true );

		    // Find the new shapes that do fit into this sector, and make sure that
		    //  points are added on edges that intersect the new shapes
		    if( clipper.Execute( ClipType.ctIntersection, result ) && result.Count > 0 )
		    {
		        clipper.Clear();
				clipper.StrictlySimple = true;
			    clipper.AddPaths( result, PolyType.ptSubject, true );
		        clipper.Execute( ClipType.ctUnion, resultPolyTree );
				clipper.StrictlySimple = false;

		        for( int i = 0; i < resultPolyTree.ChildCount; i++ )
		        {
		            AddColinearPointsToList( resultPolyTree.Childs[i].Contour, sectorPoints, newPoints, splitSectorPoints );
		            for( int j = 0; j < resultPolyTree.Childs[i].ChildCount; j++ )
		            {
		                AddColinearPointsToList( resultPolyTree.Childs[i].Childs[j].Contour, sectorPoints, newPoints, splitSectorPoints );
		            }
		        }

				int startIndex = 0;
				if( !firstSplitShapeFound )
				{
					PopulateShape( resultPolyTree.Childs[0] );
					firstSplitShapeFound = true;
					startIndex = 1;
				}

		        for( int i = startIndex; i < resultPolyTree.ChildCount; i++ )
		        {
		            splitSectors.Add( new LevelSectorSplitInfo( resultPolyTree.Childs[i], this as LevelSector ) );
		        }
		    }

		    clipper.Clear();
	        clipper.AddPaths( newPoints, PolyType.ptSubject, true );
	        clipper.AddPaths( sectorPoints, PolyType.ptClip, true );

		    // Find the new shapes that are outside of everything, make sure they are added
		    //  back into the shapes list so we can create new sectors
		    if( clipper.Execute( ClipType.ctDifference, result ) )
		    {
		        if( result.Count > 0 )
		        {
			        clipper.Clear();
					clipper.StrictlySimple = true;
		            clipper.AddPaths( result, PolyType.ptSubject, true );
		            clipper.Execute( ClipType.ctUnion, resultPolyTree );
					clipper.StrictlySimple = false;

		            for( int i = 0; i < resultPolyTree.ChildCount; i++ )
		            {
		                AddColinearPointsToList( resultPolyTree.Childs[i].Contour, null, newPoints, null );
		                for( int j = 0; j < resultPolyTree.Childs[i].ChildCount; j++ )
		                {
		                    AddColinearPointsToList( resultPolyTree.Childs[i].Childs[j].Contour, null, newPoints, null );
		                }
		            }

		            shapes.Clear();
		            for( int i = 0; i < resultPolyTree.ChildCount; i++ )
		            {
		                shapes.Add( resultPolyTree.Childs[i] );
		            }
		        }
		        else
		        {
		            shapes.Clear();
		        }
		    }
		    
		    // Let the new shapes know about the new colinear points on this sector
		    for( int i = 0; i < shapes.Count; i++ )
		    {
		        AddColinearPointsToList( shapes[i].Contour, sectorPoints, null, null );
		        for( int j = 0; j < shapes[i].ChildCount; j++ )
		        {
		            AddColinearPointsToList( shapes[i].Childs[j].Contour, sectorPoints, null, null );
		        }
		    }
		}

		protected void PopulateShape( PolyNode node)
		{
			if( _holes == null ) _holes = new List<LevelShape>();
			
		    List<LevelEdge> oldEdges = new List<LevelEdge>();
		    if( _shape != null ) AddShapeEdgesToList( _shape, oldEdges );
		    for( int i = 0; i < _holes.Count; i++ ) AddShapeEdgesToList( _holes[i], oldEdges );
		    _holes.Clear();

		    _shape = CreateShapeFromPoints( node.Contour );
		    for( int i = 0; i < node.ChildCount; i++ )
		    {
		        AddHole( node.Childs[i].Contour );
		    }

		    HashSet<LevelEdge> newEdges = new HashSet<LevelEdge>();
		    AddShapeEdgesToHashSet( _shape, newEdges );
		    for( int i = 0; i < _holes.Count; i++ ) AddShapeEdgesToHashSet( _holes[i], newEdges );

		    List<long> deleteEdgeIds = new List<long>();
		    for( int i = 0; i < oldEdges.Count; i++ )
		    {
		        if( newEdges.Contains( oldEdges[i] ) ) continue;
		        SampleShapeEdgesFromDeletedEdges( _shape, oldEdges[i] );
		        for( int j = 0; j < _holes.Count; j++ ) SampleShapeEdgesFromDeletedEdges( _holes[j], oldEdges[i] );
		        deleteEdgeIds.Add( ( oldEdges[i] as ILevelItemIdInternal ).id );
		    }

		    _levelGeometry.DeleteEdges( deleteEdgeIds );
		}

		protected void AddHole( List<IntPoint> points )
		{
		    _holes.Add( CreateShapeFromPoints( points ) );
		}

		protected void DeleteHole( int index )
		{
		    ( _holes[index] as ILevelShapeInternal ).OnDeleted();
		    _holes.RemoveAt( index );
		}

		protected LevelShape CreateShapeFromPoints( List<IntPoint> points )
		{
		    List<long> edgeIds = new List<long>( points.Count );
		    LevelVertex last = _levelGeometry.AddVertex( new IntVector2( ( int )points[points.Count - 1].X, ( int )points[points.Count - 1].Y ) );
		    for( int i = 0; i < points.Count; i++ )
		    {
		        IntVector2 point = new IntVector2( ( int )points[i].X, ( int )points[i].Y );
				LevelVertex vertex = _levelGeometry.AddVertex( point );
		        LevelEdge edge = _levelGeometry.AddEdge( last, vertex );
		        ( edge as ILevelEdgeInternal ).sectorIndex = _index;
				edgeIds.Add( GetEdgeId( edge ) );
				last = vertex;
		    }
		    
		    LevelShape shape = new LevelShape();
		    ( shape as ILevelShapeInternal ).levelGeometry = _levelGeometry;
		    ( shape as ILevelShapeInternal ).Create( edgeIds );
		    return shape;
		}

		protected List<IntPoint> GetIntPointsFromShape( LevelShape shape )
		{
		    List<IntPoint> points = new List<IntPoint>( shape.edges );
		    for( int i = 0; i < shape.edges; i++ )
		    {
		        LevelVertex vertex = shape[i].vertex0;
		        IntPoint point = new IntPoint( vertex.point.x, vertex.point.y );
		        points.Add( point );
		    }
		    return points;
		}
		
		protected List<IntVector2> GetGridPointsFromShape( LevelShape shape )
		{
			List<IntVector2> points = new List<IntVector2>( shape.edges );
			for( int i = 0; i < shape.edges; i++ )
			{
				LevelEdge edge = shape[i];
				points.Add( edge.vertex0.point );
			}
			return points;
		}

		protected void SplitEdgesWithPointList( List<IntPoint> points )
		{
		    if( _shape != null ) ( _shape as ILevelShapeInternal ).SplitWithPointList( points );
		    if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).SplitWithPointList( points );
		}
		
		protected void AddColinearPointsToList( List<IntPoint> points, List<List<IntPoint>> originalPoints, List<List<IntPoint>> shapePoints, List<List<IntPoint>> splitSectorPoints )
		{
		    IntVector2 lastPoint = new IntVector2( ( int )points[points.Count - 1].X, ( int )points[points.Count - 1].Y );
		    for( int i = 0; i < points.Count; i++ )
		    {
		        IntVector2 nextPoint = new IntVector2( ( int )points[i].X, ( int )points[i].Y );
		        IntLine2D line = new IntLine2D( lastPoint, nextPoint );
		        
		        IntPoint foundPoint;
		        if( originalPoints != null && AddColinearPointOnLine( line, originalPoints, out foundPoint ) )
		        {
		            points.Insert( i, foundPoint );
		            i--;
		            continue;
		        }
		        if( shapePoints != null && AddColinearPointOnLine( line, shapePoints, out foundPoint ) )
		        {
		            points.Insert( i, foundPoint );
		            i--;
		            continue;
		        }
		        if( splitSectorPoints != null && AddColinearPointOnLine( line, splitSectorPoints, out foundPoint ) )
		        {
		            points.Insert( i, foundPoint );
		            i--;
		            continue;
		        }
		        
		        lastPoint = nextPoint;
		    }
		}

		protected bool AddColinearPointOnLine( IntLine2D line, List<List<IntPoint>> points, out IntPoint foundPoint )
		{
		    for( int j = 0; j < points.Count; j++ )
		    {
		        for( int k = 0; k < points[j].Count; k++ )
		        {
		            IntVector2 checkPoint = new IntVector2( ( int )points[j][k].X, ( int )points[j][k].Y );
					if( line.point0 == checkPoint || line.point1 == checkPoint ) continue;
					if( !line.PointIsOnLine( checkPoint ) ) continue;
		            foundPoint = points[j][k];
		            return true;
		        }
		    }
		    foundPoint = new IntPoint();
		    return false;
		}

		protected void AddShapeWallConfigurationsToList( LevelShape shape, List<SceneLevelSectorComponentWallConfiguration> configurations )
		{
			for( int i = 0; i < shape.edges; i++ ) shape[i].AddWallConfigurationToList( configurations );
		}
		
		protected int SampleShapeWallMaterials( LevelShape shape, int index )
		{
		    for( int i = 0; i < shape.edges; i++ ) index = shape[i].SampleWallMaterialFromList( _sceneSector, index );
		    return index;
		}

		protected void AddShapeEdgesToList( LevelShape shape, List<LevelEdge> edges )
		{
		    for( int i = 0; i < shape.edges; i++ ) edges.Add( shape[i] );
		}

		protected void AddShapeEdgesToHashSet( LevelShape shape, HashSet<LevelEdge> edges )
		{
		    for( int i = 0; i < shape.edges; i++ ) edges.Add( shape[i] );
		}

		protected void SampleShapeEdgesFromDeletedEdges( LevelShape shape, LevelEdge sourceEdge )
		{
			Material edgeMaterial = ( sourceEdge as ILevelEdgeInternal ).wallMaterial;
			if( edgeMaterial == null ) return;

			IntLine2D line = sourceEdge.line;
			for( int i = 0; i < shape.edges; i++ )
			{
		        LevelEdge edge = shape[i];
		        if( ( edge as ILevelEdgeInternal ).wallMaterial != null ) continue;

				IntLine2D edgeLine = edge.line;
				if( !line.Parallel( edgeLine ) ) continue;
				if( line.PointIsOnLine( edgeLine.point0 ) || line.PointIsOnLine( edgeLine.point1 ) )
				{
					( edge as ILevelEdgeInternal ).wallMaterial = edgeMaterial;
				}
			}
		}

		protected List<IntVector2> GetAllSectorPoints()
		{
		    List<IntVector2> points = GetGridPointsFromShape( _shape );
		    if( _holes.Count == 0 ) return points;
		    
		    List<List<IntVector2>> holes = new List<List<IntVector2>>( _holes.Count );
		    foreach( LevelShape hole in _holes )
		    {
					holes.Add( GetGridPointsFromShape( hole ) );
		    }
		    
		    IntPolygon2D.AddHolesToPoints( points, holes );
		    return points;
		}

		protected override int GetIndex() { return _index; }
		
		protected override void SetIndex( int index )
		{
		    _index = index;
		    if( _shape != null ) ( _shape as ILevelShapeInternal ).UpdateSectorIndex( _index );
		    if( _holes != null ) for( int i = 0; i < _holes.Count; i++ ) ( _holes[i] as ILevelShapeInternal ).UpdateSectorIndex( _index );
		    if( _sceneSector != null ) ( _sceneSector as ISceneLevelSectorInternal ).index = _index;
		}

		protected long GetEdgeId( LevelEdge edge ) { return ( edge as ILevelItemIdInternal ).id; }
		
		protected void CreateSceneSector()
		{
		    GameObject sectorObject = new GameObject();
		    _sceneSector = sectorObject.AddComponent<SceneLevelSector>();
		    sectorObject.hideFlags = HideFlags.NotEditable;
		    ( _sceneSector as ISceneLevelSectorInternal ).index = _index;
		}
    }
    
    public class LevelSectorSplitInfo
    {
        public PolyNode node;
        public LevelSector sector;
        
        public LevelSectorSplitInfo( PolyNode node, LevelSector sector )
        {
            this.node = node;
            this.sector = sector;
        }
    }
    
    public class LevelShapeInternal : ILevelShapeInternal
    {
		[HideInInspector, SerializeField]
		protected List<long> _edgeIds;
		[NonSerialized]
		protected LevelGeometry _levelGeometry;
		
		LevelGeometry ILevelShapeInternal.levelGeometry { get { return _levelGeometry; } set { _levelGeometry = value; } }

	    void ILevelShapeInternal.Create( List<long> edgeIds )
	    {
	        _edgeIds = edgeIds;
	    }

	    void ILevelShapeInternal.UpdateEdgeId( long oldId, long newId )
	    {
	        int index = _edgeIds.IndexOf( oldId );
	        if( index < 0 ) return;
	        _edgeIds[index] = newId;
	    }

		void ILevelShapeInternal.OnDeleted()
		{
			_levelGeometry.DeleteEdges( _edgeIds, true );
		}

	    void ILevelShapeInternal.DeleteEdges()
	    {
	        _levelGeometry.DeleteEdges( _edgeIds );
	    }
	    
	    void ILevelShapeInternal.OnDeleteVertex( long deletedEdgeId0, long deletedEdgeId1, long newEdgeId )
	    {
	        int index0 = _edgeIds.IndexOf( deletedEdgeId0 );
	        if( index0 < 0 )
	        {
	            UnityEngine.Debug.Log( "Couldn't find edge id 0" );
	            return;
	        }
	        int index1 = _edgeIds.IndexOf( deletedEdgeId1 );
	        if( index1 < 0 )
	        {
	            UnityEngine.Debug.Log( "Couldn't find edge id 1" );
	            return;
	        }
	        
	        _edgeIds[index0] = newEdgeId;
	        _edgeIds.RemoveAt( index1 );
	    }

		bool ILevelShapeInternal.CanDeleteVertex( LevelVertex vertex )
		{
		    bool shapeUsesVertex = false;
		    for( int i = 0; i < _edgeIds.Count; i++ )
		    {
		        LevelEdge edge = GetEdge( _edgeIds[i] );
		        if( edge == null ) continue;
		        
		        if( edge.vertex0 != vertex ) continue;
		        
		        shapeUsesVertex = true;
		        break;
		    }
		    
		    if( !shapeUsesVertex ) return true;
		    return _edgeIds.Count > 3;
		}
		
		void ILevelShapeInternal.UpdateSectorIndex( int newIndex )
		{
		    if( _edgeIds == null ) return;
		    for( int i = 0; i < _edgeIds.Count; i++ )
		    {
		        LevelEdge edge = GetEdge( _edgeIds[i] );
		        if( edge == null ) return;
		        ( edge as ILevelEdgeInternal ).sectorIndex = newIndex;
		    }
		}

		void ILevelShapeInternal.SplitWithPointList( List<IntPoint> points )
		{
		    for( int i = 0; i < points.Count; i++ )
		    {
		        IntVector2 point = new IntVector2( ( int )points[i].X, ( int )points[i].Y );
		        
		        for( int j = 0; j < _edgeIds.Count; j++ )
		        {
					LevelEdge edge = GetEdge( _edgeIds[j] );
					if( edge == null ) continue;

			        IntLine2D line = edge.line;
					if( line.point0 == point || line.point1 == point ) continue;
					if( !line.PointIsOnLine( point ) ) continue;
		        
					SplitEdgeWithPoint( point, edge, j );
					break;
		        }
		    }
		}

		void ILevelShapeInternal.SplitEdge( LevelEdge edge, IntVector2 point )
		{
			long edgeId = ( edge as ILevelItemIdInternal ).id;
			int edgeIndex = _edgeIds.IndexOf( edgeId );
			if( edgeIndex < 0 ) return;
			SplitEdgeWithPoint( point, edge, edgeIndex );
		}

		protected void SplitEdgeWithPoint( IntVector2 point, LevelEdge edge, int edgeIndex )
		{
			LevelVertex vertex0 = edge.vertex0;
			LevelVertex vertex1 = edge.vertex1;
			int sectorIndex = ( edge as ILevelEdgeInternal ).sectorIndex;
			Material wallMaterial = ( edge as ILevelEdgeInternal ).wallMaterial;

			_levelGeometry.DeleteEdge( edge );
			LevelVertex newVertex = _levelGeometry.AddVertex( point );
			LevelEdge edge0 = _levelGeometry.AddEdge( vertex0, newVertex, sectorIndex );
			LevelEdge edge1 = _levelGeometry.AddEdge( newVertex, vertex1, sectorIndex );
			( edge0 as ILevelEdgeInternal ).wallMaterial = wallMaterial;
			( edge1 as ILevelEdgeInternal ).wallMaterial = wallMaterial;
			_edgeIds.Insert( edgeIndex, ( edge0 as ILevelItemIdInternal ).id );
			_edgeIds[edgeIndex + 1] = ( edge1 as ILevelItemIdInternal ).id;
		}

		protected LevelEdge GetEdge( long id ) { return _levelGeometry.GetEdge( id ); }
		protected long GetEdgeId( LevelEdge edge ) { return ( edge as ILevelItemIdInternal ).id; }
    }

    [Serializable]
    public class LevelVertexInternal : LevelItemInternal, ILevelItemIdInternal, ILevelVertexInternal
    {
		[HideInInspector, SerializeField]
		protected IntVector2 _point;
		[HideInInspector, SerializeField]
		protected List<int> _leadingVertexIndices;
		[HideInInspector, SerializeField]
		protected List<int> _followingVertexIndices;

		long ILevelItemIdInternal.id { get { return GetId(); } }
		bool ILevelVertexInternal.canDelete
		{
			get
			{
			    if( _leadingVertexIndices.Count == 0 && _followingVertexIndices.Count == 0 ) return true;
			    if( _leadingVertexIndices.Count > 2 || _followingVertexIndices.Count > 2 ) return false;
			    if( _leadingVertexIndices.Count != _followingVertexIndices.Count ) return false;
			    
			    for( int i = 0; i < _leadingVertexIndices.Count; i++ )
			    {
			        int matches = 0;
			        for( int j = 0; j < _followingVertexIndices.Count; j++ )
			        {
			            if( _leadingVertexIndices[i] != _followingVertexIndices[j] ) matches++;
			        }
			        if( matches != 1 ) return false;
			    }

			    LevelVertex vertex = GetVertex( GetIndex() );
			    if( _followingVertexIndices.Count > 0 || _leadingVertexIndices.Count > 0 )
			    {
			        List<LevelSector> neighbors = GetBorderingSectors();
			        for( int i = 0; i < neighbors.Count; i++ )
			        {
			            if( !( neighbors[i] as ILevelSectorInternal ).CanDeleteVertex( vertex ) ) return false;
			        }
			    }

			    return true;
			}
		}

		void ILevelVertexInternal.AddFollowingVertex( LevelVertex vertex ) { ( this as ILevelVertexInternal ).AddFollowingVertex( ( vertex as ILevelItemInternal ).index ); }
		void ILevelVertexInternal.RemoveFollowingVertex( LevelVertex vertex ) { ( this as ILevelVertexInternal ).RemoveFollowingVertex( ( vertex as ILevelItemInternal ).index ); }
		void ILevelVertexInternal.AddLeadingVertex( LevelVertex vertex ) { ( this as ILevelVertexInternal ).AddLeadingVertex( ( vertex as ILevelItemInternal ).index ); }
		void ILevelVertexInternal.RemoveLeadingVertex( LevelVertex vertex ) { ( this as ILevelVertexInternal ).RemoveLeadingVertex( ( vertex as ILevelItemInternal ).index ); }

		void ILevelVertexInternal.AddFollowingVertex( int vertexIndex ) { if( _followingVertexIndices.Contains( vertexIndex ) ) return; _followingVertexIndices.Add( vertexIndex ); }
		void ILevelVertexInternal.RemoveFollowingVertex( int vertexIndex ) { _followingVertexIndices.Remove( vertexIndex ); }
		void ILevelVertexInternal.AddLeadingVertex( int vertexIndex ) { if( _leadingVertexIndices.Contains( vertexIndex ) ) return; _leadingVertexIndices.Add( vertexIndex ); }
		void ILevelVertexInternal.RemoveLeadingVertex( int vertexIndex ) { _leadingVertexIndices.Remove( vertexIndex ); }

		void ILevelVertexInternal.OnDeleted()
		{
			if( _leadingVertexIndices.Count == 0 && _followingVertexIndices.Count == 0 ) return;
			if( _leadingVertexIndices.Count > 2 || _followingVertexIndices.Count > 2 ) return;
			if( _leadingVertexIndices.Count != _followingVertexIndices.Count ) return;

			List<long> deleteEdgeIds = new List<long>( _leadingVertexIndices.Count + _followingVertexIndices.Count );
			int index = GetIndex();
			for( int i = 0; i < _leadingVertexIndices.Count; i++ )
			{
				int matchingIndex = -1;
				for( int j = 0; j < _followingVertexIndices.Count; j++ )
				{
					if( _leadingVertexIndices[i] != _followingVertexIndices[j] )
					{
						matchingIndex = _followingVertexIndices[j];
						break;
					}
				}
				if( matchingIndex < 0 )
				{
					UnityEngine.Debug.Log( "Bad matching index" );
					return;
				}

				long beforeEdgeId = _levelGeometry.GetEdgeId( _leadingVertexIndices[i], index );
				long afterEdgeId = _levelGeometry.GetEdgeId( index, matchingIndex );
				LevelEdge edge = _levelGeometry.GetEdge( beforeEdgeId );
				LevelSector sector = edge.sector;
				
			    LevelEdge newEdge = _levelGeometry.AddEdge( _leadingVertexIndices[i], matchingIndex, ( sector as ILevelItemInternal ).index );
			    long newEdgeId = ( newEdge as ILevelItemIdInternal ).id;

			    deleteEdgeIds.Add( beforeEdgeId );
			    deleteEdgeIds.Add( afterEdgeId );
			    ( sector as ILevelSectorInternal ).OnDeleteVertex( beforeEdgeId, afterEdgeId, newEdgeId );
			}

			_levelGeometry.DeleteEdges( deleteEdgeIds );
		}

		protected override int GetIndex() { return _levelGeometry.GetVertexIndex( GetId() ); }

		protected override void SetIndex( int index )
		{
			int curIndex = GetIndex();
			
			for( int i = 0; i < _followingVertexIndices.Count; i++ )
			{
				LevelEdge edge = _levelGeometry.GetEdge( curIndex, _followingVertexIndices[i] );
				if( edge != null )
				{
					( edge as ILevelEdgeInternal ).vertexIndex0 = index;
					_levelGeometry.GetVertex( _followingVertexIndices[i] ).ChangeLeadingVertexIndex( curIndex, index );
				}
			}
			
			for( int i = 0; i < _leadingVertexIndices.Count; i++ )
			{
				LevelEdge edge = _levelGeometry.GetEdge( _leadingVertexIndices[i], curIndex );
				if( edge != null )
				{
					( edge as ILevelEdgeInternal ).vertexIndex1 = index;
					_levelGeometry.GetVertex( _leadingVertexIndices[i] ).ChangeFollowingVertexIndex( curIndex, index );
				}
			}
			
			_levelGeometry.OnChangeVertexIndex( GetId(), index );
		}
		
		protected void SetPoint( IntVector2 point )
		{
		    if( _point == point ) return;
			
			RegisterUndo( "Move Vertex" );
			
		    long oldId = _levelGeometry.GetVertexId( _point );
		    long newId = _levelGeometry.GetVertexId( point );
		    if( !_levelGeometry.OnChangeVertexId( oldId, newId ) ) return;
		    
		    _point = point;
		    
		    int vertexIndex = GetIndex();
		    for( int i = 0; i < _followingVertexIndices.Count; i++ )
		    {
		        LevelEdge edge = _levelGeometry.GetEdge( vertexIndex, _followingVertexIndices[i] );
		        if( edge == null ) continue;
		        
		        LevelSector sector = edge.sector;
		        if( sector == null ) continue;
		
		        ( sector as ILevelSectorInternal ).OnChangeVertexPosition();
		    }
		    
		    for( int i = 0; i < _leadingVertexIndices.Count; i++ )
		    {
		        LevelEdge edge = _levelGeometry.GetEdge( _leadingVertexIndices[i], vertexIndex );
		        if( edge == null ) continue;
		        
		        LevelSector sector = edge.sector;
		        if( sector == null ) continue;
		
		        ( sector as ILevelSectorInternal ).OnChangeVertexPosition();
		    }
		}
		
		protected long GetId() { return _levelGeometry.GetVertexId( _point ); }
		protected bool ChangeVertexId( long oldId, long newId ) { return _levelGeometry.OnChangeVertexId( oldId, newId ); }

		protected void ChangeFollowingVertexIndex( int oldIndex, int newIndex ) { ChangeVertexIndex( _followingVertexIndices, oldIndex, newIndex ); }
		protected void ChangeLeadingVertexIndex( int oldIndex, int newIndex ) { ChangeVertexIndex( _leadingVertexIndices, oldIndex, newIndex ); }

		protected void ChangeVertexIndex( List<int> indices, int oldIndex, int newIndex )
		{
		    if( oldIndex == newIndex ) return;
		    int index = indices.IndexOf( oldIndex );
		    if( index < 0 ) return;
		    indices[index] = newIndex;
		}

		protected List<LevelSector> GetBorderingSectors()
		{
		    List<LevelSector> sectors = new List<LevelSector>( _leadingVertexIndices.Count + _followingVertexIndices.Count );
		    
		    int vertexIndex = GetIndex();
		    for( int i = 0; i < _leadingVertexIndices.Count; i++ )
		    {
		        LevelEdge edge = _levelGeometry.GetEdge( _leadingVertexIndices[i], vertexIndex );
		        if( edge == null ) continue;
		        LevelSector sector = edge.sector;
		        if( !sectors.Contains( sector ) ) sectors.Add( sector );
		    }
		    
		    for( int i = 0; i < _followingVertexIndices.Count; i++ )
		    {
		        LevelEdge edge = _levelGeometry.GetEdge( vertexIndex, _followingVertexIndices[i] );
		        if( edge == null ) continue;
		        LevelSector sector = edge.sector;
		        if( !sectors.Contains( sector ) ) sectors.Add( sector );
		    }
		    
		    return sectors;
		}
		
		protected LevelVertex GetVertex( int index ) { return _levelGeometry.GetVertex( index ); }
		protected LevelEdge GetEdge( int vertexIndex0, int vertexIndex1 ) { return _levelGeometry.GetEdge( vertexIndex0, vertexIndex1 ); }
		protected long GetVertexId( IntVector2 point ) { return _levelGeometry.GetVertexId( point ); }
    }
    
    protected interface ILevelItemIdInternal
    {
        long id { get; }
    }

    protected interface ILevelItemInternal
    {
        LevelGeometry levelGeometry { get; set; }
        int index { get; set; }
    }

    protected interface ILevelVertexInternal
    {
        bool canDelete { get; }

        void AddFollowingVertex( LevelVertex vertex );
        void RemoveFollowingVertex( LevelVertex vertex );
        void AddLeadingVertex( LevelVertex vertex );
        void RemoveLeadingVertex( LevelVertex vertex );

        void AddFollowingVertex( int vertexIndex );
        void RemoveFollowingVertex( int vertexIndex );
        void AddLeadingVertex( int vertexIndex );
        void RemoveLeadingVertex( int vertexIndex );

        void OnDeleted();
    }

    protected interface ILevelSectorInternal
    {
		SceneLevelSector sceneSector { get; }

		void Create( PolyNode node, LevelSector copySector );
        void OnDeserialized( int index );

        void Split( List<PolyNode> shapes, List<LevelSectorSplitInfo> splitSectors, Clipper clipper );
		bool MergeSectors( List<LevelSector> sectors );
		
		void UpdateEdgeId( long oldId, long newId );
		bool CanDeleteVertex( LevelVertex vertex );
		void OnDeleted();
		void OnMerged();
		void OnDeleteVertex( long deletedEdgeId0, long deletedEdgeId1, long newEdgeId );
		void OnChangeVertexPosition();
		void SplitEdge( LevelEdge edge, IntVector2 point );
    }

    protected interface ILevelEdgeInternal
    {
		int vertexIndex0 { get; set; }
		int vertexIndex1 { get; set; }
		int sectorIndex { get; set; }
		Material wallMaterial { get; set; }

		void OnCreated( int vertexIndex0, int vertexIndex1, int sectorIndex );
		void OnDeleted();
    }
    
    protected interface ILevelShapeInternal
    {
        LevelGeometry levelGeometry { get; set; }

        void Create( List<long> edgeIds );
        void UpdateEdgeId( long oldId, long newId );
        void OnDeleted();
        void DeleteEdges();
        bool CanDeleteVertex( LevelVertex vertex );
        void OnDeleteVertex( long deletedEdgeId0, long deletedEdgeId1, long newEdgeId );
        void UpdateSectorIndex( int newIndex );
        void SplitWithPointList( List<IntPoint> points );
        void SplitEdge( LevelEdge edge, IntVector2 point );
    }
    
    private interface ISceneLevelSectorInternal
    {
        int index { get; set; }
        byte version { get; set; }
        Mesh floorMesh { get; }
        
        void SetFloor( Mesh floorMesh, Vector3 center, int height, int layer );
        void SetWalls( List<SceneLevelSectorComponentWallConfiguration> configurations );
    }

	protected interface ISceneLevelSectorComponentInternal
	{
		Mesh mesh { get; set; }
		SceneLevelSector sector { get; set; }
	}

	public abstract class SceneLevelSectorComponentInternal : MonoBehaviour, ISceneLevelSectorComponentInternal
	{
		[SerializeField]
		protected SceneLevelSector _sector;
		
		Mesh ISceneLevelSectorComponentInternal.mesh { get { return GetMesh(); } set { SetMesh( value ); } }
		SceneLevelSector ISceneLevelSectorComponentInternal.sector { get { return _sector; } set { _sector = value; } }

		protected abstract Mesh GetMesh();
		protected abstract void SetMesh( Mesh mesh );
	}

	public abstract class SceneLevelSectorInternal : MonoBehaviour, ISceneLevelSectorInternal
	{
		[SerializeField]
		protected SceneLevelSectorComponent _floor;
		[SerializeField]
		protected List<SceneLevelSectorComponent> _walls;
		[SerializeField]
		protected int _index = -1;
		[HideInInspector, SerializeField]
		protected byte _version;
		
		int ISceneLevelSectorInternal.index { get { return _index; } set { if( _index == value ) return; _index = value; base.gameObject.name = "Sector_" + _index; } }
		byte ISceneLevelSectorInternal.version { get { return _version; } set { _version = value; } }
		Mesh ISceneLevelSectorInternal.floorMesh { get { return ( _floor as ISceneLevelSectorComponentInternal ).mesh; } }

	    void ISceneLevelSectorInternal.SetFloor( Mesh floorMesh, Vector3 center, int height, int layer )
	    {
	        if( _floor == null ) _floor = CreateLevelSectorComponent( "Floor" );
	        base.transform.position = center;
	
	        _floor.gameObject.hideFlags = HideFlags.NotEditable;
	        _floor.gameObject.layer = layer;
	        ( _floor as ISceneLevelSectorComponentInternal ).mesh = floorMesh;
	        ( _floor as ISceneLevelSectorComponentInternal ).sector = this as SceneLevelSector;
	        _floor.RecalculateCollider( SceneLevelSectorComponentCollisionType.Surface );
	        _floor.transform.localPosition = Vector3.zero;
	    }
	    
	    void ISceneLevelSectorInternal.SetWalls( List<SceneLevelSectorComponentWallConfiguration> configurations )
	    {
	        if( _walls == null ) _walls = new List<SceneLevelSectorComponent>();
	        if( _walls.Count > configurations.Count )
	        {
	            for( int i = configurations.Count; i < _walls.Count; i++ )
	            {
	                DestroyImmediate( _walls[i].gameObject );
	            }
	            _walls.RemoveRange( configurations.Count, _walls.Count - configurations.Count );
	        }
	        if( _walls.Count < configurations.Count )
	        {
	            for( int i = _walls.Count; i < configurations.Count; i++ )
	            {
	                _walls.Add( CreateLevelSectorComponent( "Wall_" + i ) );
	            }
	        }
	
	        for( int i = 0; i < _walls.Count; i++ )
	        {
	            _walls[i].gameObject.hideFlags = HideFlags.NotEditable;
	            _walls[i].gameObject.layer = configurations[i].layer;
 
				( _walls[i] as ISceneLevelSectorComponentInternal ).mesh = configurations[i].mesh;
    
	            ( _walls[i] as ISceneLevelSectorComponentInternal ).sector = this as SceneLevelSector;
				if( configurations[i].material != null ) _walls[i].GetComponent<MeshRenderer>().sharedMaterial = configurations[i].material;
				_walls[i].RecalculateCollider( SceneLevelSectorComponentCollisionType.Wall );
				_walls[i].transform.position = configurations[i].center;
			}
	    }
	
	    protected SceneLevelSectorComponent CreateLevelSectorComponent( string name )
	    {
	        GameObject portalObject = new GameObject( name );
	        portalObject.transform.parent = transform;
		
	        portalObject.isStatic = true;

	        return portalObject.AddComponent<SceneLevelSectorComponent>();
	    }
	}
}
