// Stand-in for Silverlight's System.Windows.Controls and System.Windows.Controls.Primitives:
// controls keep what is set on them, child and item collections are lists that set the parent,
// events are raised where Silverlight raises them for the calls the project makes (Click when
// OnClick runs, so a host or a test clicks a button with button.OnClick()); nothing is drawn or
// laid out. File dialogs answer with the file that PickedFile names (set by the host), or false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;

namespace System.Windows.Controls {
	public enum Orientation { Vertical, Horizontal }
	public enum SelectionMode { Single, Multiple }

	public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement> {
		internal UIElementCollection() { }
	}

	public sealed class ItemCollection : PresentationFrameworkCollection<object> {
		internal ItemCollection() { }
	}

	public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition> {
		internal ColumnDefinitionCollection() { }
	}

	public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition> {
		internal RowDefinitionCollection() { }
	}

	public class ColumnDefinition : DependencyObject {
		public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	public class RowDefinition : DependencyObject {
		public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	public abstract class Panel : FrameworkElement {
		protected Panel() { Children = new UIElementCollection { Owner = this }; }
		public Brush Background { get; set; }
		public UIElementCollection Children { get; private set; }
		internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
	}

	public class Canvas : Panel {
		public static readonly DependencyProperty LeftProperty = new DependencyProperty("Canvas.Left", 0.0);
		public static readonly DependencyProperty TopProperty = new DependencyProperty("Canvas.Top", 0.0);
		public static readonly DependencyProperty ZIndexProperty = new DependencyProperty("Canvas.ZIndex", 0);
	}

	public class InkPresenter : Canvas {
		public StrokeCollection Strokes { get; set; } = new StrokeCollection();
	}

	public class Grid : Panel {
		public static readonly DependencyProperty RowProperty = new DependencyProperty("Grid.Row", 0);
		public static readonly DependencyProperty ColumnProperty = new DependencyProperty("Grid.Column", 0);
		public static readonly DependencyProperty RowSpanProperty = new DependencyProperty("Grid.RowSpan", 1);
		public static readonly DependencyProperty ColumnSpanProperty = new DependencyProperty("Grid.ColumnSpan", 1);
		public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
		public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
	}

	public class StackPanel : Panel {
		public Orientation Orientation { get; set; }
	}

	public static class ToolTipService {
		public static readonly DependencyProperty ToolTipProperty = new DependencyProperty("ToolTipService.ToolTip");
	}

	public class Border : FrameworkElement {
		private UIElement child;
		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }
		public CornerRadius CornerRadius { get; set; }
		public Thickness Padding { get; set; }
		public UIElement Child { get { return child; } set { Adopt(this, child, value); child = value; } }
		internal override IEnumerable<UIElement> VisualChildren { get { return child == null ? Enumerable.Empty<UIElement>() : new[] { child }; } }
	}

	public class Image : FrameworkElement {
		public ImageSource Source { get; set; }
	}

	public class ContentPresenter : FrameworkElement {
		private object content;
		public object Content { get { return content; } set { Adopt(this, content, value); content = value; } }
		internal override IEnumerable<UIElement> VisualChildren { get { return content is UIElement ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); } }
	}

	public class TextBlock : FrameworkElement {
		public string Text { get; set; } = string.Empty;
		public FontFamily FontFamily { get; set; }
		public double FontSize { get; set; } = 11;
		public FontSource FontSource { get; set; }
		public FontWeight FontWeight { get; set; } = FontWeights.Normal;
		public Brush Foreground { get; set; }
		public Thickness Padding { get; set; }
		public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
		public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
	}

	public class Control : FrameworkElement {
		private static Control focused;
		public Brush Background { get; set; }
		public Thickness BorderThickness { get; set; }
		public FontFamily FontFamily { get; set; }
		public double FontSize { get; set; } = 11;
		public Brush Foreground { get; set; }
		public HorizontalAlignment HorizontalContentAlignment { get; set; }
		public bool IsEnabled { get; set; } = true;
		public Thickness Padding { get; set; }

		/// <summary>Moves the focus here (LostFocus on the old holder, GotFocus here); false when disabled.</summary>
		public bool Focus() {
			if (!IsEnabled) return false;
			if (focused == this) return true;
			Control old = focused;
			focused = this;
			if (old != null) old.RaiseFocus(false);
			RaiseFocus(true);
			return true;
		}
	}

	public class UserControl : Control {
		private UIElement content;
		protected UIElement Content { get { return content; } set { Adopt(this, content, value); content = value; } }
		internal override IEnumerable<UIElement> VisualChildren { get { return content == null ? Enumerable.Empty<UIElement>() : new[] { content }; } }
	}

	public class ContentControl : Control {
		private object content;
		public object Content { get { return content; } set { Adopt(this, content, value); content = value; } }
		internal override IEnumerable<UIElement> VisualChildren { get { return content is UIElement ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); } }
	}

	public class ScrollViewer : ContentControl {
		public double VerticalOffset { get; private set; }
		/// <summary>
		/// The offset is stored as given, so ScrollToBottom leaves VerticalOffset at
		/// double.MaxValue; Silverlight keeps it within the scrollable range.
		/// </summary>
		public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
	}

	/// <summary>Silverlight Toolkit's extension (System.Windows.Controls.Toolkit), called on a ScrollViewer.</summary>
	public static class ScrollViewerExtensions {
		public static void ScrollToBottom(this ScrollViewer viewer) { viewer.ScrollToVerticalOffset(double.MaxValue); }
	}

	public class Button : Primitives.ButtonBase {
	}

	public class CheckBox : Primitives.ToggleButton {
	}

	public class HyperlinkButton : Primitives.ButtonBase {
		public Uri NavigateUri { get; set; }
		public string TargetName { get; set; }
	}

	public class ItemsControl : Control {
		public ItemsControl() { Items = new ItemCollection { Owner = this }; }
		public ItemCollection Items { get; private set; }
		/// <summary>
		/// ItemsSource copies the source into Items once, so later changes to an observable source
		/// never reach Items, unlike Silverlight, which follows its collection-change
		/// notifications.
		/// </summary>
		private IEnumerable itemsSource;
		/// <summary>Items become the source's items.</summary>
		public IEnumerable ItemsSource { get { return itemsSource; } set { itemsSource = value; Items.Clear(); foreach (object item in value ?? new object[0]) Items.Add(item); } }
		internal override IEnumerable<UIElement> VisualChildren { get { return Items.OfType<UIElement>(); } }
	}

	public class SelectionChangedEventArgs : RoutedEventArgs {
		public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
		public IList RemovedItems { get; private set; }
		public IList AddedItems { get; private set; }
	}

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	public class ListBox : Primitives.Selector {
		public SelectionMode SelectionMode { get; set; }
	}

	public class ComboBox : Primitives.Selector {
	}

	public class ListBoxItem : ContentControl {
	}

	public class ComboBoxItem : ListBoxItem {
	}

	public class TextChangedEventArgs : RoutedEventArgs {
	}

	public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

	public class TextBox : Control {
		private string text = string.Empty;

		public event TextChangedEventHandler TextChanged;

		/// <summary>As in Silverlight, only a real change raises TextChanged, later, from the dispatcher's queue.</summary>
		public string Text {
			get { return text; }
			set {
				if (text == (value ?? string.Empty)) return;
				text = value ?? string.Empty;
				Dispatcher.BeginInvoke(() => { if (TextChanged != null) TextChanged(this, new TextChangedEventArgs()); });
			}
		}

		public bool AcceptsReturn { get; set; }
		public bool IsReadOnly { get; set; }
		public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
		public Brush SelectionBackground { get; set; }
		public Brush SelectionForeground { get; set; }
		public int SelectionStart { get; set; }
		public int SelectionLength { get; set; }
		public void SelectAll() { SelectionStart = 0; SelectionLength = text.Length; }
	}

	public class Slider : Primitives.RangeBase {
		public Slider() { Maximum = 10; }
	}

	public class ProgressBar : Primitives.RangeBase {
		public ProgressBar() { Maximum = 100; }
	}

	/// <summary>ShowDialog picks the file that PickedFile names (the host's choice), or answers
	/// false when it names none.</summary>
	public sealed class OpenFileDialog {
		public static string PickedFile { get; set; }
		public string Filter { get; set; }
		public bool Multiselect { get; set; }
		public FileInfo File { get; private set; }

		/// <summary>
		/// Silverlight only lets ShowDialog run from a user-initiated handler and throws otherwise;
		/// this stub has no such check and ignores Filter and Multiselect.
		/// </summary>
		public bool? ShowDialog() {
			File = PickedFile == null ? null : new FileInfo(PickedFile);
			return File != null;
		}
	}

	/// <summary>ShowDialog takes the file that PickedFile names (the host's choice), or answers
	/// false when it names none; OpenFile creates that file.</summary>
	public sealed class SaveFileDialog {
		public static string PickedFile { get; set; }
		private string path;
		public string DefaultExt { get; set; }
		public string Filter { get; set; }
		public string SafeFileName { get { return Path.GetFileName(path); } }

		public bool? ShowDialog() {
			path = PickedFile;
			return path != null;
		}

		public Stream OpenFile() { return System.IO.File.Create(path); }
	}
}

namespace System.Windows.Controls.Primitives {
	public abstract class ButtonBase : ContentControl {
		public event RoutedEventHandler Click;

		/// <summary>Raises Click, as Silverlight does when the button is pressed and released.</summary>
		public virtual void OnClick() {
			if (Click != null) Click(this, new RoutedEventArgs());
		}
	}

	/// <summary>
	/// Clicking through OnClick only raises Click here and leaves IsChecked alone, whereas a
	/// Silverlight ToggleButton flips IsChecked on click.
	/// </summary>
	public class ToggleButton : ButtonBase {
		public bool? IsChecked { get; set; } = false;
	}

	public abstract class Selector : ItemsControl {
		private object selectedItem;

		public event SelectionChangedEventHandler SelectionChanged;

		public object SelectedItem {
			get { return selectedItem; }
			set {
				object old = selectedItem;
				if (Equals(old, value)) return;
				selectedItem = value;
				if (SelectionChanged != null)
					SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }));
			}
		}
	}

	public abstract class RangeBase : Control {
		private double value;

		public event RoutedPropertyChangedEventHandler<double> ValueChanged;

		public double Minimum { get; set; }
		/// <summary>
		/// Changing Minimum or Maximum here leaves Value as it was, whereas Silverlight coerces
		/// Value into the new range and can raise ValueChanged.
		/// </summary>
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
