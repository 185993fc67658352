// Stand-in for Silverlight's System.Windows.Media: colours, brushes, geometries and transforms are
// plain values that keep what is set; nothing is drawn. VisualTreeHelper walks the element tree
// (panel children, border child, content).
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media {
	public struct Color {
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b) {
			return new Color { A = a, R = r, G = g, B = b };
		}

		public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color c && c == this; }
		public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
	}

	public sealed class Colors {
		public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
		public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
		public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
		public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
		public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
		public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
		public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
	}

	public class FontFamily {
		public FontFamily(string familyName) { Source = familyName; }
		public string Source { get; private set; }
		public override string ToString() { return Source; }
	}

	public abstract class Brush : DependencyObject {
	}

	public sealed class SolidColorBrush : Brush {
		public SolidColorBrush(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public abstract class TileBrush : Brush {
	}

	public sealed class ImageBrush : TileBrush {
		public ImageSource ImageSource { get; set; }
	}

	public abstract class ImageSource : DependencyObject {
	}

	public abstract class CacheMode : DependencyObject {
	}

	public sealed class BitmapCache : CacheMode {
	}

	public abstract class GeneralTransform : DependencyObject {
	}

	public abstract class Transform : GeneralTransform {
	}

	public sealed class TranslateTransform : Transform {
		public double X { get; set; }
		public double Y { get; set; }
	}

	public sealed class RotateTransform : Transform {
		public double Angle { get; set; }
	}

	public sealed class ScaleTransform : Transform {
		public double CenterX { get; set; }
		public double CenterY { get; set; }
		public double ScaleX { get; set; } = 1;
		public double ScaleY { get; set; } = 1;
	}

	public sealed class CompositeTransform : Transform {
		/// <summary>
		/// ScaleX and ScaleY are plain auto-properties that do not read or write ScaleXProperty and
		/// ScaleYProperty, whereas in Silverlight each property and its DependencyProperty are the
		/// same value.
		/// </summary>
		public static readonly DependencyProperty ScaleXProperty = new DependencyProperty("ScaleX"), ScaleYProperty = new DependencyProperty("ScaleY");
		public double CenterX { get; set; }
		public double CenterY { get; set; }
		public double Rotation { get; set; }
		public double ScaleX { get; set; } = 1;
		public double ScaleY { get; set; } = 1;
		public double TranslateX { get; set; }
		public double TranslateY { get; set; }
	}

	public enum FillRule { EvenOdd, Nonzero }
	public enum SweepDirection { Counterclockwise, Clockwise }

	public abstract class Geometry : DependencyObject {
	}

	public sealed class RectangleGeometry : Geometry {
		public Rect Rect { get; set; }
	}

	public sealed class PathGeometry : Geometry {
		public PathFigureCollection Figures { get; set; } = new PathFigureCollection();
		public FillRule FillRule { get; set; }
	}

	public sealed class PathFigureCollection : PresentationFrameworkCollection<PathFigure> {
	}

	public sealed class PathFigure : DependencyObject {
		public PathSegmentCollection Segments { get; set; } = new PathSegmentCollection();
		public Point StartPoint { get; set; }
		public bool IsClosed { get; set; }
		public bool IsFilled { get; set; } = true;
	}

	public sealed class PathSegmentCollection : PresentationFrameworkCollection<PathSegment> {
	}

	public abstract class PathSegment : DependencyObject {
	}

	public sealed class LineSegment : PathSegment {
		public Point Point { get; set; }
	}

	public sealed class BezierSegment : PathSegment {
		public Point Point1 { get; set; }
		public Point Point2 { get; set; }
		public Point Point3 { get; set; }
	}

	public sealed class QuadraticBezierSegment : PathSegment {
		public Point Point1 { get; set; }
		public Point Point2 { get; set; }
	}

	public sealed class ArcSegment : PathSegment {
		public Point Point { get; set; }
		public Size Size { get; set; }
		public double RotationAngle { get; set; }
		public bool IsLargeArc { get; set; }
		public SweepDirection SweepDirection { get; set; }
	}

	public static class VisualTreeHelper {
		/// <summary>
		/// Children are the element's panel children, border child or content directly, with no
		/// control-template parts between them as in Silverlight's visual tree.
		/// </summary>
		public static int GetChildrenCount(DependencyObject reference) {
			UIElement e = reference as UIElement;
			return e == null ? 0 : e.VisualChildren.Count();
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex) {
			return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
		}
	}
}
