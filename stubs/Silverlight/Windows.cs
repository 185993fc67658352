// Stand-in for Silverlight's System.Windows core types: plain values and objects that keep what
// is set on them; nothing is drawn or laid out.
using System;
using System.Collections.Generic;

namespace System.Windows {
	public struct Point {
		public double X { get; set; }
		public double Y { get; set; }
		public Point(double x, double y) : this() { X = x; Y = y; }
	}

	public class DependencyObject {
	}
}
