using System.Windows.Controls;

namespace EasyPainter.Imaging.Silverlight;

/// <summary>
/// How a RasterImage is coded: Item is the JPEG coding process; IsSelected marks the pixels as
/// opaque (alpha dropped), otherwise they are put on white by their alpha.
/// </summary>
public struct Placement {
	public WordItem Item;
	public bool IsSelected;
}
