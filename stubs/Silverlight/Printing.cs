// Stand-in for Silverlight's System.Windows.Printing: the event data of a print job; nothing is printed.
using System;

namespace System.Windows.Printing {
	public sealed class PrintPageEventArgs : EventArgs {
		public PrintPageEventArgs(Size printableArea) { PrintableArea = printableArea; }
		public Size PrintableArea { get; private set; }
		public UIElement PageVisual { get; set; }
	}

	public sealed class EndPrintEventArgs : EventArgs {
	}
}
