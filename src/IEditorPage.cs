using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Windows.Browser;

public interface IEditorPage {

	void ApplyLayout(ColorPalette palette);

	/// <summary>
	/// Builds a panel for the palette; useRanges chooses how the palette entries are laid out.
	/// </summary>
	StackPanel CreateLayoutPanel(ColorPalette palette, bool useRanges);

	void ApplyFont(EntryGroup fonts);

	void AddFontEntry(GlyphSpec font);

	void Reset();

	void AddElement(FrameworkElement element);

	void AddShapeButton(SvgPath shape);

	void ApplyBackground(BackgroundSettings setting);

	/// <summary>
	/// Reads an image from the stream into the image-shape editor and reports the outcome through
	/// the callback as a success flag and a message.
	/// </summary>
	void LoadImageShape(Stream stream, string fileName, int? contrast, int? scale, bool completionPing, Action<bool, string> done);
}
