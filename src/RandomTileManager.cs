/*
 * Keeps a square of (2·tileDepth+1)^2 randomly chosen tile instances around a moving point. It
 * repositions them only when the point crosses into another tile cell. This class is not a
 * MonoBehaviour, so UpdateTiles calls Awake itself when _tiles is null. Each world cell maps to a
 * fixed slot, (cell + tileDepth) modulo the diameter, so tiles that stay in range keep their
 * positions and only the tiles that leave are moved to the other side.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomTileManager
{
    public Transform[] tilePrefabs;
    public float tileSize;
    public int tileDepth;

    protected List<Transform> _tiles;

    protected int _previousXPosition;
    protected int _previousYPosition;

    protected void Awake()
    {
        int diameter = 1 + tileDepth * 2;
        int tileCount = diameter * diameter;
        _tiles = new List<Transform>(tileCount);

        for (int i = 0; i < tileCount; i++)
        {
            Transform tile = GameObject.Instantiate(tilePrefabs[UnityEngine.Random.Range(0, tilePrefabs.Length)]);
            _tiles.Add(tile);
        }

        // Matches the placement around (0,0) just below, so UpdateTiles skips work until the point
        // leaves the central cell.
        _previousXPosition = 0;
        _previousYPosition = 0;
        PositionAroundPoint(0, 0);
    }

    public void UpdateTiles(Vector3 centerPosition)
    {
        if (_tiles == null)
        {
            Awake();
        }
        // Rounds to the nearest cell: with tileSize 10, x = 14 gives 1 and x = 16 gives 2.
        int xTileCenter = Mathf.RoundToInt(centerPosition.x / tileSize);
        int yTileCenter = Mathf.RoundToInt(centerPosition.y / tileSize);
        if (xTileCenter == _previousXPosition && yTileCenter == _previousYPosition)
        {
            return;
        }
        PositionAroundPoint(xTileCenter, yTileCenter);
        _previousXPosition = xTileCenter;
        _previousYPosition = yTileCenter;
    }

    protected void PositionAroundPoint(int xCenter, int yCenter)
    {
        int xTile = xCenter - tileDepth;
        int yTile = yCenter - tileDepth;
        int diameter = 1 + tileDepth * 2;
        // C# % keeps the sign of the dividend, so a negative center gives a negative remainder,
        // and the checks below wrap it. For example, with a diameter of 3, xCenter = -4 gives -1,
        // and x = 0 then maps to slot 2.
        int modX = xCenter % diameter;
        int modY = yCenter % diameter;

        for (int x = 0; x < diameter; x++)
        {
            int xModIndex = x + modX;
            if (xModIndex < 0)
            {
                xModIndex += diameter;
            }
            if (xModIndex >= diameter)
            {
                xModIndex -= diameter;
            }
            for (int y = 0; y < diameter; y++)
            {
                int yModIndex = y + modY;
                if (yModIndex < 0)
                {
                    yModIndex += diameter;
                }
                if (yModIndex >= diameter)
                {
                    yModIndex -= diameter;
                }
                // Tiles are centered on half steps, (cell + 0.5) · tileSize, at a fixed z of 0.25.
                _tiles[xModIndex * diameter + yModIndex].position = new Vector3((xTile + x + 0.5f) * tileSize, (yTile + y + 0.5f) * tileSize, 0.25f);
            }
        }
    }
}
