// Stand-in for Silverlight's System.Windows.Shapes: shapes keep their geometry and fill; nothing is drawn.
using System;
using System.Windows.Media;

namespace System.Windows.Shapes {
	public abstract class Shape : FrameworkElement {
		public Brush Fill { get; set; }
	}

	public sealed class Path : Shape {
		public Geometry Data { get; set; }
	}
}
