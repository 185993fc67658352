namespace EasyPainter.Imaging.Silverlight;

/// <summary>
/// An image to encode: width x height ARGB pixels, row by row, turned into interleaved 8-bit RGB
/// samples (callers pass 3 components), opaque or put on white as the Placement says.
/// </summary>
public sealed class RasterImage {
	public readonly int Width, Height, Components;
	public readonly byte[] Samples;

	public RasterImage(int width, int height, int components, Placement model, int[] pixels) {
		Width = width;
		Height = height;
		Components = components;
		Samples = new byte[width * height * components];
		for (int i = 0, k = 0; i < width * height; i++) {
			int p = pixels[i], a = model.IsSelected ? 255 : (p >> 24) & 255;
			int r = ((p >> 16) & 255) * a / 255 + 255 - a, g = ((p >> 8) & 255) * a / 255 + 255 - a, b = (p & 255) * a / 255 + 255 - a;
			Samples[k++] = (byte)r;
			Samples[k++] = (byte)g;
			Samples[k++] = (byte)b;
		}
	}
}
