/*
 * Lets the user brush a mask over an image, turns the painted region into a cropped mask shape,
 * and runs the palette rows, status log, custom-size fields and brush undo history around that
 * editor. Mouse handlers build a Stroke on inkPresenter. CommitInkStroke rasterises the stroke
 * into inkBuffer, writes brush values into commitImage's pixels and pushes the XOR differences
 * onto undoStack. Undo and Redo replay those differences in either direction. ApplyImageShape
 * later reads commitImage and previewImage to decide which pixels belong to the shape.
 * BuildPaletteRow stores each ColorScheme in button Tags, which the click handlers and the
 * background switch read back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

public sealed partial class CloudEditorPage : IEditorPage
{
	/// <summary>
	/// Builds a full-size mask from the committed paint and the preview, crops it to the bounding
	/// box of the kept pixels, and registers the result as a mask shape. The callback receives
	/// false with a message when nothing is kept; otherwise it is passed on to generation or called
	/// with true.
	/// </summary>
	public void ApplyImageShape (bool popup, Action<bool, string> callback)
	{
		// Commits any stroke still being drawn, so that its pixels are in commitImage before
		// commitImage is read.
		CommitInkStroke ();
		SelectItem (null);

		// The base image sets the working size. Both pixel arrays read below must have exactly w*h
		// entries, or the method throws.
		int w = ((WriteableBitmap) baseImage.Source).PixelWidth;
		int h = ((WriteableBitmap) baseImage.Source).PixelHeight;
		//New mask layer
		VisualKit.BitmapCanvas layer = new VisualKit.BitmapCanvas (w, h);

		bool invert = interiorMode == InteriorMode.kInverted;

		int[] mask = layer.Buffer.Pixels;
		int[] mImg = ((WriteableBitmap) commitImage.Source).Pixels;
		int[] aImg = ((WriteableBitmap) previewImage.Source).Pixels;

		if (mImg.Length != w * h) {
			throw new Exception (StringTable.Get (-1126980999));
		}

		if (aImg.Length != w * h) {
			throw new Exception (StringTable.Get (-1126981204));
		}

		int count = 0;
		// The bounds start at the extremes, so the first kept pixel sets all four of them.
		int xmin = Int32.MaxValue, xmax = Int32.MinValue;
		int ymin = Int32.MaxValue, ymax = Int32.MinValue;

		for (int y = 0; y < h; ++y) {
			for (int x = 0; x < w; ++x) {
				//Use original alpha where paint alpha is 0; otherwise, use paint alpha.
				int vC = (mImg [y * w + x] & unchecked((int) 0xFF000000)) == 0 ? aImg [y * w + x] : mImg [y * w + x];
				// Only the low byte of the chosen pixel is tested. A value below 128 counts as
				// dark: 40 is dark and 200 is light.
				bool bVal = (vC & 255) < 128;
				// A pixel is kept when it is dark in inverted mode, or light otherwise. For
				// example, a light pixel in masked mode is kept and set to -1, which has every bit
				// set.
				if (bVal && invert || !bVal && !invert) {
					mask [y * w + x] = -1;
					++count;
					if (xmin > x) {
						xmin = x;
					}
					if (xmax < x) {
						xmax = x;
					}
					if (ymin > y) {
						ymin = y;
					}
					if (ymax < y) {
						ymax = y;
					}
				} else {
					// A pixel that is not kept is made fully transparent, so only kept pixels show
					// in the mask.
					layer.Buffer.Pixels [y * w + x] = 0;
				}
			}
		}

		// When no pixel was kept the bounds are still at their start values, and the method
		// returns without building a shape, telling the callback it failed.
		if (xmin > xmax) {
			if (callback != null) {
				callback (false, StringTable.Get (-1126980638));
			}
			return;
		}

		//Crop to the ink region only.
		VisualKit.BitmapCanvas cropLayer;
		VisualKit.BitmapCanvas fullLayer = layer;

		// Keeps the full size, because w and h are reused below for the crop size.
		int pw = w, ph = h;

		// The bounds are inclusive: xmin 10 and xmax 19 give a width of 10.
		w = xmax - xmin + 1;
		h = ymax - ymin + 1;

		layer = new VisualKit.BitmapCanvas (w, h);
		{
			var context = layer.Bitmap;
			var inkImg = new Image () {Width = pw, Height = ph, Source = fullLayer.Bitmap};
			// Shifting the full-size mask by (-xmin, -ymin) puts the bounding box's corner at the
			// origin of the smaller bitmap. Whatever lies outside it is clipped.
			context.Render (inkImg, new TranslateTransform () {
				X = -xmin, Y = -ymin
			});
		}
		// Invalidate is needed before the rendered pixels show wherever this bitmap is displayed.
		layer.Invalidate ();

		// Crops the original image with the same offset, so the cropped original lines up pixel
		// for pixel with the cropped mask.
		cropLayer = new VisualKit.BitmapCanvas (w, h);
		{
			var context = cropLayer.Bitmap;
			var img = new Image () {Width = pw, Height = ph, Source = ((WriteableBitmap) showOriginalImage.Source)};
			context.Render (img, new TranslateTransform () {
				X = -xmin, Y = -ymin
			});
		}
		cropLayer.Invalidate ();

		var imgOut = new Image ();
		imgOut.Width = layer.GetWidth ();
		imgOut.Height = layer.GetHeight ();
		imgOut.Source = layer.Bitmap;

		// The shape gets the cropped mask image, the cropped original and a rectangle at the
		// origin with the crop's size. It is then added to the shared ShapeCatalog.
		var tag = SvgPath.Create (FrameworkExtensions.CastOrThrow<string> (previewImage.Tag), null, SvgPath.ShapeKind.kMask, 1, new VisualKit.ElementWrapper (imgOut, null), cropLayer, (VisualKit.DoubleRect) new Rect (0, 0, imgOut.Width, imgOut.Height), false);
		ShapeCatalog.GetInstance ().AddItem (tag);

		if (clearButton != null) {
			((FrameworkElement) clearButton.Content).Opacity = 1;
			clearButton.IsEnabled = true;
		}

		// Generation runs only when a popup is requested and the document is idle. It passes the
		// new shape and its aspect ratio, and hands the callback on.
		if (popup && !document.IsBusy ()) {
			document.Generate (new CloudWorkspace.GenerationRequest () {
				Shape = tag, AspectRatio = tag.GetAspectRatio ()
			}, callback, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Aspect });
		} else {
			callback (true, StringTable.Get (-1126973008));
		}
	}

	#region Create and display function
	public void AddImageShapeCancelButton_Click (object sender, RoutedEventArgs e)
	{
		SelectItem (null);
	}

	/// <summary>
	/// Clips the border to its new size so its content cannot draw outside it. A 300x200 size gives
	/// the clip rectangle (0, 0, 300, 200).
	/// </summary>
	public void AddImageShapeImageBorderBorder_SizeChanged (object sender, SizeChangedEventArgs e) 
	{
		Border border = FrameworkExtensions.CastOrThrow<Border> (sender);
		RectangleGeometry clip = new RectangleGeometry ();
		clip.Rect = new Rect (0, 0, e.NewSize.Width, e.NewSize.Height);
		border.Clip = clip;
	}
	#endregion Create and display function
	#region ColourLovers
	/// <summary>
	/// Characters '0'–'9' map to 0–9. Every other character is treated as a lowercase letter, so
	/// 'c' gives 12, while 'A' gives 65-97+10 = -22.
	/// </summary>
	int HexDigitValue (char c) 
	{
		if (c >= 48 && c <= 57) {
			return c - 48;
		} else {
			return c - 97 + 10;
		}
	}

	/// <summary>
	/// Accepts up to six hex digits in either case, shifting four bits per digit: "ff8800" yields
	/// 0xFF8800. Six digits fit in 24 bits, so the value cannot overflow. An empty string returns
	/// true with 0. A bad character returns false and leaves a partial value.
	/// </summary>
	static bool TryParseHex (string text, out uint value) 
	{
		value = 0;
		if (text.Length > 6) {
			return false;
		}

		for (int i = 0; i < text.Length; i++) {
			value <<= 4;
			char ch = text [i];
			int val;
			if (ch >= 48 && ch <= 57) {
				val = ch - 48;
			} else if (ch >= 97/*'a'*/ && ch <= 102/*'f'*/) {
				val = ch - 97 + 10;
			} else if (ch >= 65/*'A'*/ && ch <= 70/*'F'*/) {
				val = ch - 65 + 10;
			} else {
				return false;
			}
			value += (uint) val;
		}
		return true;
	}

	internal void ColourLoversManualAcceptButton_Click (object sender, RoutedEventArgs e)
	{
		// Clicks are ignored while the document is busy. A notice appears only when the box holds
		// no text.
		if (document.IsBusy ()) {
			return;
		}
		if (!TryAddPaletteColour ()) {
			ShowNotice (StringTable.Get (-1126981181));
		}
	}

	internal bool TryAddPaletteColour ()
	{
		// Fails only on null or whitespace text. Any other text goes to ColorScheme.Parse as it
		// stands, and the result is appended as a new row.
		if (colourLoversManualBox.Text == null || colourLoversManualBox.Text.Trim () == string.Empty) {
			return false;
		}
		string text = colourLoversManualBox.Text;
		ColorScheme scheme = ColorScheme.Parse (text);
		colourLoversResultStack.Children.Add (BuildPaletteRow (scheme));
		return true;
	}

	internal void ColourLoversSearchAcceptButton_Click (object sender, RoutedEventArgs e)
	{
		if (document.IsBusy ()) {
			return;
		}

		// The button's Tag string picks the search source. An unmatched tag throws.
		string tag = FrameworkExtensions.CastOrThrow<string> (FrameworkExtensions.CastOrThrow<Button> (sender).Tag);
		if (tag == StringTable.Get (-1126981314)) {
			RunSearch (ColourLoversSource.kKeyword);
		} else if (tag == StringTable.Get (-1126981325)) {
			RunSearch (ColourLoversSource.kPaged);
		} else if (tag == StringTable.Get (-1126981303)) {
			RunSearch (ColourLoversSource.kPopular);
		} else if (tag == StringTable.Get (-1127007664)) {
			RunSearch (ColourLoversSource.kRandom);
		} else {
			throw new Exception (StringTable.Get (-1126981281));
		}
	}

	/// <summary>
	/// Creates the ColourLovers color preview StackPanel.
	/// </summary>
	StackPanel BuildPaletteRow (ColorScheme a) 
	{
		// A wide preview button whose Tag holds the scheme. Clicking it applies the palette, and
		// the background switch rebuilds its content from this Tag.
		Button o = new Button() {
			HorizontalAlignment = HorizontalAlignment.Stretch, 
			Style = (Style) Application.Current.Resources [StringTable.Get (-1126966247)], 
			HorizontalContentAlignment = HorizontalAlignment.Left, 
			Tag = a
		};
		// Builds the preview with the current paletteState, so new rows match the selected
		// background mode.
		o.Content = CreateLayoutPanel (a.ToPalette (paletteState), true);
		o.Click += new RoutedEventHandler (ColourLoversRespinButton_Click);

		StackPanel p = new StackPanel () {
			Orientation = Orientation.Horizontal
		};
		// The small add-to-theme button. It also carries the scheme in its Tag for its click
		// handler.
		Button q = new Button() {
			Style = (Style)Application.Current.Resources [StringTable.Get (-1126981262)], 
			Tag = a, 
			Content = StringTable.Get (-1126981477),
			FontSize = 10,
		}; 
		q.SetValue (ToolTipService.ToolTipProperty, StringTable.Get (-1126981460));
		q.Click += new RoutedEventHandler (ColourLoversAddToThemeButton_Click);                
		p.Children.Add (q);
		p.Children.Add (o);
		// ColourLoversBackgroundButton_Click reads the row's Tag to find the preview button, so
		// every row in the result stack needs it.
		p.Tag = o;

		return p;

	}

	/// <summary>
	/// Appends a source-specific suffix to the base address and starts a background load. An empty
	/// keyword returns before any message or task is created, and sources without a case here
	/// throw.
	/// </summary>
	internal void RunSearch (ColourLoversSource source)
	{
		string keyword;

		ThemeBuildJob job = new ThemeBuildJob ();
		job.Page = this;
		job.SourceUrl = StringTable.Get (-1126981445);
		switch (source) {
		case ColourLoversSource.kPaged:
			// The current offset is used first and then advanced, so successive paged searches
			// request 0, 50, 100, and so on.
			job.SourceUrl += StringTable.Get (-1126981398) + pageOffset.ToString ();
			pageOffset += 50;
			break;
		case ColourLoversSource.kPopular:
			job.SourceUrl += StringTable.Get (-1126981627);
			break;
		case ColourLoversSource.kKeyword:
			if (colourLoversSearchBox.Text == null || colourLoversSearchBox.Text.Trim () == string.Empty) {
				return;
			}
			keyword = colourLoversSearchBox.Text;
			// Only carriage returns, line feeds and tabs are trimmed from the ends. Spaces stay
			// and are URL-encoded along with the rest.
			keyword = keyword.Trim (new char[] {'\r', '\n', '\t'});					
			keyword = ClientHelpers.EncodeUrl (keyword);
			job.SourceUrl += StringTable.Get (-1126981590) + keyword + StringTable.Get (-1126981573);
			break;
		default:
			throw new Exception (StringTable.Get (-1126981532));
		}

		ShowMessage (StringTable.Get (-1126979685), true);
		// The job's LoadPalette runs as a background task whose progress is shown on progressBar.
		BackgroundTask task = new BackgroundTask (StringTable.Get (-1126979662), job.LoadPalette, null, true);
		task.ProgressBar = progressBar;
	}

	void ColourLoversRespinButton_Click (object sender, RoutedEventArgs e)
	{
		// The palette is built with the current paletteState before the busy check, so a click
		// while busy has no effect.
		ColorScheme scheme = FrameworkExtensions.CastOrThrow<ColorScheme> (FrameworkExtensions.CastOrThrow<Button> (sender).Tag);
		ColorPalette col = scheme.ToPalette (paletteState);
		if (document.IsBusy ()) {
			return;
		}

		if (document.LogDiagnostics) {
			// With diagnostics on, the palette is written back into the manual box as text,
			// together with the scheme's source title, note and name.
			string themeText = StringTable.Get (-1126979648) + col.name + StringTable.Get (-1126998009);
			// Substring(2) drops the two alpha digits of ToCode's output, and the background is
			// written once, ahead of the other colours.
			themeText += StringTable.Get (-1126979628) + col.background.ToCode ().Substring (2).ToLower ();
			foreach (ColorPalette.ColorCode u in col.colors) {
				if (!(u == col.background)) {
					themeText += StringTable.Get (-1126979590) + u.ToCode ().Substring (2).ToLower ();
				}
			}
			themeText += StringTable.Get (-1126979599);
			themeText = themeText + StringTable.Get (-1126979833) + scheme.SourceTitle + StringTable.Get (-1126995838) + scheme.SourceNote + StringTable.Get (-1126979794) + scheme.SourceName + StringTable.Get (-1126979807);
			colourLoversManualBox.Text = themeText;
		}
		// Requests generation from the shared app state with this palette, filtered to the theme,
		// with no callback.
		CloudWorkspace.AppState.Generate (new CloudWorkspace.GenerationRequest () { Palette = col, UsePalette = true}, null, new FilterFlag[] { FilterFlag.Theme });
	}

	/// <summary>
	/// Handles the Click event of the ColourLoversAddToThemeButton control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	void ColourLoversAddToThemeButton_Click (object sender, RoutedEventArgs e)
	{
		// Dims the button as feedback. It stays enabled, so each further click registers the
		// palette again.
		FrameworkExtensions.CastOrThrow<Button> (sender).Opacity = 0.2;
		ColorScheme scheme = FrameworkExtensions.CastOrThrow<ColorScheme> (FrameworkExtensions.CastOrThrow<Button> (sender).Tag);		
		ColorPalette col = scheme.ToPalette (paletteState);
		PaletteStore.GetInstance ().Register (col);
	}

	/// <summary>
	/// ColourLovers the background button_ click.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	internal void ColourLoversBackgroundButton_Click (object sender, RoutedEventArgs e)
	{
		Button a = sender as Button;
		// The Tag is lowercased before being compared with the table strings.
		string b = (a.Tag as string).ToLower ();
		paletteState = ColorScheme.LayoutMode.kColourLovers;

		Thickness c = new Thickness (0);
		Thickness d = new Thickness (1);
		// Clears all seven borders first, so only the chosen mode's button ends up outlined. An
		// unknown tag throws after the borders are cleared and the mode has been set to
		// kColourLovers.
		colourLoversAutoButton.BorderThickness = c;
		colourLoversBlackButton.BorderThickness = c;
		colourLoversWhiteButton.BorderThickness = c;
		colourLoversDarkestButton.BorderThickness = c;
		colourLoversBrightestButton.BorderThickness = c;
		colourLoversFarthestButton.BorderThickness = c;
		colourLoversFirstButton.BorderThickness = c;
		if (b == StringTable.Get (-1126979790)) {
			paletteState = ColorScheme.LayoutMode.kColourLovers;
			colourLoversBlackButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979770)) {
			paletteState = ColorScheme.LayoutMode.kCoffeeLark;
			colourLoversWhiteButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979750)) {
			paletteState = ColorScheme.LayoutMode.k30;
			colourLoversDarkestButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979732)) {
			paletteState = ColorScheme.LayoutMode.k3dPastels;
			colourLoversBrightestButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979716)) {
			paletteState = ColorScheme.LayoutMode.kGrandeur;
			colourLoversFarthestButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979953)) {
			paletteState = ColorScheme.LayoutMode.kTrends;
			colourLoversFirstButton.BorderThickness = d;
		} else if (b == StringTable.Get (-1126979965)) {
			paletteState = ColorScheme.LayoutMode.kWebsafe;
			colourLoversAutoButton.BorderThickness = d;
		} else {
			throw new Exception (StringTable.Get (-1126979946));
		}

		// Re-renders every existing row in the new layout mode. This relies on each row's Tag
		// being its preview button and that button's Tag being a ColorScheme; any other child
		// throws.
		foreach (UIElement uiElement in colourLoversResultStack.Children) {
			Button button = FrameworkExtensions.CastOrThrow<Button> (FrameworkExtensions.CastOrThrow<StackPanel> (uiElement).Tag);
			ColorScheme item = FrameworkExtensions.CastOrThrow<ColorScheme> (button.Tag);
			StackPanel content = CreateLayoutPanel (item.ToPalette (paletteState), true);
			button.Content = content;
		}
	}
	#endregion ColourLovers
	#region Message box
	internal void PopupMessageAcceptButton_Click (object sender, RoutedEventArgs e)
	{
		SelectItem (null);
	}

	internal void ShowPopupMessage (string msg)
	{
		// Runs ShowMessage on the UI thread and blocks until it finishes, marked as an error.
		ClientHelpers.InvokeOnUiThreadAndWait (new Action (delegate() {
			ShowMessage (msg, true);
		}));
	}
	#endregion Message box
	#region Ink functions
	internal void AddImageShapeBrushButton_Click (object sender, RoutedEventArgs e)
	{
		// Commits a stroke in progress first, so it is applied with the brush it was drawn with.
		CommitInkStroke ();

		Button s = FrameworkExtensions.CastOrThrow<Button> (sender);
		string buttonName = FrameworkExtensions.CastOrThrow<string> (s.Tag);
		// Outlines only the clicked button among the Button siblings in its parent Grid.
		foreach (UIElement c in FrameworkExtensions.CastOrThrow<Grid> (s.Parent).Children) {
			if (c is Button) {
				FrameworkExtensions.CastOrThrow<Button> (c).BorderThickness = new Thickness (c == s ? 1 : 0);
			}
		}

		// An unmatched tag throws after the outlines have already changed.
		if (buttonName == StringTable.Get (-1126979891)) {
			brushMode = BrushMode.kBlack;
		} else if (buttonName == StringTable.Get (-1126972572)) {
			brushMode = BrushMode.kBrightLime;
		} else if (buttonName == StringTable.Get (-1126972552)) {
			brushMode = BrushMode.kBrightBlue;
		} else if (buttonName == StringTable.Get (-1126972589)) {
			brushMode = BrushMode.kRed;
		} else {
			throw new Exception (StringTable.Get (-1126979873));
		}
	}

	internal void AddImageShapeInteriorButton_Click (object sender, RoutedEventArgs e)
	{
		Button s = FrameworkExtensions.CastOrThrow<Button> (sender);
		string buttonName = FrameworkExtensions.CastOrThrow<string> (s.Tag);
		foreach (UIElement c in FrameworkExtensions.CastOrThrow<StackPanel> (s.Parent).Children) {
			if (c is Button) {
				FrameworkExtensions.CastOrThrow<Button> (c).BorderThickness = new Thickness (c == s ? 1 : 0);
			}
		}

		InteriorMode interior = InteriorMode.kInverted;
		if (buttonName == StringTable.Get (-1126972572)) {
			interior = InteriorMode.kInverted;
		} else if (buttonName == StringTable.Get (-1126972552)) {
			interior = InteriorMode.kMasked;
		} else {
			throw new Exception (StringTable.Get (-1126979854));
		}
		// Reselecting the current mode returns early and skips re-rendering the preview.
		if (interior == interiorMode) {
			return;
		}
		interiorMode = interior;

		VisualKit.BitmapCanvas layer = interiorMode == InteriorMode.kInverted ? interiorCanvas : exteriorCanvas;
		// The effect gets -1 in inverted mode and 1 in masked mode, plus a brush of that mode's
		// canvas. The preview is then re-rendered from blurBorder.
		FrameworkExtensions.CastOrThrow<BrushEffect> (FrameworkExtensions.CastOrThrow<Grid> (previewImage.Parent).Effect).SetParameter (StringTable.Get (-1126972755), interiorMode == InteriorMode.kInverted ? -1.0 : 1.0);
		FrameworkExtensions.CastOrThrow<BrushEffect> (FrameworkExtensions.CastOrThrow<Grid> (previewImage.Parent).Effect).SetParameter (StringTable.Get (-1126972773), new ImageBrush () {
			ImageSource = layer.Bitmap
		});
		((WriteableBitmap) previewImage.Source).Render (blurBorder, null);
		((WriteableBitmap) previewImage.Source).Invalidate ();
	}
	#endregion Ink functions
	#region Errors
	internal void EnsurePulseStoryboard (bool error)
	{
		// The storyboard is created once and reused. This only builds it; the mouse-leave handler
		// starts it.
		if (fadeStoryboard == null) {
			fadeStoryboard = new Storyboard ();
			// Fades opacity from 0.8 to 0.2 over two seconds, easing in with power 1.5.
			var da = new DoubleAnimation () {
				From = 0.8, To = 0.2, Duration = new Duration (new TimeSpan (0, 0, 2)), EasingFunction = new PowerEase () {
					EasingMode = EasingMode.EaseIn, Power = 1.5
				}
			};
			fadeStoryboard.Children.Add (da);
			Storyboard.SetTargetProperty (da, new PropertyPath (UIElement.OpacityProperty));
			Storyboard.SetTarget (da, messageBorder);
		}
	}

	internal void MessageBorder_MouseEnter (object sender, RoutedEventArgs e)
	{
		EnsurePulseStoryboard (false);
		// Stopping the fade and holding opacity at 0.8 keeps the message readable while the
		// pointer is over it.
		fadeStoryboard.Stop ();
		messageBorder.Opacity = 0.8;
	}

	internal void MessageBorder_MouseLeave (object sender, RoutedEventArgs e)
	{
		EnsurePulseStoryboard (false);
		fadeStoryboard.Stop ();
		// Stop before Begin makes the fade restart from 0.8 each time the pointer leaves.
		fadeStoryboard.Begin ();
	}

	public void ShowNotice (string msg)
	{
		ShowMessage (msg, false);
	}

	public void ShowMessage (string msg, bool error)
	{
		// Messages longer than 103 characters are cut to 100 characters plus a suffix; a
		// 103-character message is kept whole.
		if (msg.Length > 103) {
			msg = msg.Substring (0, 100) + StringTable.Get (-1126980055);
		} 

		ClientHelpers.InvokeOnUiThreadAndWait (new Action (delegate() {
			statusText.Text = statusText.Text.Trim ();
			// Drops the terminator from the previous last line, so only the newest line ends with
			// it after the append below.
			statusText.Text = statusText.Text.Length > 0 && statusText.Text.Substring (statusText.Text.Length - 1, 1) == StringTable.Get (-1127007305) ? statusText.Text.Substring (0, statusText.Text.Length - 1) : statusText.Text;
			statusText.Text = statusText.Text + "\r\n" + DateTime.Now.ToLongTimeString () + StringTable.Get (-1126998036) + msg + StringTable.Get (-1127007305);

			// Updating layout first lets the scroll viewer know the new extent before it scrolls
			// to the bottom.
			statusText.UpdateLayout ();
			(FrameworkExtensions.CastOrThrow<ScrollViewer> (statusText.Parent)).ScrollToBottom ();
			EnsurePulseStoryboard (error);
		}));
	}
	#endregion Errors
	#region ask custom size
	/// <summary>
	/// Handles the KeyUp event of the SaveAsAppWidthTextBox control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
	internal void SaveAsAppWidthTextBox_KeyUp (object sender, KeyEventArgs e)
	{
		int value;
		// Only widths from 1 to 1999 are accepted. Anything else puts a table string in the height
		// box and changes nothing else.
		if (!Int32.TryParse (appWidthBox.Text, out value) || value <= 0 || value >= 2000) {
			appHeightBox.Text = StringTable.Get (-1126980033);
			return;
		}

		// The height keeps the document's proportion: a width of 1000 with height 600 and width 800
		// gives 750.
		int h = (int) Math.Round ((double) value * document.GetCanvasSize ().Height / document.GetCanvasSize ().Width);

		// Writing the parsed value back normalises the text, so "0800" becomes "800".
		appWidthBox.Text = value.ToString ();
		appHeightBox.Text = h.ToString ();
		// Both the snippet and the full page are rebuilt from the app name and the new size.
		appSnippetBox.Text = BuildObjectTag (appNameBox.Text, value, h);
		appFullHtmlBox.Text = BuildPlayerPage (appNameBox.Text, value, h);
	}

	/// <summary>
	/// Handles the LostFocus event of the SaveAsAppWidthTextBox control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	internal void SaveAsAppWidthTextBox_LostFocus (object sender, RoutedEventArgs e)
	{
		// Runs width then height. The second pass recomputes the width from the rounded height, so
		// the width can shift by rounding.
		SaveAsAppWidthTextBox_KeyUp (null, null);
		SaveAsAppHeightTextBox_KeyUp (null, null);
	}

	/// <summary>
	/// Handles the KeyUp event of the SaveAsAppHeightTextBox control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
	internal void SaveAsAppHeightTextBox_KeyUp (object sender, KeyEventArgs e)
	{
		int value;
		if (!Int32.TryParse (appHeightBox.Text, out value) || value <= 0 || value >= 2000) {
			appWidthBox.Text = StringTable.Get (-1126980033);
			return;
		}

		// Mirrors the width handler: with a 800x600 canvas, a height of 300 gives a width of 400.
		int w = (int) Math.Round ((double) value * document.GetCanvasSize ().Width / document.GetCanvasSize ().Height);

		appWidthBox.Text = w.ToString ();
		appHeightBox.Text = value.ToString ();
		appSnippetBox.Text = BuildObjectTag (appNameBox.Text, w, value);
		appFullHtmlBox.Text = BuildPlayerPage (appNameBox.Text, w, value);
	}

	/// <summary>
	/// Handles the LostFocus event of the SaveAsAppHeightTextBox control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	internal void SaveAsAppHeightTextBox_LostFocus (object sender, RoutedEventArgs e)
	{
		SaveAsAppWidthTextBox_KeyUp (null, null);
		SaveAsAppHeightTextBox_KeyUp (null, null);
	}

	/// <summary>
	/// Reset custom width/height text boxes if needed.
	/// </summary>
	internal void SyncAspectFields ()
	{
		// A landscape canvas derives the size from the width field; a square or portrait canvas
		// derives it from the height field.
		if (document.GetCanvasSize ().Width > document.GetCanvasSize ().Height) {
			SaveAsAppWidthTextBox_KeyUp (null, null);
		} else {
			SaveAsAppHeightTextBox_KeyUp (null, null);
		}
	}
	#endregion ask custom size

	#region Other
	internal void SkipWordsMenu_KeyDown (object sender, KeyEventArgs e)
	{
		// Holding Shift sets isShiftDown, and releasing it clears it.
		if (e.Key == Key.Shift) {
			isShiftDown = true;
		}
	}

	internal void SkipWordsMenu_KeyUp (object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Shift) {
			isShiftDown = false;
		}
	}

	internal void AddImageShapeCommitInkPresenter_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
	{
		// Capturing the mouse keeps move and release events arriving when the pointer leaves the
		// presenter. The red stroke is only for display; CommitInkStroke applies brushMode
		// instead.
		inkPresenter.CaptureMouse ();
		currentStroke = new Stroke () {
			DrawingAttributes = new DrawingAttributes () {
				Color = Color.FromArgb (255, 255, 0, 0), Width = 40, Height = 40
			}
		}

		;

		currentStroke.StylusPoints.Add (e.StylusDevice.GetStylusPoints (inkPresenter));
		inkPresenter.Strokes.Add (currentStroke);
	}

	internal void AddImageShapeCommitInkPresenter_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
	{
		CommitInkStroke ();
		inkPresenter.ReleaseMouseCapture ();
	}

	internal void AddImageShapeCommitInkPresenter_MouseMove (object sender, MouseEventArgs e)
	{
		// Points are added only between a button press and the commit that clears currentStroke.
		if (currentStroke != null) {
			currentStroke.StylusPoints.Add (e.StylusDevice.GetStylusPoints (inkPresenter));
		}
	}

	/// <summary>
	/// Commits the current ink stroke to the mask
	/// </summary>
	void CommitInkStroke ()
	{
		if (currentStroke == null) {
			return;
		}

		if (inkBuffer == null) {
			throw new Exception (StringTable.Get (-1126980047));
		}

		// Clears the buffer first, so only what the presenter holds now is rendered. That is the
		// current stroke, because strokes are cleared after every commit.
		System.Array.Clear (inkBuffer.Buffer.Pixels, 0, inkBuffer.Buffer.Pixels.Length);
		inkBuffer.Render (inkPresenter, null);

		int len = inkBuffer.GetWidth () * inkBuffer.GetHeight ();

		int[] mask = inkBuffer.Buffer.Pixels;
		int[] mImg = ((WriteableBitmap) commitImage.Source).Pixels;
		int[] aImg = ((WriteableBitmap) previewImage.Source).Pixels;

		// The ink buffer, committed paint and preview must all have the same pixel count.
		if (mask.Length != mImg.Length || mask.Length != aImg.Length) {
			throw new Exception (StringTable.Get (-1126979996));

		}

		var changes = new List<Pair2<int, int>> ();

		// Both brush values have full alpha, so ApplyImageShape treats the pixels as painted.
		// Their low bytes, 0x00 and 0xFF, make posBrush test as dark and negBrush as light.
		int posBrush = unchecked((int) 0xFF00FF00);
		int negBrush = unchecked((int) 0xFF00FFFF);

		for (int i = 0; i < len; ++i) {
			// Pixels the stroke did not cover have zero alpha in the buffer and are skipped.
			if ((mask [i] & unchecked((int) 0xFF000000)) == 0) {
				continue;
			}

			int iVal = mImg [i];

			if (brushMode == BrushMode.kRed) {
				// The red brush only sets the 0x00FF0000 bits and leaves alpha alone. Pixels it
				// does not change are not recorded.
				int result = iVal | 0x00FF0000;
				if (result != iVal) {
					mImg [i] = result;
					// Each entry holds the index and the bits the stroke changed; Undo and Redo flip
					// them again.
					changes.Add (new Pair2<int, int> (i, mImg [i] ^ iVal));
				}
			} else if ((iVal & unchecked((int) 0xFF000000)) == 0) {
				// The other brushes paint only pixels that are still unpainted (zero alpha), so
				// earlier paint is never overwritten. The red bits already there are kept.
				int result = 0;
				switch (brushMode) {
				case BrushMode.kBlack:
					// Keeps the preview's own classification: a preview low byte of 40 gives
					// posBrush, which tests dark again in ApplyImageShape.
					result = (aImg [i] & 255) < 128 ? posBrush : negBrush;
					break;
				case BrushMode.kBrightLime:
					result = posBrush;
					break;
				case BrushMode.kBrightBlue:
					result = negBrush;
					break;
				}
				mImg [i] = result | (iVal & 0x00FF0000);
				// The alpha always changes from 0 to full here, so every recorded entry is
				// non-zero.
				changes.Add (new Pair2<int, int> (i, mImg [i] ^ iVal));
			}
		}

		((WriteableBitmap) commitImage.Source).Invalidate ();
		currentStroke = null;
		inkPresenter.Strokes.Clear ();

		// Discard forward redo moves
		redoStack.Clear ();

		// Save the changes
		undoStack.Push (changes.ToArray ());

		// Enables undo now that the stack holds a move, and disables redo now that it has been
		// cleared.
		RefreshUndoRedoButtons ();
	}

	#region Shortcuts
	internal void AddImageShapeBrushUndoRedoButton_Click (object sender, RoutedEventArgs e)
	{
		// Unmatched tags are ignored here rather than throwing.
		string tag = FrameworkExtensions.CastOrThrow<string> (FrameworkExtensions.CastOrThrow<Button> (sender).Tag);
		if (tag == StringTable.Get (-1126980197)) {
			Undo ();
		} else if (tag == StringTable.Get (-1126980178)) {
			Redo ();
		}
	}

	internal void AddImageShapeBrushShowOriginalButton_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
	{
		((WriteableBitmap) previewImage.Source).Render (baseImage, null);
		((WriteableBitmap) previewImage.Source).Invalidate ();
		// While the button is held, the preview shows the base image and showOriginalImage is
		// visible. The release handler below restores both.
		showOriginalImage.Visibility = Visibility.Visible;
	}

	internal void AddImageShapeBrushShowOriginalButton_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
	{
		((WriteableBitmap) previewImage.Source).Render (blurBorder, null);
		((WriteableBitmap) previewImage.Source).Invalidate ();
		showOriginalImage.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Updates the undo and redo buttons
	/// </summary>
	public void RefreshUndoRedoButtons ()
	{
		bool undo = undoStack.Count > 0;
		bool redo = redoStack.Count > 0;
		undoButton.IsEnabled = undo;
		// Disabled buttons are dimmed to 0.3 opacity.
		undoButton.Opacity = undo ? 1 : 0.3;
		redoButton.IsEnabled = redo;
		redoButton.Opacity = redo ? 1 : 0.3;
	}

	/// <summary>
	/// Perform an undo action if possible
	/// </summary>
	public bool Undo ()
	{
		if (undoStack.Count == 0) {
			return false;
		}

		// Access the mask data
		var changes = undoStack.Pop ();
		// The popped move goes onto the redo stack, so Redo can reapply the same differences.
		redoStack.Push (changes);
		int[] mImg = ((WriteableBitmap) commitImage.Source).Pixels;

		foreach (var elem in changes) {
			// Flipping the changed bits again gives every touched pixel back its earlier value.
			mImg [elem.GetFirst ()] ^= elem.GetSecond ();
		}

		((WriteableBitmap) commitImage.Source).Invalidate ();
		RefreshUndoRedoButtons ();
		return true;
	}

	/// <summary>
	/// Perform a redo action if possible
	/// </summary>
	public bool Redo ()
	{
		if (redoStack.Count == 0) {
			return false;
		}

		// Access the mask data
		var changes = redoStack.Pop ();
		undoStack.Push (changes);
		int[] mImg = ((WriteableBitmap) commitImage.Source).Pixels;

		foreach (var elem in changes) {
			// XOR with the same stored bits turns the undone pixels back into their painted
			// values.
			mImg [elem.GetFirst ()] ^= elem.GetSecond ();
		}

		((WriteableBitmap) commitImage.Source).Invalidate ();
		RefreshUndoRedoButtons ();
		return true;
	}
	#endregion Shortcuts
	#endregion Other
}
