using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

public static partial class VisualKit
{
	/// <summary>
	/// A page element used as a renderable, such as a shape's Path, a mask's Image or a sample
	/// TextBlock. A tag given is put on the element.
	/// </summary>
	public class ElementWrapper : IRenderable
	{
		private readonly FrameworkElement element;

		public ElementWrapper(FrameworkElement element, object tag)
		{
			this.element = element;
			element.Tag = tag ?? element.Tag;
		}

		public FrameworkElement FrameworkElement
		{
			get { return element; }
		}

		public double ActualWidth
		{
			get { return element.ActualWidth; }
		}

		public double ActualHeight
		{
			get { return element.ActualHeight; }
		}

		public void DrawTo(BitmapCanvas target, TransformBuilder transform, bool invalidate)
		{
			target.Render(element, transform);
			if (invalidate)
			{
				target.Invalidate();
			}
		}
	}

	/// <summary>
	/// A word in an installed or embedded font, shown by a TextBlock whose font size is the
	/// scale. The tag is put on the TextBlock, so its mouse handlers find the word's owner.
	/// </summary>
	public sealed class TextLabel : ElementWrapper, IDirtyRenderable
	{
		public static readonly FontWeight NormalWeight = FontWeights.Normal;
		private readonly TextBlock block;
		private readonly FontSettings font;
		private bool dirty;

		public TextLabel(string text, FontSettings font, FontWeight weight, float size, ArgbColor color, object tag)
			: this(new TextBlock { Text = text, FontWeight = weight, FontSize = size, Foreground = new SolidColorBrush((Color)color) }, font, tag)
		{
		}

		private TextLabel(TextBlock block, FontSettings font, object tag) : base(block, tag)
		{
			this.block = block;
			this.font = font;
			font.ApplyTo(block);
		}

		public bool Dirty() { return dirty; }
		public void Dirty(bool value) { dirty = value; }
		public string GetText() { return block.Text; }
		public VectorFont GetFont() { return null; }
		public FontSettings GetFontSettings() { return font; }
		public float GetScale() { return (float)block.FontSize; }
		public void SetScale(float scale) { block.FontSize = scale; }

		public void SetForeground(ArgbColor color)
		{
			ClientHelpers.SetElementBrush(block, new SolidColorBrush((Color)color));
		}
	}

	/// <summary>
	/// A word in a vector font: a Canvas holding the text's Path in font units, scaled so that one
	/// em is the scale in pixels. For example 1000 units per em at scale 50 draws at 1/20.
	/// </summary>
	public sealed class PathIcon : ElementWrapper, IDirtyRenderable
	{
		private readonly Canvas canvas;
		private readonly Path path;
		private readonly VectorFont font;
		private readonly string text;
		private readonly DoubleSize size;
		private readonly double units;
		private float scale;
		private bool dirty;

		public PathIcon(string text, VectorFont font, ArgbColor color, float scale) : this(new Canvas(), text, font, color, scale)
		{
		}

		private PathIcon(Canvas canvas, string text, VectorFont font, ArgbColor color, float scale) : base(canvas, null)
		{
			this.canvas = canvas;
			this.text = text;
			this.font = font;
			Triple<Path, DoubleSize, double> layout = font.CreateTextPath(text, (Color)color);
			path = layout.GetFirst();
			size = layout.GetSecond();
			units = layout.GetThird();
			canvas.Children.Add(path);
			SetScale(scale);
		}

		public bool Dirty() { return dirty; }
		public void Dirty(bool value) { dirty = value; }
		public string GetText() { return text; }
		public VectorFont GetFont() { return font; }
		public FontSettings GetFontSettings() { return null; }
		public float GetScale() { return scale; }

		public void SetScale(float value)
		{
			scale = value;
			ScaleTransform transform = (ScaleTransform)path.RenderTransform;
			transform.ScaleX = transform.ScaleY = value / units;
			canvas.Width = size.Width * value / units;
			canvas.Height = size.Height * value / units;
		}

		public void SetForeground(ArgbColor color)
		{
			ClientHelpers.SetElementBrush(canvas, new SolidColorBrush((Color)color));
		}
	}
}
