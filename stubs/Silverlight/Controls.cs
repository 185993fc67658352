// Stand-in for Silverlight's System.Windows.Controls: controls keep what is set on them, child and
// item collections are lists, events are raised where Silverlight raises them for the calls the
// project makes; nothing is drawn or laid out.
using System;
using System.Collections.Generic;

namespace System.Windows.Controls {
	public class Control : FrameworkElement {
	}

	public class TextChangedEventArgs : RoutedEventArgs {
	}

	public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

	public class TextBox : Control {
		private string text = string.Empty;

		public event TextChangedEventHandler TextChanged;

		public string Text {
			get { return text; }
			set {
				text = value ?? string.Empty;
				if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
			}
		}
	}

	public class TextBlock : FrameworkElement {
		public string Text { get; set; } = string.Empty;
	}

	public class Slider : Primitives.RangeBase {
	}
}

namespace System.Windows.Controls.Primitives {
	public abstract class RangeBase : Control {
		private double value;

		public event RoutedPropertyChangedEventHandler<double> ValueChanged;

		public double Minimum { get; set; }
		public double Maximum { get; set; } = 1;
		public double LargeChange { get; set; } = 1;

		public double Value {
			get { return value; }
			set {
				double old = this.value;
				this.value = Math.Max(Minimum, Math.Min(Maximum, value));
				if (old != this.value && ValueChanged != null)
					ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
			}
		}
	}
}
