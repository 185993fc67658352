/*
 * Checks the order and positions of GridSampler's slot walks (zigzag and square spiral) and point
 * generators (linear, arc and mesh-interpolated) on small PixelGrids.
 */
using System.Linq;
using Xunit;

public class GridSamplerTests
{
    static string Walk(System.Collections.Generic.IEnumerable<PageSlot> slots, int count)
    {
        // Each slot prints as "row,column" followed by the first letter of its Data value, such as
        // D, U, R or L.
        return string.Join(" ", slots.Take(count).Select(s => s.Row + "," + s.Column + s.Data.ToString()[0]));
    }

    [Fact]
    public void ZigzagGoesOutwardFromTheStartColumnAndStopsPastBothEdges()
    {
        // Columns go 2, then 1, 3, 0 with false and 2, 3, 1, 0 with true, each as a pair of rows 3
        // and 2. Only 8 slots come out of the 20 asked for, so the walk ends once both edges are
        // passed.
        Assert.Equal("3,2D 2,2U 3,1D 2,1U 3,3D 2,3U 3,0D 2,0U", Walk(GridSampler.ZigzagSlots(3, 2, 5, 4, false), 20));
        Assert.Equal("3,2D 2,2U 3,3D 2,3U 3,1D 2,1U 3,0D 2,0U", Walk(GridSampler.ZigzagSlots(3, 2, 5, 4, true), 20));
    }

    [Fact]
    public void SquareSpiralTurnsRightLeftUpRight()
    {
        Assert.Equal("5,5R 6,6L 6,4U 4,4R 6,7U", Walk(GridSampler.SquareSpiralSlots(5, 5, 10, 10), 5));
    }

    [Fact]
    public void LinearGridKeepsTheAspectInsideItsBox()
    {
        var grid = new PixelGrid { Width = 400, Height = 100, Pixels = Enumerable.Range(0, 40000).ToArray() };
        var points = GridSampler.LinearGridPoints(grid, false).ToList();
        Assert.Equal(40000, points.Count);
        Assert.Equal(42d, points[0].GetSecond());
        Assert.Equal(111.5, points[0].GetThird());
        Assert.Equal(39999, points[39999].GetFirst());
    }

    [Fact]
    public void ArcSkipsTheBackOfTheEllipse()
    {
        var grid = new PixelGrid { Width = 300, Height = 100, Pixels = new int[30000] };
        var points = GridSampler.ArcPoints(grid).ToList();
        Assert.Equal(149 * 100, points.Count);
        // Every point's x stays within 99 of the centre column 150 of the 300-wide grid.
        Assert.All(points, p => Assert.InRange(p.GetSecond(), 150 - 99, 150 + 99));
    }

    [Fact]
    public void InterpolatedGridMapsThroughTheMeshCells()
    {
        // One cell whose corners are (0,0) (10,0) (0,20) (10,20): a 2x2 image maps onto it.
        var mesh = System.Tuple.Create(new[] { 1, 1 }, new[] { 0d, 10d, 0d, 10d }, new[] { 0d, 0d, 20d, 20d }, 1d, 1d);
        var grid = new PixelGrid { Width = 2, Height = 2, Pixels = new[] { 1, 2, 3, 4 } };
        var points = GridSampler.InterpolatedGridPoints(grid, mesh).Select(p => p.GetFirst() + ":" + p.GetSecond() + "," + p.GetThird());
        // Each image pixel moves half the cell: 10 / 2 = 5 across and 20 / 2 = 10 down, starting
        // at the corner (0,0).
        Assert.Equal(new[] { "1:0,0", "2:5,0", "3:0,10", "4:5,10" }, points);
    }
}
