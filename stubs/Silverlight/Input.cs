// Stand-in for Silverlight's System.Windows.Input: keys and mouse/stylus event data. Nothing raises
// input by itself; event data can be made with their public constructors. A position is in the
// root's space; GetPosition subtracts the Canvas.Left/Top offsets of the element and its parents.
using System;
using System.Windows.Controls;

namespace System.Windows.Input {
	public enum Key { None = 0, Enter = 3, Shift = 4, Escape = 8, F = 35, O = 44, S = 48, T = 49 }

	public class KeyEventArgs : RoutedEventArgs {
		/// <summary>
		/// Nothing here sets Key, so it stays Key.None; in Silverlight it holds the key that was
		/// pressed.
		/// </summary>
		public Key Key { get; private set; }
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public class MouseEventArgs : RoutedEventArgs {
		private readonly Point position;

		public MouseEventArgs(Point position) { this.position = position; }

		public StylusDevice StylusDevice { get { return new StylusDevice(this); } }

		public Point GetPosition(UIElement relativeTo) {
			double x = position.X, y = position.Y;
			// Only Canvas.Left/Top offsets are subtracted; layout, margins and render transforms,
			// which Silverlight applies, are ignored.
			for (UIElement e = relativeTo; e != null; e = e.parent as UIElement)
				if (e.parent is Canvas) {
					x -= (double)e.GetValue(Canvas.LeftProperty);
					y -= (double)e.GetValue(Canvas.TopProperty);
				}
			return new Point(x, y);
		}
	}

	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	public class MouseButtonEventArgs : MouseEventArgs {
		public MouseButtonEventArgs(Point position) : base(position) { }
	}

	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

	public class MouseWheelEventArgs : MouseEventArgs {
		public MouseWheelEventArgs(Point position, int delta) : base(position) { Delta = delta; }
		public int Delta { get; private set; }
	}

	public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

	public sealed class StylusDevice {
		private readonly MouseEventArgs args;
		internal StylusDevice(MouseEventArgs args) { this.args = args; }

		public StylusPointCollection GetStylusPoints(UIElement relativeTo) {
			Point p = args.GetPosition(relativeTo);
			StylusPointCollection points = new StylusPointCollection();
			points.Add(new StylusPoint(p.X, p.Y));
			return points;
		}
	}

	public struct StylusPoint {
		public StylusPoint(double x, double y) : this() { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
	}

	public sealed class StylusPointCollection : PresentationFrameworkCollection<StylusPoint> {
		public void Add(StylusPointCollection stylusPoints) { foreach (StylusPoint p in stylusPoints) Add(p); }
	}
}
