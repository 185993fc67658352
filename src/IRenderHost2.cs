using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Windows.Browser;

public interface IRenderHost2 {

	void ApplyLayout(ColorPalette format);

	/// <summary>
	/// Builds a panel for the palette; useRanges chooses how the palette entries are laid out.
	/// </summary>
	StackPanel CreateLayoutPanel(ColorPalette format, bool useRanges);

	void ApplyFont(EntryGroup colorInfo);

	void ApplyShape(GlyphSpec id);

	void Reset();

	void AddElement(FrameworkElement statusLink);

	void ApplyColors(SvgPath textInfo);

	void ApplyBackground(BackgroundSettings info);

	/// <summary>
	/// Writes the rendered image to the given stream and reports the outcome through the callback
	/// as a success flag and a message.
	/// </summary>
	void SaveImage(Stream stream, string fileName, int? fontSize, int? alpha, bool createColorInfo, Action<bool, string> onFix);
}
