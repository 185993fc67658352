// Stand-in for Silverlight's System.Windows.Media.Imaging: a WriteableBitmap keeps its ARGB pixels
// (width x height) that only the program's own code writes; Render draws nothing.
using System;

namespace System.Windows.Media.Imaging {
	public abstract class BitmapSource : ImageSource {
		public int PixelWidth { get; internal set; }
		public int PixelHeight { get; internal set; }
	}

	/// <summary>Nothing is downloaded, so the size stays 0.</summary>
	public sealed class BitmapImage : BitmapSource {
		public BitmapImage(Uri uriSource) { }
	}

	public sealed class WriteableBitmap : BitmapSource {
		public WriteableBitmap(int pixelWidth, int pixelHeight) {
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			Pixels = new int[pixelWidth * pixelHeight];
		}

		public int[] Pixels { get; private set; }

		// Nothing is drawn: the pixels stay as the program wrote them.
		public void Render(UIElement element, Transform transform) { }
		public void Invalidate() { }
	}
}
