using System.Windows;

/// <summary>
/// An image's pixels (ARGB, row by row) with its width and height in pixels.
/// </summary>
public sealed class PixelGrid {
    public int Width;
    public int Height;
    public int[] Pixels;
}

public static class BilinearInterpolator {
    /// <summary>
    /// The point at (fx, fy) inside the quad p0 (top left), p1 (top right), p2 (bottom left),
    /// p3 (bottom right), with fx and fy from 0 to 1.
    /// </summary>
    public static Point Interpolate(Point p0, Point p1, Point p2, Point p3, double fx, double fy) {
        double topX = p0.X + (p1.X - p0.X) * fx, topY = p0.Y + (p1.Y - p0.Y) * fx;
        double bottomX = p2.X + (p3.X - p2.X) * fx, bottomY = p2.Y + (p3.Y - p2.Y) * fx;
        return new Point(topX + (bottomX - topX) * fy, topY + (bottomY - topY) * fy);
    }
}
