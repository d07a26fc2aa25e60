/*
 * Checks that Triangulator.Triangulate returns a flat list of vertex indices, three per triangle.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TriangulatorTests
{
    [Fact]
    public void SquareGivesTwoTrianglesOverItsFourCorners()
    {
        int[] indices = new Triangulator(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }).Triangulate();

        // Two triangles give six indices, and between them all four corners must be used.
        Assert.Equal(6, indices.Length);
        Assert.Equal(new[] { 0, 1, 2, 3 }, indices.Distinct().OrderBy(i => i));
    }

    [Fact]
    public void FewerThanThreePointsGiveNone()
    {
        Assert.Empty(new Triangulator(new[] { new Vector2(0, 0), new Vector2(1, 0) }).Triangulate());
    }
}
