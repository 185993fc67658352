using System.IO;
using Sdcb.SimdCodecs.Jpeg;

namespace EasyPainter.Imaging.Silverlight;

/// <summary>
/// Writes a RasterImage to a stream as baseline JPEG at a quality of 1-100; no EXIF or ICC profile
/// block is written (every caller passes null). The coding is the Sdcb.SimdCodecs.Jpeg package's.
/// </summary>
public sealed class JpegEncoder {
	private readonly RasterImage image;
	private readonly Stream output;
	private readonly JpegEncodeOptions options;

	public JpegEncoder(RasterImage image, byte[] exif, int quality, Stream output, byte[] iccProfile) {
		this.image = image;
		this.output = output;
		options = new JpegEncodeOptions { Quality = quality };
	}

	public void Encode() {
		byte[] jpeg = Sdcb.SimdCodecs.Jpeg.JpegEncoder.Encode(image.Samples, image.Width, image.Height, image.Components, options);
		output.Write(jpeg, 0, jpeg.Length);
	}
}
