/*
 * On Awake, builds this object's water mesh from its PolygonCollider2D outline and assigns it to
 * the MeshFilter; objects without a MeshFilter are left unchanged.
 */
using TriangleNet;
using UnityEngine;

namespace Game
{
    [RequireComponent(typeof(PolygonCollider2D))]
    public class Water : MonoBehaviour
    {
        public WaterMeshGenerator waterMeshGenerator;

        protected void Awake()
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();

            if (meshFilter == null)
                return;

            PolygonCollider2D polygonCollider2D = GetComponent<PolygonCollider2D>();

            // waterMeshGenerator must be assigned; the collider points are local-space, so the
            // mesh lines up with the collider.
            meshFilter.sharedMesh = waterMeshGenerator.GetWaterMesh(polygonCollider2D.points);
        }
    }
}
