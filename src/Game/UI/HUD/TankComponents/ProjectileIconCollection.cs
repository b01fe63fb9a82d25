/*
 * Lays out up to maxProjectilesPerRow × maxProjectileRows copies of one sprite as a centred grid
 * that shows a projectile count. Awake builds the whole pool of icon objects once.
 * SetProjectileCount then positions, sizes and activates the first N icons and deactivates the
 * rest.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace Game.UI.HUD.TankComponents {
  public class ProjectileIconCollection : MonoBehaviour {
    public int maxProjectilesPerRow = 6;
    public int maxProjectileRows = 2;
    public Sprite projectileIcon;

    protected RectTransform _rectTransform;
    protected RectTransform[] _projectileIcons;
    protected Vector2 _defaultImageSize;
    protected int _maxProjectileIcons;
    protected int _projectileCount;

    protected void Awake() {
      _maxProjectileIcons = maxProjectilesPerRow * maxProjectileRows;

      _rectTransform = GetComponent<RectTransform>();
      _projectileIcons = new RectTransform[_maxProjectileIcons];
      // -1 differs from any count of zero or more, so the first SetProjectileCount call always
      // lays out the icons.
      _projectileCount = -1;

      _defaultImageSize = projectileIcon.rect.size;

      for (int projectileIndex = 0; projectileIndex < _projectileIcons.Length; projectileIndex++) {
        var gameObject = new GameObject("icon", typeof(RectTransform));
        var image = gameObject.AddComponent<Image>();
        image.sprite = projectileIcon;
        _projectileIcons[projectileIndex] = gameObject.GetComponent<RectTransform>();
        _projectileIcons[projectileIndex].SetParent(_rectTransform);
      }
    }

    public void SetProjectileCount(int projectileCount) {
      projectileCount = Mathf.Min(projectileCount, _projectileIcons.Length);

      if (_projectileCount == projectileCount) {
        return;
      }

      _projectileCount = projectileCount;

      // Rows are spread evenly, with the remainder in the last row. For 7 icons and 6 per row:
      // rows = 6/6 + 1 = 2, projectilesPerRow = 3, and rowOverflow = 7 - 3 = 4. rowOverflow is
      // never smaller than projectilesPerRow, so it sets the width limit. A count of 0 gives one
      // empty row and no icons.
      int rows = ((projectileCount - 1) / maxProjectilesPerRow) + 1;
      int projectilesPerRow = projectileCount / rows;
      int rowOverflow = projectileCount - ((rows - 1) * projectilesPerRow);

      var area = _rectTransform.rect;
      float tileMaximumWidth = area.size.x / rowOverflow;
      float tileMaximumHeight = area.size.y / rows;

      float tileWidthScale = Mathf.Min(tileMaximumWidth / _defaultImageSize.x, 1.0f);
      float tileHeightScale = Mathf.Min(tileMaximumHeight / _defaultImageSize.y, 1.0f);
      // One uniform scale fits both limits and is capped at 1, so icons never grow past the
      // sprite's own size.
      float tileScale = tileWidthScale < tileHeightScale ? tileWidthScale : tileHeightScale;
      float imageWidth = _defaultImageSize.x * tileScale;
      float imageHeight = _defaultImageSize.y * tileScale;

      // Rows stack upward from a start offset that centres the block on this rect's pivot. For
      // example, two rows of height 20 sit at y = -10 and y = +10, with the fuller last row on
      // top.
      float startY = -imageHeight * ((rows - 1) * 0.5f);
      int imageIndex = 0;

      for (int rowIndex = 0; rowIndex < rows; rowIndex++) {
        int rowWidth;

        if (rowIndex < rows - 1) {
          rowWidth = projectilesPerRow;
        } else {
          rowWidth = rowOverflow;
        }

        float startX = -imageWidth * ((rowWidth - 1) * 0.5f);

        for (int rowItemIndex = 0; rowItemIndex < rowWidth; rowItemIndex++) {
          _projectileIcons[imageIndex].gameObject.SetActive(true);

          _projectileIcons[imageIndex].localPosition = new Vector3(startX + (rowItemIndex * imageWidth), startY + (rowIndex * imageHeight));
          _projectileIcons[imageIndex].sizeDelta = new Vector2(imageWidth, imageHeight);

          imageIndex++;
        }
      }

      for (int imageRemovalIndex = imageIndex; imageRemovalIndex < _projectileIcons.Length; imageRemovalIndex++) {
        _projectileIcons[imageRemovalIndex].gameObject.SetActive(false);
      }
    }
  }
}
