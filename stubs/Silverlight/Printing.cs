// Stand-in for Silverlight's System.Windows.Printing: a print job raises its events with the
// printable area of a US Letter page in pixels; nothing is printed.
using System;

namespace System.Windows.Printing {
	public sealed class PrintPageEventArgs : EventArgs {
		public PrintPageEventArgs(Size printableArea) { PrintableArea = printableArea; }
		public Size PrintableArea { get; private set; }
		public UIElement PageVisual { get; set; }
	}

	public sealed class EndPrintEventArgs : EventArgs {
	}

	public class PrintDocument {
		public event EventHandler<PrintPageEventArgs> PrintPage;
		public event EventHandler<EndPrintEventArgs> EndPrint;

		public void Print(string documentName) {
			if (PrintPage != null) PrintPage(this, new PrintPageEventArgs(new Size(816, 1056)));
			if (EndPrint != null) EndPrint(this, new EndPrintEventArgs());
		}
	}
}
