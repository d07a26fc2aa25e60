/*
 * Runs in edit mode as well as play mode; Start caches the PolygonCollider2D and MeshFilter that
 * the RequireComponent attributes guarantee exist on the object.
 */
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class PolygonMesh2D : MonoBehaviour
{
    public PolygonCollider2D polygon;
    protected MeshFilter meshFilter;
    public float distanceBetweenPoints = 0.3f;
    int pathIndex;
    public float zPosition;

    void Start()
    {
        polygon = gameObject.GetComponent<PolygonCollider2D>();
        meshFilter = gameObject.GetComponent<MeshFilter>();

    }
}
