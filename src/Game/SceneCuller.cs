/*
 * At startup this collects mesh renderers on the layers in a fixed mask and snaps their combined
 * bounds to a grid of square cells of containerSize. Each renderer is registered in every cell its
 * bounds cover, and all of them are disabled. While a player controller is known, Update compares
 * the block of cells within visibleContainerRange of the player with the previous block. When the
 * block changes, it disables the old block's renderers and then enables the new one's. The
 * controller arrives through static TankPlayerController events, subscribed in Awake and removed
 * in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class SceneCuller : MonoBehaviour
	{
		public float containerSize;
		public int visibleContainerRange;

		private List<MeshRenderer>[,] _renderers = null;
		private Bounds _bounds = new Bounds();

		private IntRect _previousRect;

		private TankPlayerController _controller = null;

		protected void Awake()
		{
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}

		protected void Start()
		{
			MeshRenderer[] allRenderers = FindObjectsOfType<MeshRenderer>();
			List<MeshRenderer> sceneRenderers = new List<MeshRenderer>(allRenderers.Length);
			// Only renderers whose layer bit is set in this mask are culled; every other renderer
			// is left untouched.
			int layerMask = 4218880;
			for (int i = 0; i < allRenderers.Length; i++)
			{
				if (((1 << allRenderers[i].gameObject.layer) & layerMask) != 0)
				{
					sceneRenderers.Add(allRenderers[i]);
				}
			}

			// A default Bounds is a zero-size box at the origin, so the grid always reaches the
			// world origin as well.
			_bounds = new Bounds();
			for (int i = 0; i < sceneRenderers.Count; i++)
			{
				_bounds.Encapsulate(sceneRenderers[i].bounds);
			}

			// Worked example with containerSize 10: min x of -3 floors to cell -1, and max x of 25
			// ceils to cell 3. The bounds then become -10..30.
			Vector2 bottomLeftContainer = new Vector2(Mathf.Floor(_bounds.min.x / containerSize), Mathf.Floor(_bounds.min.y / containerSize));
			Vector2 topRightContainer = new Vector2(Mathf.Ceil(_bounds.max.x / containerSize), Mathf.Ceil(_bounds.max.y / containerSize));

			_bounds.min = bottomLeftContainer * containerSize;
			_bounds.max = topRightContainer * containerSize;

			// The +1 keeps a point lying exactly on the max edge in range. In the example, (30 -
			// -10) / 10 = 4 is a valid index into 5 columns.
			_renderers = new List<MeshRenderer>[Mathf.RoundToInt(topRightContainer.x - bottomLeftContainer.x) + 1, Mathf.RoundToInt(topRightContainer.y - bottomLeftContainer.y) + 1];
			for (int i = 0; i < sceneRenderers.Count; i++)
			{
				IntRect rect = GetContainerRange(sceneRenderers[i].bounds);

				// Both ends are inclusive, so a renderer spanning several cells is listed in each
				// one.
				for (int x = rect.xMin; x <= rect.xMax; x++)
				{
					for (int y = rect.yMin; y <= rect.yMax; y++)
					{
						if (_renderers[x, y] == null)
						{
							_renderers[x, y] = new List<MeshRenderer>();
						}

						_renderers[x, y].Add(sceneRenderers[i]);
					}
				}

				// Every culled renderer starts hidden; Update enables only those near the player.
				sceneRenderers[i].enabled = false;
			}
		}

		protected void Update()
		{
			if (_controller == null)
				return;

			Vector2 playerPosition = _controller.player.position;
			IntRect currentRect = GetContainerRange(playerPosition);

			if (_previousRect.xMin == currentRect.xMin && _previousRect.xMax == currentRect.xMax && _previousRect.yMin == currentRect.yMin && _previousRect.yMax == currentRect.yMax)
				return;

			// Disabling runs before enabling, so cells shared by the old and new blocks end up
			// enabled.
			for (int x = _previousRect.xMin; x <= _previousRect.xMax; x++)
			{
				for (int y = _previousRect.yMin; y <= _previousRect.yMax; y++)
				{
					if (_renderers[x, y] != null)
					{
						for (int i = 0; i < _renderers[x, y].Count; i++)
						{
							_renderers[x, y][i].enabled = false;
						}
					}
				}
			}

			for (int x = currentRect.xMin; x <= currentRect.xMax; x++)
			{
				for (int y = currentRect.yMin; y <= currentRect.yMax; y++)
				{
					if (_renderers[x, y] != null)
					{
						for (int i = 0; i < _renderers[x, y].Count; i++)
						{
							_renderers[x, y][i].enabled = true;
						}
					}
				}
			}

			_previousRect = currentRect;
		}

		private void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;
		}

		private void OnControllerRemoved(TankPlayerController controller)
		{
			// Any removal clears the tracked controller. The renderers already enabled stay
			// enabled until a controller is added again.
			_controller = null;
		}

		private IntRect GetContainerRange(Vector2 position)
		{
			IntVector2 center = GetContainer(position);

			// The block is clamped to the grid. For example, centre x 1 with range 2 gives columns
			// max(-1, 0) = 0 to 3.
			return new IntRect(Mathf.Max(center.x - visibleContainerRange, 0), Mathf.Min(center.x + visibleContainerRange, _renderers.GetLength(0) - 1), Mathf.Max(center.y - visibleContainerRange, 0), Mathf.Min(center.y + visibleContainerRange, _renderers.GetLength(1) - 1));
		}

		private IntRect GetContainerRange(Bounds bounds)
		{
			IntVector2 min = GetContainer(bounds.min);
			IntVector2 max = GetContainer(bounds.max);

			return new IntRect(min.x, max.x, min.y, max.y);
		}

		private IntVector2 GetContainer(Vector2 position)
		{
			// Cells are counted from the snapped grid minimum. For example, x = 12 with min -10
			// and size 10 gives floor(2.2) = 2.
			return new IntVector2(Mathf.FloorToInt((position.x - _bounds.min.x) / containerSize), Mathf.FloorToInt((position.y - _bounds.min.y) / containerSize));
		}

		protected void OnDrawGizmos()
		{
			// Editor-only visual of the current block, drawn only while a controller is tracked.
			if (_controller == null)
				return;

			IntRect rect = GetContainerRange(_controller.player.position);
			Vector2 min = _bounds.min + new Vector3(rect.xMin * containerSize, rect.yMin * containerSize);
			Vector2 max = _bounds.min + new Vector3(rect.xMax * containerSize, rect.yMax * containerSize);

			Gizmos.DrawWireCube(Vector2.Lerp(min, max, 0.5f), max - min);
		}
	}
}
