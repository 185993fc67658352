// Stand-in for Silverlight's System.Windows.Media: colours, brushes and transforms are plain
// values that keep what is set; nothing is drawn.
using System;
using System.Collections.Generic;

namespace System.Windows.Media {
	public struct Color {
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b) {
			return new Color { A = a, R = r, G = g, B = b };
		}

		public override string ToString() {
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public sealed class Colors {
		public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
		public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
		public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
		public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
		public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
	}

	public abstract class Brush : DependencyObject {
	}

	public class SolidColorBrush : Brush {
		public SolidColorBrush() { }
		public SolidColorBrush(Color color) { Color = color; }
		public Color Color { get; set; }
	}
}
