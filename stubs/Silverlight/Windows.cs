// Stand-in for Silverlight's System.Windows core types: plain values and objects that keep what
// is set on them; nothing is drawn or laid out. Elements know their parent, so the tree can be
// walked (Parent, VisualTreeHelper, FindName); the host raises Loaded with RaiseLoaded().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows {
	/// <summary>
	/// Types here only hold values. GetValue and SetValue reach a public writable CLR property of
	/// the same name through reflection, or else a per-object dictionary that falls back to the
	/// property's default. A collection with an Owner sets the parent field, which FindName follows
	/// upward and which VisualChildren and RaiseLoaded follow downward.
	/// </summary>
	public struct Point {
		public double X { get; set; }
		public double Y { get; set; }
		public Point(double x, double y) : this() { X = x; Y = y; }
	}

	public struct Size {
		public double Width { get; set; }
		public double Height { get; set; }
		public Size(double width, double height) : this() { Width = width; Height = height; }
	}

	public struct Rect {
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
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
		public static bool operator ==(Thickness a, Thickness b) { return a.Equals(b); }
		public static bool operator !=(Thickness a, Thickness b) { return !a.Equals(b); }
		public override bool Equals(object o) { return o is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom; }
		public override int GetHashCode() { return HashCode.Combine(Left, Top, Right, Bottom); }
	}

	public struct CornerRadius {
		public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
		public double TopLeft { get; set; }
		public double TopRight { get; set; }
		public double BottomRight { get; set; }
		public double BottomLeft { get; set; }
	}

	public struct Duration {
		public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; }
		public TimeSpan TimeSpan { get; private set; }
	}

	public enum GridUnitType { Auto, Pixel, Star }

	public struct GridLength {
		public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
		public double Value { get; private set; }
		public GridUnitType GridUnitType { get; private set; }
	}

	public struct FontWeight {
		internal int Weight;
	}

	public static class FontWeights {
		public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
	}

	public enum HorizontalAlignment { Left, Center, Right, Stretch }
	public enum VerticalAlignment { Top, Center, Bottom, Stretch }
	public enum Visibility { Visible, Collapsed }
	public enum TextAlignment { Center, Left }
	public enum TextWrapping { Wrap = 1, NoWrap = 2 }

	/// <summary>A property of a type by name (set and read through the CLR property), or an attached
	/// property (kept on the object) when the type has no CLR property of that name.</summary>
	public sealed class DependencyProperty {
		internal DependencyProperty(string name, object defaultValue = null) { Name = name; DefaultValue = defaultValue; }
		internal string Name { get; private set; }
		internal object DefaultValue { get; private set; }
	}

	public sealed class PropertyPath : DependencyObject {
		public PropertyPath(object parameter) { Property = parameter as DependencyProperty; }
		internal DependencyProperty Property { get; private set; }
	}

	public partial class DependencyObject {
		private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

		private PropertyInfo Clr(DependencyProperty dp) {
			PropertyInfo p = GetType().GetProperty(dp.Name, BindingFlags.Public | BindingFlags.Instance);
			return p != null && p.CanWrite && p.GetIndexParameters().Length == 0 ? p : null;
		}

		public object GetValue(DependencyProperty dp) {
			PropertyInfo p = Clr(dp);
			if (p != null) return p.GetValue(this);
			object value;
			return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
		}

		public void SetValue(DependencyProperty dp, object value) {
			PropertyInfo p = Clr(dp);
			// When a writable CLR property of that name exists, SetValue runs its setter here, so
			// setting WidthProperty raises SizeChanged. In Silverlight, SetValue writes to the
			// property system and does not call the CLR wrapper.
			if (p != null) p.SetValue(this, value);
			else values[dp] = value;
		}
	}

	/// <summary>Silverlight's list shape: Add returns void, Remove returns bool. Elements added to a
	/// collection that has an owner get that owner as their parent.</summary>
	public abstract class PresentationFrameworkCollection<T> : DependencyObject, IEnumerable<T> {
		private readonly List<T> items = new List<T>();
		internal DependencyObject Owner;

		private void Link(T item, bool on) {
			if (Owner != null) UIElement.Adopt(Owner, on ? null : (object)item, on ? (object)item : null);
		}

		public int Count { get { return items.Count; } }
		public T this[int index] { get { return items[index]; } }
		/// <summary>
		/// An element that already has a parent is moved silently: its parent becomes this Owner
		/// while the old collection still holds it. Silverlight throws InvalidOperationException in
		/// this case.
		/// </summary>
		public void Add(T value) { items.Add(value); Link(value, true); }
		public void Insert(int index, T value) { items.Insert(index, value); Link(value, true); }
		public bool Remove(T value) { bool removed = items.Remove(value); if (removed) Link(value, false); return removed; }
		public void Clear() { foreach (T value in items) Link(value, false); items.Clear(); }
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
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

	public sealed class StartupEventArgs : EventArgs {
		internal StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
		public IDictionary<string, string> InitParams { get; private set; }
	}

	public delegate void StartupEventHandler(object sender, StartupEventArgs e);

	public partial class Application {
		private static Application current;
		private static readonly SilverlightHost host = new SilverlightHost();
		private ResourceDictionary resources = new ResourceDictionary();

		public Application() { current = this; }

		public static Application Current { get { return current ?? (current = new Application()); } }

		public ResourceDictionary Resources { get { return resources; } set { resources = value; } }

		/// <summary>One host for the process: the host stand-in fills in Host.InitParams.</summary>
		public SilverlightHost Host { get { return host; } }

		public UIElement RootVisual { get; set; }

		public event StartupEventHandler Startup;

		/// <summary>Raised by the host stand-in, as the plug-in does when the application starts.</summary>
		public void RaiseStartup() {
			if (Startup != null) Startup(this, new StartupEventArgs(Host.InitParams));
		}

		/// <summary>"/Assembly;component/path" reads the embedded resource named path from that
		/// assembly; a uri without the component part looks in the application's and the entry
		/// assembly. Null when there is no such resource.</summary>
		public static StreamResourceInfo GetResourceStream(Uri uriResource) {
			string path = uriResource.OriginalString, assembly = null;
			int c = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
			if (c >= 0) { assembly = path.Substring(0, c).TrimStart('/'); path = path.Substring(c + 11); }
			path = path.TrimStart('/');
			IEnumerable<Assembly> candidates = assembly != null
				? AppDomain.CurrentDomain.GetAssemblies().Where(a => string.Equals(a.GetName().Name, assembly, StringComparison.OrdinalIgnoreCase))
				: new[] { current == null ? null : current.GetType().Assembly, Assembly.GetEntryAssembly() };
			foreach (Assembly a in candidates.Where(a => a != null && !a.IsDynamic)) {
				string name = a.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
				if (name != null) return new StreamResourceInfo(a.GetManifestResourceStream(name), null);
			}
			return null;
		}

		/// <summary>Reads the named entry out of a zip package; null when the package has no such entry.</summary>
		public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource) {
			string part = uriResource.OriginalString.TrimStart('/');
			using (ZipArchive zip = new ZipArchive(zipPackageStreamResourceInfo.Stream, ZipArchiveMode.Read, true)) {
				ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName.Replace('\\', '/'), part, StringComparison.OrdinalIgnoreCase));
				if (entry == null) return null;
				MemoryStream copy = new MemoryStream();
				using (Stream s = entry.Open()) s.CopyTo(copy);
				copy.Position = 0;
				return new StreamResourceInfo(copy, null);
			}
		}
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

	public class SizeChangedEventArgs : RoutedEventArgs {
		internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
		public Size PreviousSize { get; private set; }
		public Size NewSize { get; private set; }
	}

	public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

	public class UIElement : DependencyObject {
		public static readonly DependencyProperty OpacityProperty = new DependencyProperty("Opacity");
		private static UIElement captured;
		internal DependencyObject parent;

		internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

		/// <summary>Makes owner the parent of the new child and takes it from the old one.</summary>
		internal static void Adopt(DependencyObject owner, object old, object now) {
			UIElement o = old as UIElement, n = now as UIElement;
			if (o != null && o.parent == owner) o.parent = null;
			if (n != null) n.parent = owner;
		}

		public double Opacity { get; set; } = 1;
		public Visibility Visibility { get; set; }
		public bool IsHitTestVisible { get; set; } = true;
		public Media.Transform RenderTransform { get; set; }
		public Point RenderTransformOrigin { get; set; }
		public Media.Geometry Clip { get; set; }
		public Media.Effects.Effect Effect { get; set; }
		public Media.CacheMode CacheMode { get; set; }

		public event Input.MouseEventHandler MouseEnter, MouseLeave, MouseMove, LostMouseCapture;
		public event Input.MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
		public event Input.MouseWheelEventHandler MouseWheel;
		public event Input.KeyEventHandler KeyDown, KeyUp;
		public event RoutedEventHandler GotFocus, LostFocus;

		internal void RaiseFocus(bool got) {
			RoutedEventHandler handler = got ? GotFocus : LostFocus;
			if (handler != null) handler(this, new RoutedEventArgs());
		}

		/// <summary>
		/// This always returns true and takes capture from any earlier element without raising that
		/// element's LostMouseCapture. Silverlight's CaptureMouse can return false, for example
		/// while another element holds capture.
		/// </summary>
		public bool CaptureMouse() { captured = this; return true; }

		public void ReleaseMouseCapture() {
			if (captured != this) return;
			captured = null;
			if (LostMouseCapture != null) LostMouseCapture(this, new Input.MouseEventArgs(new Point()));
		}

		// Nothing is laid out.
		public void Measure(Size availableSize) { }
		public void Arrange(Rect finalRect) { }
		public void InvalidateMeasure() { }
		public void InvalidateArrange() { }
		public void UpdateLayout() { }
	}

	public class FrameworkElement : UIElement {
		public static readonly DependencyProperty WidthProperty = new DependencyProperty("Width"), HeightProperty = new DependencyProperty("Height");
		private double width = double.NaN, height = double.NaN;

		public double Width { get { return width; } set { Resize(value, height); } }
		public double Height { get { return height; } set { Resize(width, value); } }
		/// <summary>
		/// These are the set Width and Height, or 0 while unset (NaN), not sizes computed by a
		/// layout pass as in Silverlight.
		/// </summary>
		public double ActualWidth { get { return double.IsNaN(width) ? 0 : width; } }
		public double ActualHeight { get { return double.IsNaN(height) ? 0 : height; } }
		public double MaxHeight { get; set; } = double.PositiveInfinity;
		public Thickness Margin { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
		public Style Style { get; set; }
		public object Tag { get; set; }
		public string Name { get; set; }
		private object dataContext;
		/// <summary>Set by the XAML reader for a property bound as "{Binding}": it takes each new DataContext.</summary>
		internal Action<object> DataContextBinding;
		public object DataContext { get { return dataContext; } set { dataContext = value; if (DataContextBinding != null) DataContextBinding(value); } }
		public DependencyObject Parent { get { return parent; } }

		public event RoutedEventHandler Loaded;
		public event SizeChangedEventHandler SizeChanged;

		/// <summary>The size is the one set, so SizeChanged comes when Width or Height changes it.</summary>
		private void Resize(double w, double h) {
			// SizeChanged fires at once inside the setter, not after layout as in Silverlight.
			// Setting Width from NaN to 0 keeps ActualWidth at 0, so no event is raised.
			Size old = new Size(ActualWidth, ActualHeight);
			width = w; height = h;
			if ((old.Width != ActualWidth || old.Height != ActualHeight) && SizeChanged != null)
				SizeChanged(this, new SizeChangedEventArgs(old, new Size(ActualWidth, ActualHeight)));
		}

		/// <summary>The host calls this on the root visual when it shows it: Loaded is raised on the
		/// element and then on each element below it.</summary>
		public void RaiseLoaded() {
			if (Loaded != null) Loaded(this, new RoutedEventArgs());
			foreach (UIElement child in VisualChildren.ToArray()) {
				FrameworkElement f = child as FrameworkElement;
				if (f != null) f.RaiseLoaded();
			}
		}

		/// <summary>The name scope is the whole tree: the element of that Name under the root.</summary>
		public object FindName(string name) {
			UIElement root = this;
			while (root.parent is UIElement) root = (UIElement)root.parent;
			return Find(root, name);
		}

		private static FrameworkElement Find(UIElement e, string name) {
			FrameworkElement f = e as FrameworkElement;
			if (f != null && f.Name == name) return f;
			foreach (UIElement child in e.VisualChildren) {
				FrameworkElement found = Find(child, name);
				if (found != null) return found;
			}
			return null;
		}
	}
}
