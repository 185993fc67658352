// Stand-in for Silverlight's System.Windows.Markup: the namespace the files import (the XAML reader
// itself comes with the start).
using System;

namespace System.Windows.Markup {
	public static class XamlReader {
	}
}
