// Stand-in for Silverlight's XAML loading (System.Windows.Markup.XamlReader and
// Application.LoadComponent): a plain reader. Element names are types of this stand-in,
// attributes are set by reflection with plain conversions (numbers, enums, Thickness, #AARRGGBB and
// named brushes, GridLength), x:Name sets the element's Name (the name scope that FindName
// searches), event attributes are hooked to the component's method of that name, and "{Binding}"
// (the one binding form) binds the property to the element's DataContext.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup {
	public static class XamlReader {
		private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

		public static object Load(string xaml) {
			return Build(XElement.Parse(xaml), null, null);
		}

		internal static void Load(object component, TextReader reader) {
			Build(XElement.Load(reader), component, component);
		}

		private static Type FindType(string name) {
			// Elements are matched by local name alone among this assembly's public System.Windows
			// types; Silverlight resolves them through the XAML namespace declarations.
			Type type = typeof(XamlReader).Assembly.GetTypes().FirstOrDefault(t => t.IsPublic && t.Name == name && t.Namespace.StartsWith("System.Windows"));
			if (type == null) throw new XamlParseException("Unknown element " + name);
			return type;
		}

		private static object Build(XElement element, object instance, object component) {
			if (instance == null) instance = Activator.CreateInstance(FindType(element.Name.LocalName));
			foreach (XAttribute attribute in element.Attributes()) {
				if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class") continue;
				string name = attribute.Name == X + "Name" ? "Name" : attribute.Name.LocalName;
				SetMember(instance, name, attribute.Value, component);
			}
			foreach (XNode node in element.Nodes()) {
				XElement child = node as XElement;
				if (child != null && child.Name.LocalName.Contains(".")) {
					PropertyInfo property = instance.GetType().GetProperty(child.Name.LocalName.Split('.')[1]);
					object target = property.GetValue(instance);
					foreach (XElement item in child.Elements()) {
						object value = Build(item, null, component);
						if (target is IList || target?.GetType().GetMethod("Add") != null) target.GetType().GetMethod("Add").Invoke(target, new[] { value });
						else property.SetValue(instance, value);
					}
				} else if (child != null) {
					AddContent(instance, Build(child, null, component));
				} else if (node is XText) {
					AddContent(instance, ((XText)node).Value.Trim());
				}
			}
			return instance;
		}

		/// <summary>Child content goes where Silverlight's content property would put it.</summary>
		private static void AddContent(object parent, object child) {
			if (parent is Panel) ((Panel)parent).Children.Add((UIElement)child);
			else if (parent is ItemsControl) ((ItemsControl)parent).Items.Add(child);
			else if (parent is Border) ((Border)parent).Child = (UIElement)child;
			else if (parent is TextBlock) ((TextBlock)parent).Text = (string)child;
			else parent.GetType().GetProperty("Content", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(parent, child);
		}

		private static void SetMember(object instance, string name, string text, object component) {
			int dot = name.IndexOf('.');
			if (dot > 0) {
				FieldInfo field = FindType(name.Substring(0, dot)).GetField(name.Substring(dot + 1) + "Property");
				((DependencyObject)instance).SetValue((DependencyProperty)field.GetValue(null), ParseInt(text));
				return;
			}
			EventInfo evt = instance.GetType().GetEvent(name);
			if (evt != null) {
				MethodInfo handler = component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (handler == null) throw new XamlParseException("No handler " + text + " for " + name);
				evt.AddEventHandler(instance, Delegate.CreateDelegate(evt.EventHandlerType, component, handler));
				return;
			}
			PropertyInfo property = instance.GetType().GetProperty(name);
			if (property == null) throw new XamlParseException("Unknown attribute " + name + " on " + instance.GetType().Name);
			// Only the bare "{Binding}" is recognised; other markup extensions such as {Binding
			// Path} or {StaticResource} are treated as literal text, where Silverlight would
			// evaluate them.
			if (text == "{Binding}") {
				((FrameworkElement)instance).DataContextBinding = value => property.SetValue(instance, value);
				return;
			}
			property.SetValue(instance, Convert(text, property.PropertyType));
		}

		private static object ParseInt(string text) {
			return int.Parse(text, CultureInfo.InvariantCulture);
		}

		private static object Convert(string text, Type type) {
			if (type == typeof(string) || type == typeof(object)) return text;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(bool)) return bool.Parse(text);
			if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(int)) return ParseInt(text);
			if (type == typeof(Thickness)) {
				double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
			}
			if (type == typeof(GridLength)) {
				if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
				if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
				return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
			}
			if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
			if (type == typeof(Color)) return ParseColor(text);
			throw new XamlParseException("Cannot convert '" + text + "' to " + type.Name);
		}

		private static Color ParseColor(string text) {
			if (!text.StartsWith("#")) return (Color)typeof(Colors).GetProperty(text).GetValue(null);
			uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
			if (text.Length == 7) argb |= 0xFF000000;
			return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}
	}

	public class XamlParseException : Exception {
		public XamlParseException(string message) : base(message) { }
	}
}

namespace System.Windows {
	public partial class Application {
		/// <summary>Reads the XAML resource at the uri into the component, whose element is the root.</summary>
		public static void LoadComponent(object component, Uri resourceLocator) {
			Resources.StreamResourceInfo resource = GetResourceStream(resourceLocator);
			if (resource == null) throw new Markup.XamlParseException("No resource " + resourceLocator);
			using (StreamReader reader = new StreamReader(resource.Stream)) Markup.XamlReader.Load(component, reader);
		}
	}
}
