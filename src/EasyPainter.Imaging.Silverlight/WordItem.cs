namespace EasyPainter.Imaging.Silverlight;

/// <summary>
/// The JPEG coding process of a RasterImage (Placement.Item); Baseline is sequential DCT.
/// </summary>
public enum WordItem {
	Baseline
}
