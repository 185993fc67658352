/*
 * Maps each pixel of a PixelGrid to a point in a fixed drawing space and lazily yields a Triple of
 * pixel value, X and Y. The three methods differ only in geometry: a band of elliptical arcs, a
 * box fitted to the image's aspect, or a quad mesh sampled bilinearly. Each walks Pixels in
 * row-major order with a running index j.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Browser;

public sealed partial class GridSampler {
    /// <summary>
    /// Each row becomes the lower half of an ellipse whose radii and centre Y are blended from the
    /// top ellipse to the bottom one; columns spread over an angle range that widens with the
    /// width-to-height ratio.
    /// </summary>
    public static IEnumerable<Triple<int, double, double>> ArcPoints(PixelGrid grid) {
        double sweep = (double)grid.Width / grid.Height * Math.PI * 0.67;
        double limit = Math.PI / 2d;
        var topCenter = new Pair2<double, double>(150d, 38d);
        const double topRadiusX = 99d;
        const double topRadiusY = 20d;
        var bottomCenter = new Pair2<double, double>(150d, 236d);
        const double bottomRadiusX = 92d;
        const double bottomRadiusY = 45d;
        // Every row uses the top ellipse's centre X, so both centres must line up.
        if (topCenter.GetFirst() != bottomCenter.GetFirst()) throw new Exception();
        const double fill = 0.8;
        var width = grid.Width;
        var height = grid.Height;
        var pixels = grid.Pixels;
        for (int y = 0, j = 0; y < height; y++) {
            // t runs from 0.1 at the first row toward 0.9 at the last, placing rows in the middle
            // 80 percent between the ellipses.
            double t = fill * y / height + (1d - fill) * 0.5;
            double radiusX = topRadiusX + t * (bottomRadiusX - topRadiusX);
            double radiusY = topRadiusY + t * (bottomRadiusY - topRadiusY);
            double centerX = topCenter.GetFirst();
            double centerY = topCenter.GetSecond() + t * (bottomCenter.GetSecond() - topCenter.GetSecond());
            for (int x = 0; x < width; x++, j++) {
                // A square image gives a sweep of about 2.1, so angles stay within about ±1.05
                // radians; three times wider gives about 6.3, so outer columns pass ±π/2.
                double angle = (x / (double)width - .5) * sweep;
                // Angles past ±π/2 would reach the back half of the ellipse and are skipped; j
                // still advances in the loop header, keeping later pixels aligned.
                if (angle > limit || angle < -limit)
                    continue;
                double pointX = radiusX * Math.Sin(angle) + centerX;
                double pointY = radiusY * Math.Cos(angle) + centerY;
                yield return new Triple<int, double, double>(pixels[j], pointX, pointY);
            }
        }
    }

    /// <summary>
    /// alternate picks one of two fixed boxes; the image keeps its aspect and is centred on the
    /// axis with room to spare.
    /// </summary>
    public static IEnumerable<Triple<int, double, double>> LinearGridPoints(PixelGrid grid, bool alternate) {
        double left, right, top, bottom;
        if (false == alternate) {
            left = 42d;
            right = 258d;
            top = 36d;
            bottom = 241d;
        }
        else {
            left = 89d;
            right = 211d;
            top = 149d;
            bottom = 253d;
        }
        var spanX = right - left;
        var spanY = bottom - top;
        var width = grid.Width;
        var height = grid.Height;
        var pixels = grid.Pixels;
        var imageRatio = (double)width / (double)height;
        var boxRatio = spanX / spanY;
        // A wider image keeps the box width and shrinks the height around its middle; a 400×200
        // image in the default 216×205 box gets spanY 108, top 84.5, bottom 192.5.
        if (imageRatio > boxRatio) {
            spanY = spanX / imageRatio;
            var middle = (top + bottom) / 2d;
            top = middle - spanY / 2d;
            bottom = middle + spanY / 2d;
        }
        else {
            spanX = spanY * imageRatio;
            var middle = (left + right) / 2d;
            left = middle - spanX / 2d;
            right = middle + spanX / 2d;
        }
        for (int y = 0, j = 0; y < height; y++) {
            var pointY = y / (double)height * spanY + top;
            for (int x = 0; x < width; x++, j++) {
                var pointX = x / (double)width * spanX + left;
                yield return new Triple<int, double, double>(pixels[j], pointX, pointY);
            }
        }
    }

    /// <summary>
    /// mesh.Item1 gives column and row cell counts; Item2 and Item3 hold corner X and Y row by row,
    /// columns + 1 per row, and each pixel is mapped through its cell's four corners.
    /// </summary>
    public static IEnumerable<Triple<int, double, double>> InterpolatedGridPoints(PixelGrid grid, Tuple<int[], double[], double[], double, double> mesh) {
        var columns = mesh.Item1[0];
        var rows = mesh.Item1[1];
        var meshX = mesh.Item2;
        var meshY = mesh.Item3;
        var meshWidth = mesh.Item4;
        var meshHeight = mesh.Item5;
        var width = grid.Width;
        var height = grid.Height;
        var pixels = grid.Pixels;
        var meshRatio = meshWidth / meshHeight;
        // Fitting happens in cell units against the mesh's physical aspect: a 4×3 mesh of equal
        // width and height with a 200×100 image gives ratio 2, above 4/3, so spanY becomes 2 and
        // offsetY 0.5.
        var ratio = (double)width / (double)height / meshRatio;
        double spanX = columns, spanY = rows;
        var offsetX = 0d;
        var offsetY = 0d;
        double gridRatio = spanX / spanY;
        if (ratio > gridRatio) {
            var middle = spanY / 2d;
            spanY = spanX / ratio;
            offsetY = middle - spanY / 2d;
        }
        else {
            var middle = spanX / 2d;
            spanX = spanY * ratio;
            offsetX = middle - spanX / 2d;
        }
        for (int y = 0, j = 0; y < height; y++) {
            double gridY = y / (double)height * spanY + offsetY;
            for (int x = 0; x < width; x++, j++) {
                double gridX = x / (double)width * spanX + offsetX;
                // gridX stays below spanX, at most columns, and gridY below spanY, so the cell and
                // its right and lower neighbours exist; fractional parts are the blend weights.
                int cellX = (int)Math.Floor(gridX), cellY = (int)Math.Floor(gridY);
                int topLeft = cellX + cellY * (columns + 1), topRight = topLeft + 1;
                int bottomLeft = cellX + (cellY + 1) * (columns + 1), bottomRight = bottomLeft + 1;
                Point p0 = new Point(meshX[topLeft], meshY[topLeft]), p1 = new Point(meshX[topRight], meshY[topRight]), p2 = new Point(meshX[bottomLeft], meshY[bottomLeft]), p3 = new Point(meshX[bottomRight], meshY[bottomRight]);
                var mapped = BilinearInterpolator.Interpolate(p0, p1, p2, p3, gridX - cellX, gridY - cellY);
                yield return new Triple<int, double, double>(pixels[j], mapped.X, mapped.Y);
            }
        }
    }
}
