// Stand-in for Silverlight's System.Windows.Ink: strokes keep their points and attributes; nothing
// is drawn.
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Ink {
	public class DrawingAttributes : DependencyObject {
		public Color Color { get; set; }
		public double Width { get; set; } = 3;
		public double Height { get; set; } = 3;
	}

	public class Stroke : DependencyObject {
		public DrawingAttributes DrawingAttributes { get; set; } = new DrawingAttributes();
		public StylusPointCollection StylusPoints { get; set; } = new StylusPointCollection();
	}

	public sealed class StrokeCollection : PresentationFrameworkCollection<Stroke> {
	}
}
