using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using StbImageSharp;
using Path = System.Windows.Shapes.Path;

public static partial class VisualKit
{
	/// <summary>
	/// A WriteableBitmap with its pixels (premultiplied ARGB, row by row, as Silverlight keeps
	/// them) in Buffer. Paths, images inside canvases and other bitmaps are drawn into it by its own
	/// code; any other element goes to WriteableBitmap.Render. Written pixels show once Invalidate
	/// is called.
	/// </summary>
	public sealed class BitmapCanvas : IRenderable
	{
		public readonly WriteableBitmap Bitmap;
		/// <summary>The size and the very pixel array of Bitmap.</summary>
		public readonly PixelGrid Buffer;
		private Image image;

		public BitmapCanvas(int width, int height)
		{
			Bitmap = new WriteableBitmap(width, height);
			Buffer = new PixelGrid { Width = width, Height = height, Pixels = Bitmap.Pixels };
		}

		/// <summary>A bitmap holding a copy of the first width × height pixels.</summary>
		public BitmapCanvas(int[] pixels, int width, int height) : this(width, height)
		{
			Array.Copy(pixels, Buffer.Pixels, width * height);
			Invalidate();
		}

		public BitmapCanvas(BitmapCanvas source) : this(source.Buffer.Pixels, source.GetWidth(), source.GetHeight())
		{
		}

		/// <summary>
		/// Reads the whole stream, so it may be closed afterwards. A stream of XAML text (the
		/// application's image resources) is drawn at its root's Width × Height; any other is
		/// decoded as an image file (PNG, JPEG, GIF or BMP).
		/// </summary>
		public BitmapCanvas(Stream stream) : this(Decode(stream))
		{
		}

		private BitmapCanvas(PixelGrid grid) : this(grid.Pixels, grid.Width, grid.Height)
		{
		}

		private static PixelGrid Decode(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			byte[] bytes = data.ToArray();
			string text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (text.StartsWith("<"))
			{
				FrameworkElement root = (FrameworkElement)XamlReader.Load(text);
				BitmapCanvas canvas = new BitmapCanvas((int)Math.Ceiling(root.Width), (int)Math.Ceiling(root.Height));
				canvas.Render(root, null);
				return canvas.Buffer;
			}
			ImageResult decoded = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
			int[] pixels = new int[decoded.Width * decoded.Height];
			byte[] rgba = decoded.Data;
			for (int i = 0, j = 0; i < pixels.Length; i++, j += 4)
			{
				// Premultiplied as Silverlight's decoder leaves them: half-transparent white is
				// 0x80808080.
				pixels[i] = Premultiply(Color.FromArgb(rgba[j + 3], rgba[j], rgba[j + 1], rgba[j + 2]));
			}
			return new PixelGrid { Width = decoded.Width, Height = decoded.Height, Pixels = pixels };
		}

		public int GetWidth()
		{
			return Buffer.Width;
		}

		public int GetHeight()
		{
			return Buffer.Height;
		}

		public int[] GetPixels()
		{
			return Buffer.Pixels;
		}

		/// <summary>Shows the pixels written since the last call.</summary>
		public void Invalidate()
		{
			Bitmap.Invalidate();
		}

		public double ActualWidth
		{
			get { return GetWidth(); }
		}

		public double ActualHeight
		{
			get { return GetHeight(); }
		}

		/// <summary>An image showing the bitmap at its pixel size.</summary>
		public FrameworkElement FrameworkElement
		{
			get { return image ?? (image = new Image { Source = Bitmap, Width = GetWidth(), Height = GetHeight() }); }
		}

		/// <summary>Draws these pixels into target, a pixel of this bitmap being a 1×1 square.</summary>
		public void DrawTo(BitmapCanvas target, TransformBuilder transform, bool invalidate)
		{
			target.DrawPixels(Buffer.Pixels, GetWidth(), GetHeight(), transform ?? new TransformBuilder());
			if (invalidate)
			{
				target.Invalidate();
			}
		}

		/// <summary>
		/// Draws an element through the transform (none when null). A Canvas draws its children at
		/// their Canvas.Left/Top, a Path filled with a solid colour is filled here, and an Image of
		/// a WriteableBitmap is drawn over its Width × Height; other elements go to Bitmap.Render.
		/// </summary>
		public void Render(UIElement element, TransformBuilder transform)
		{
			transform = transform ?? new TransformBuilder();
			Canvas canvas = element as Canvas;
			Path path = element as Path;
			Image picture = element as Image;
			if (canvas != null)
			{
				foreach (UIElement child in canvas.Children)
				{
					Render(child, transform.Inner(1, 1, child.GetValue(Canvas.LeftProperty) as double? ?? 0, child.GetValue(Canvas.TopProperty) as double? ?? 0));
				}
			}
			else if (path != null && path.Fill is SolidColorBrush && path.Data is PathGeometry)
			{
				ScaleTransform scale = path.RenderTransform as ScaleTransform;
				if (scale != null)
				{
					transform = transform.Inner(scale.ScaleX, scale.ScaleY, scale.CenterX * (1 - scale.ScaleX), scale.CenterY * (1 - scale.ScaleY));
				}
				PathGeometry geometry = (PathGeometry)path.Data;
				Fill(Flatten(geometry, transform), geometry.FillRule == FillRule.EvenOdd, Premultiply(((SolidColorBrush)path.Fill).Color));
			}
			else if (picture != null && picture.Source is WriteableBitmap)
			{
				WriteableBitmap source = (WriteableBitmap)picture.Source;
				int width = source.PixelWidth, height = source.PixelHeight;
				double boxWidth = double.IsNaN(picture.Width) ? width : picture.Width;
				double boxHeight = double.IsNaN(picture.Height) ? height : picture.Height;
				DrawPixels(source.Pixels, width, height, transform.Inner(boxWidth / width, boxHeight / height, 0, 0));
			}
			else
			{
				Bitmap.Render(element, transform.ToTransform());
			}
		}

		private static int Premultiply(Color c)
		{
			return c.A << 24 | c.R * c.A / 255 << 16 | c.G * c.A / 255 << 8 | c.B * c.A / 255;
		}

		/// <summary>A premultiplied pixel laid over another.</summary>
		private static int Over(int top, int below)
		{
			int rest = 255 - (int)((uint)top >> 24);
			if (rest == 0)
			{
				return top;
			}
			int result = 0;
			for (int shift = 0; shift < 32; shift += 8)
			{
				result |= Math.Min(255, (top >> shift & 255) + (below >> shift & 255) * rest / 255) << shift;
			}
			return result;
		}

		/// <summary>
		/// Draws source pixels through a transform from source pixel coordinates; each target pixel
		/// takes the source pixel under its centre.
		/// </summary>
		private void DrawPixels(int[] source, int sourceWidth, int sourceHeight, TransformBuilder t)
		{
			int width = GetWidth(), height = GetHeight();
			int[] pixels = Buffer.Pixels;
			double right = t.OffsetX + sourceWidth * t.ScaleX, bottom = t.OffsetY + sourceHeight * t.ScaleY;
			int x0 = Math.Max(0, (int)Math.Floor(Math.Min(t.OffsetX, right))), x1 = Math.Min(width, (int)Math.Ceiling(Math.Max(t.OffsetX, right)));
			int y0 = Math.Max(0, (int)Math.Floor(Math.Min(t.OffsetY, bottom))), y1 = Math.Min(height, (int)Math.Ceiling(Math.Max(t.OffsetY, bottom)));
			for (int y = y0; y < y1; y++)
			{
				int sy = (int)Math.Floor((y + 0.5 - t.OffsetY) / t.ScaleY);
				for (int x = x0; x < x1 && sy >= 0 && sy < sourceHeight; x++)
				{
					int sx = (int)Math.Floor((x + 0.5 - t.OffsetX) / t.ScaleX);
					if (sx >= 0 && sx < sourceWidth)
					{
						pixels[y * width + x] = Over(source[sy * sourceWidth + sx], pixels[y * width + x]);
					}
				}
			}
		}

		/// <summary>
		/// The outline of the filled figures as edges (x0, y0, x1, y1) in target pixels. Curves
		/// and arcs become short lines, and every figure is closed, as a fill closes it.
		/// </summary>
		private static List<double[]> Flatten(PathGeometry geometry, TransformBuilder t)
		{
			List<double[]> edges = new List<double[]>();
			foreach (PathFigure figure in geometry.Figures)
			{
				if (!figure.IsFilled)
				{
					continue;
				}
				List<Point> points = new List<Point> { figure.StartPoint };
				foreach (PathSegment segment in figure.Segments)
				{
					Point from = points[points.Count - 1];
					if (segment is LineSegment)
					{
						points.Add(((LineSegment)segment).Point);
					}
					else if (segment is BezierSegment)
					{
						BezierSegment b = (BezierSegment)segment;
						for (int i = 1; i <= 16; i++)
						{
							double s = i / 16.0, r = 1 - s;
							points.Add(new Point(r * r * r * from.X + 3 * r * r * s * b.Point1.X + 3 * r * s * s * b.Point2.X + s * s * s * b.Point3.X,
								r * r * r * from.Y + 3 * r * r * s * b.Point1.Y + 3 * r * s * s * b.Point2.Y + s * s * s * b.Point3.Y));
						}
					}
					else if (segment is QuadraticBezierSegment)
					{
						QuadraticBezierSegment q = (QuadraticBezierSegment)segment;
						for (int i = 1; i <= 16; i++)
						{
							double s = i / 16.0, r = 1 - s;
							points.Add(new Point(r * r * from.X + 2 * r * s * q.Point1.X + s * s * q.Point2.X, r * r * from.Y + 2 * r * s * q.Point1.Y + s * s * q.Point2.Y));
						}
					}
					else if (segment is ArcSegment)
					{
						AddArc(points, from, (ArcSegment)segment);
					}
				}
				for (int i = 0; i < points.Count; i++)
				{
					Point a = points[i], b = points[(i + 1) % points.Count];
					edges.Add(new double[] { t.OffsetX + a.X * t.ScaleX, t.OffsetY + a.Y * t.ScaleY, t.OffsetX + b.X * t.ScaleX, t.OffsetY + b.Y * t.ScaleY });
				}
			}
			return edges;
		}

		/// <summary>
		/// Points along an elliptical arc from its end-point form (the SVG conversion to centre
		/// form); radii too small to reach the end point are scaled up, and zero radii give a line.
		/// </summary>
		private static void AddArc(List<Point> points, Point from, ArcSegment arc)
		{
			Point to = arc.Point;
			double rx = Math.Abs(arc.Size.Width), ry = Math.Abs(arc.Size.Height);
			if (rx == 0 || ry == 0)
			{
				points.Add(to);
				return;
			}
			double phi = arc.RotationAngle * Math.PI / 180, cos = Math.Cos(phi), sin = Math.Sin(phi);
			double dx = (from.X - to.X) / 2, dy = (from.Y - to.Y) / 2;
			double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
			double lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
			if (lambda > 1)
			{
				rx *= Math.Sqrt(lambda);
				ry *= Math.Sqrt(lambda);
			}
			bool sweep = arc.SweepDirection == SweepDirection.Clockwise;
			double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1, den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
			double coef = (arc.IsLargeArc == sweep ? -1 : 1) * Math.Sqrt(Math.Max(0, den == 0 ? 0 : num / den));
			double cx1 = coef * rx * y1 / ry, cy1 = -coef * ry * x1 / rx;
			double cx = cos * cx1 - sin * cy1 + (from.X + to.X) / 2, cy = sin * cx1 + cos * cy1 + (from.Y + to.Y) / 2;
			double start = Math.Atan2((y1 - cy1) / ry, (x1 - cx1) / rx);
			double delta = Math.Atan2((-y1 - cy1) / ry, (-x1 - cx1) / rx) - start;
			if (sweep && delta < 0)
			{
				delta += 2 * Math.PI;
			}
			else if (!sweep && delta > 0)
			{
				delta -= 2 * Math.PI;
			}
			for (int i = 1; i <= 32; i++)
			{
				double a = start + delta * i / 32;
				points.Add(i == 32 ? to : new Point(cx + rx * Math.Cos(a) * cos - ry * Math.Sin(a) * sin, cy + rx * Math.Cos(a) * sin + ry * Math.Sin(a) * cos));
			}
		}

		/// <summary>
		/// Fills the inside of the edges with a colour: a pixel is inside when its centre is, by
		/// the nonzero winding rule or, with evenOdd, by the even-odd rule.
		/// </summary>
		private void Fill(List<double[]> edges, bool evenOdd, int color)
		{
			int width = GetWidth(), height = GetHeight();
			int[] pixels = Buffer.Pixels;
			List<double[]> crossings = new List<double[]>();
			for (int y = 0; y < height; y++)
			{
				double centre = y + 0.5;
				crossings.Clear();
				foreach (double[] e in edges)
				{
					// An edge counts when it spans the row's centre line, its lower end included.
					if ((e[1] <= centre) != (e[3] <= centre))
					{
						crossings.Add(new double[] { e[0] + (centre - e[1]) * (e[2] - e[0]) / (e[3] - e[1]), e[3] > e[1] ? 1 : -1 });
					}
				}
				crossings.Sort((a, b) => a[0].CompareTo(b[0]));
				int winding = 0;
				for (int i = 0; i + 1 < crossings.Count; i++)
				{
					winding = evenOdd ? winding ^ 1 : winding + (int)crossings[i][1];
					if (winding == 0)
					{
						continue;
					}
					int x1 = Math.Min(width, (int)Math.Ceiling(crossings[i + 1][0] - 0.5));
					for (int x = Math.Max(0, (int)Math.Ceiling(crossings[i][0] - 0.5)); x < x1; x++)
					{
						pixels[y * width + x] = Over(color, pixels[y * width + x]);
					}
				}
			}
		}
	}
}
