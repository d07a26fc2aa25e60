/**
 * INSTRUCTIONS: This script will generate the vertices & tris necessary to 
 * create a polygon collider mesh in Unity3D. Simply pass a list of Vec2s 
 * (points) that represent the area to be filled. The list of points SHOULD be 
 * in clockwise order, as this script is hard-coded to such.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Ear-clipping triangulation of a simple polygon into mesh index triples.
/// </summary>
class Triangulator
{
    List<Vector2> mPoints = new List<Vector2>();
    public Triangulator(Vector2[] points)
    {
        mPoints = new List<Vector2>(points);
    }

    /**
     * Triangulate will return an array of integers that represent the points.
     * Every 3 elements form a triangle. Feed these points into the mesh to
     * get a polygon shape.
     */
    public int[] Triangulate()
    {
        List<int> indices = new List<int>();

        int n = mPoints.Count;
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // Negative signed area means the opposite winding, so vertices are walked backward to keep
        // one orientation.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // Loop guard: if 2*nv tries pass without clipping an ear, the polygon is degenerate and
        // partial output is returned.
        int count = 2 * nv;
        for (int m = 0, v = nv - 1; nv > 2; )
        {
            if ((count--) <= 0)
                return indices.ToArray();

            int u = v;
            if (nv <= u)
                u = 0;
            v = u + 1;
            if (nv <= v)
                v = 0;
            int w = v + 1;
            if (nv <= w)
                w = 0;

            // u, v, w are consecutive positions in the remaining ring, wrapping past nv back to 0.
            if (Snip(u, v, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[v];
                c = V[w];
                indices.Add(a);
                indices.Add(b);
                indices.Add(c);
                m++;
                // Removes the ear tip v from the ring by shifting later entries left.
                for (s = v, t = v + 1; t < nv; s++, t++)
                    V[s] = V[t];
                nv--;
                count = 2 * nv;
            }
        }
        // Reversed to flip the face winding of the emitted triangles.
        indices.Reverse();
        return indices.ToArray();
    }


    /**
     * Calculate the signed area to determine the points and calculate correctly
     * your shape.
     */
    private float Area()
    {
        int n = mPoints.Count;
        float A = 0.0f;
        // Shoelace formula: a unit square counterclockwise gives 2 * 0.5 = 1.
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector2 pval = mPoints[p];
            Vector2 qval = mPoints[q];
            A += pval.x * qval.y - qval.x * pval.y;
        }
        return (A * 0.5f);
    }

    /**
     * Checks if it exists a point in an the triangle already computed
     */
    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = mPoints[V[u]];
        Vector2 B = mPoints[V[v]];
        Vector2 C = mPoints[V[w]];
        // Rejects reflex or collinear corners whose cross product is not above Epsilon.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;
        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector2 P = mPoints[V[p]];
            if (InsideTriangle(A, B, C, P))
                return false;
        }
        return true;
    }

    /**
     * Returns true if the point P lies inside the A,B,C triangle
     */
    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // Points on an edge count as inside, so such ears are refused.
        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
};
