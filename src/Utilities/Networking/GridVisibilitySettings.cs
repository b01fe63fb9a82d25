/*
 * A Unity asset, made from the editor's create menu, holding a grid space size and an integer
 * update range.
 */
using UnityEngine;

namespace Utilities.Networking
{
    [CreateAssetMenu(fileName = "GridVisibilitySettings", menuName = "Networking/Grid Visibility Settings")]
    public class GridVisibilitySettings : ScriptableObject
    {
        public float gridSpaceSize;
        public int updateRange;
    }
}
