using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;

/// <summary>
/// The helper layer under the editor: colour, point, rectangle and size values, font settings,
/// the transform words and shapes are drawn with, and the renderables (VisualKit.Renderables.cs)
/// that draw them into a BitmapCanvas (VisualKit.BitmapCanvas.cs).
/// </summary>
public static partial class VisualKit
{
	/// <summary>
	/// Text for an upload field: control characters such as line breaks and tabs are dropped and
	/// the ends trimmed, so "a\tb \n" gives "ab".
	/// </summary>
	public static string Sanitize(string text)
	{
		StringBuilder result = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (!char.IsControl(c))
			{
				result.Append(c);
			}
		}
		return result.ToString().Trim();
	}

	/// <summary>
	/// A colour as four 8-bit channels; it converts to and from Silverlight's Color.
	/// </summary>
	public struct ArgbColor
	{
		public byte Alpha;
		public byte Red;
		public byte Green;
		public byte Blue;

		public static readonly ArgbColor White = new ArgbColor(-1);
		public static readonly ArgbColor Black = new ArgbColor(unchecked((int)0xFF000000));
		/// <summary>A transparent brush: a box painted with it is invisible but still takes the mouse.</summary>
		public static readonly Brush ClearBrush = new SolidColorBrush(Colors.Transparent);

		/// <param name="argb">0xAARRGGBB</param>
		public ArgbColor(int argb)
		{
			Alpha = (byte)(argb >> 24);
			Red = (byte)(argb >> 16);
			Green = (byte)(argb >> 8);
			Blue = (byte)argb;
		}

		public int ToArgbInt()
		{
			return Alpha << 24 | Red << 16 | Green << 8 | Blue;
		}

		/// <summary>"#RRGGBB", opaque orange gives "#FF8000".</summary>
		public string ToHex6()
		{
			return "#" + (ToArgbInt() & 0xFFFFFF).ToString("X6");
		}

		/// <summary>"#AARRGGBB", opaque orange gives "#FFFF8000".</summary>
		public string ToHex8()
		{
			return "#" + ToArgbInt().ToString("X8");
		}

		public static bool operator ==(ArgbColor a, ArgbColor b)
		{
			return a.ToArgbInt() == b.ToArgbInt();
		}

		public static bool operator !=(ArgbColor a, ArgbColor b)
		{
			return !(a == b);
		}

		public static explicit operator Color(ArgbColor c)
		{
			return Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
		}

		public static explicit operator ArgbColor(Color c)
		{
			return new ArgbColor { Alpha = c.A, Red = c.R, Green = c.G, Blue = c.B };
		}
	}

	public struct DoublePoint
	{
		public double X;
		public double Y;

		public DoublePoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public static explicit operator Point(DoublePoint p)
		{
			return new Point(p.X, p.Y);
		}

		public static explicit operator DoublePoint(Point p)
		{
			return new DoublePoint(p.X, p.Y);
		}
	}

	public struct DoubleSize
	{
		public double Width;
		public double Height;

		public DoubleSize(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public static explicit operator Size(DoubleSize s)
		{
			return new Size(s.Width, s.Height);
		}
	}

	public struct DoubleRect
	{
		public double Left;
		public double Top;
		public double Width;
		public double Height;

		public DoubleRect(double left, double top, double width, double height)
		{
			Left = left;
			Top = top;
			Width = width;
			Height = height;
		}

		/// <summary>The rectangle from the top-left corner to the bottom-right one.</summary>
		public DoubleRect(DoublePoint topLeft, DoublePoint bottomRight)
			: this(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y)
		{
		}

		public double GetLeft() { return Left; }
		public double GetTop() { return Top; }
		public double GetRight() { return Left + Width; }
		public double GetBottom() { return Top + Height; }

		public static explicit operator DoubleRect(Rect r)
		{
			return new DoubleRect(r.X, r.Y, r.Width, r.Height);
		}
	}

	/// <summary>
	/// A transform made of scales and translations, each call applied after the ones before: a
	/// point (x, y) goes to (x * ScaleX + OffsetX, y * ScaleY + OffsetY). For example
	/// Translate(-10, 0).Scale(2, 2) takes x = 15 to 10.
	/// </summary>
	public sealed class TransformBuilder
	{
		public double ScaleX = 1;
		public double ScaleY = 1;
		public double OffsetX;
		public double OffsetY;

		public TransformBuilder Translate(float x, float y)
		{
			OffsetX += x;
			OffsetY += y;
			return this;
		}

		public TransformBuilder Scale(float x, float y)
		{
			ScaleX *= x;
			ScaleY *= y;
			OffsetX *= x;
			OffsetY *= y;
			return this;
		}

		/// <summary>Scales about the point (centerX, centerY), which stays where it is.</summary>
		public TransformBuilder ScaleAround(float x, float y, float centerX, float centerY)
		{
			return Translate(-centerX, -centerY).Scale(x, y).Translate(centerX, centerY);
		}

		/// <summary>
		/// A new transform that first scales by (scaleX, scaleY) and moves by (x, y), then applies
		/// this one: the transform of a child drawn inside what this one places.
		/// </summary>
		public TransformBuilder Inner(double scaleX, double scaleY, double x, double y)
		{
			return new TransformBuilder { ScaleX = ScaleX * scaleX, ScaleY = ScaleY * scaleY, OffsetX = OffsetX + ScaleX * x, OffsetY = OffsetY + ScaleY * y };
		}

		public Transform ToTransform()
		{
			return new CompositeTransform { ScaleX = ScaleX, ScaleY = ScaleY, TranslateX = OffsetX, TranslateY = OffsetY };
		}
	}

	/// <summary>
	/// The font a text is shown in: a family, such as an installed font's name or "file#Family"
	/// for a font inside a file.
	/// </summary>
	public sealed class FontSettings
	{
		public FontFamily Family;

		public FontSettings(FontFamily family)
		{
			Family = family;
		}

		public void ApplyTo(TextBlock block)
		{
			block.FontFamily = Family;
		}

		public void ApplyTo(TextBox box)
		{
			box.FontFamily = Family;
		}

		/// <summary>Equal when both are null or both name the same family.</summary>
		public static bool AreEqual(FontSettings a, FontSettings b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			return a.Family.ToString() == b.Family.ToString();
		}
	}

	/// <summary>
	/// Something that draws into a BitmapCanvas: a word, a shape, an element or a bitmap.
	/// </summary>
	public interface IRenderable
	{
		double ActualWidth { get; }
		double ActualHeight { get; }
		/// <summary>The element that shows it on the page.</summary>
		FrameworkElement FrameworkElement { get; }
		/// <summary>Draws it through the transform; with invalidate the target shows the change.</summary>
		void DrawTo(BitmapCanvas target, TransformBuilder transform, bool invalidate);
	}

	/// <summary>
	/// A word drawn in a font at a size (its scale, in pixels), with a once-only marker that its
	/// owner sets after wiring it up.
	/// </summary>
	public interface IDirtyRenderable : IRenderable
	{
		bool Dirty();
		void Dirty(bool dirty);
		string GetText();
		VectorFont GetFont();
		FontSettings GetFontSettings();
		float GetScale();
		void SetScale(float scale);
		void SetForeground(ArgbColor color);
	}

	/// <summary>
	/// A loaded package (a zip stream): the parts it holds, such as a design's fonts and images,
	/// are read from it by name.
	/// </summary>
	public sealed class StreamResourceHolder
	{
		public readonly StreamResourceInfo Package;

		public StreamResourceHolder(StreamResourceInfo package)
		{
			Package = package;
		}

		/// <summary>The named part's stream, or null when the package has no such part.</summary>
		public Stream GetStream(string name)
		{
			StreamResourceInfo part = Application.GetResourceStream(Package, new Uri(name, UriKind.Relative));
			return part == null ? null : part.Stream;
		}
	}
}
