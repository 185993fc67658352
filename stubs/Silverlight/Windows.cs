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

	public struct Thickness {
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
		public Thickness(double left, double top, double right, double bottom) : this() {
			Left = left; Top = top; Right = right; Bottom = bottom;
		}
	}

	public enum HorizontalAlignment { Left, Center, Right, Stretch }
	public enum VerticalAlignment { Top, Center, Bottom, Stretch }
	public enum Visibility { Visible, Collapsed }

	public sealed class DependencyProperty {
	}

	public partial class DependencyObject {
		private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

		public object GetValue(DependencyProperty dp) {
			object value;
			return values.TryGetValue(dp, out value) ? value : null;
		}

		public void SetValue(DependencyProperty dp, object value) {
			values[dp] = value;
		}
	}

	public class Style : DependencyObject {
	}

	public class ResourceDictionary : DependencyObject {
		private readonly Dictionary<object, object> items = new Dictionary<object, object>();

		public object this[object key] {
			get { object value; return items.TryGetValue(key, out value) ? value : null; }
			set { items[key] = value; }
		}
	}

	public class Application {
		private static Application current;
		private ResourceDictionary resources = new ResourceDictionary();

		public Application() { current = this; }

		public static Application Current { get { return current ?? (current = new Application()); } }

		public ResourceDictionary Resources { get { return resources; } set { resources = value; } }
	}

	public class RoutedEventArgs : EventArgs {
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs {
		public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
		public T OldValue { get; private set; }
		public T NewValue { get; private set; }
	}

	public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

	public class UIElement : DependencyObject {
		public double Opacity { get; set; } = 1;
		public Visibility Visibility { get; set; }
		public bool IsHitTestVisible { get; set; } = true;
	}

	public class FrameworkElement : UIElement {
		public double Width { get; set; } = double.NaN;
		public double Height { get; set; } = double.NaN;
		public Thickness Margin { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
		public Style Style { get; set; }
		public object Tag { get; set; }
		public string Name { get; set; }
	}
}
