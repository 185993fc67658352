// Stand-in for Silverlight's System.Windows.Documents: only the font source type that TextBlock names.
using System;

namespace System.Windows.Documents {
	public class FontSource {
	}
}
