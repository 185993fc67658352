public sealed partial class CloudEditorPage : IEditorPage {

	/// <summary>
	/// Builds one product card: a preview image of the document, a text box, and a footer with a
	/// label, live preview text, a character counter and a submit button. The controls live in a
	/// CardContext so its handlers can reach them later. Any product name other than the two
	/// StringTable entries compared below makes the method throw.
	/// </summary>
	public System.Windows.UIElement CreateProductCard(string product) {
		CardContext card = new CardContext();
		card.ProductName = product;
		card.Page = this;
		double previewWidth = 300;
		double previewHeight = 300;
		// The longer canvas side keeps 300 and the shorter one is scaled down to keep the aspect
		// ratio. For example, an 800x600 canvas gives previewHeight = 300 * 600 / 800 = 225, so
		// the preview is 300x225; a 600x800 canvas gives 225x300. A square canvas takes the else
		// branch and stays 300x300.
		if (document.GetCanvasSize().Width < document.GetCanvasSize().Height) {
			previewWidth *= document.GetCanvasSize().Width / document.GetCanvasSize().Height;
		} else {
			previewHeight *= document.GetCanvasSize().Height / document.GetCanvasSize().Width;
		}
		// The target size is the rounded preview size. Only the first item of the layout result,
		// the pixel slice, is used on this page.
		LayoutResult<ArraySlice, VisualKit.TransformBuilder, Pair2<int, int>, VisualKit.DoubleRect> layout = document.CreateLayout(new Pair2<int, int>((int)System.Math.Round(previewWidth), (int)System.Math.Round(previewHeight)), false, new System.Nullable<AngleSetting>(AngleSetting.Light), default(System.Nullable<VisualKit.ArgbColor>), false, false);
		ArraySlice pixels = layout.GetFirst();
		// The slice's Offset and Count go into BitmapCanvas next to the pixel array, and they are
		// used again below as the preview's width and height. Here they carry pixel dimensions,
		// not a position in Items.
		VisualKit.BitmapCanvas bitmap = new VisualKit.BitmapCanvas(pixels.Items, pixels.Offset, pixels.Count);
		// Only the first product's CounterSuffix gets an extra string appended. For the other
		// product, both suffixes are the same text.
		if (card.ProductName == StringTable.Get(-1127015088)) {
			card.TextSuffix = StringTable.Get(-1126979085);
			card.CounterSuffix = string.Concat(card.TextSuffix, StringTable.Get(-1126979298));
		} else {
			card.TextSuffix = StringTable.Get(-1126979266);
			card.CounterSuffix = card.TextSuffix;
		}
		card.isSubmitting = false;
		// The suffixes above are assigned before this check, but a failure here discards the card
		// anyway, so no caller sees them.
		if (card.ProductName != StringTable.Get(-1127015088) && card.ProductName != StringTable.Get(-1127015070)) {
			throw new System.Exception();
		}
		// Upper-cases only the first character and keeps the rest as it is; for example, "item"
		// becomes "Item".
		card.ResultPrefix = string.Concat(card.ProductName.Substring(0, 1).ToUpper(), card.ProductName.Substring(1));

		System.Windows.Controls.StackPanel buttonContent = new System.Windows.Controls.StackPanel();
		buttonContent.Orientation = System.Windows.Controls.Orientation.Horizontal;
		System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
		icon.Width = 50;
		icon.Height = 50;
		// The relative icon URI is built from a prefix, the product name and a suffix, so each
		// accepted product name needs a matching image resource.
		icon.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(string.Concat(StringTable.Get(-1126979260), card.ProductName, StringTable.Get(-1126979246)), System.UriKind.Relative));
		FrameworkExtensions.AddChildren<System.Windows.Controls.StackPanel>(buttonContent, new System.Windows.FrameworkElement[] { icon });
		System.Windows.Controls.TextBlock caption = new System.Windows.Controls.TextBlock();
		caption.Text = string.Concat(StringTable.Get(-1126979223), card.ResultPrefix);
		caption.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
		FrameworkExtensions.AddChildren<System.Windows.Controls.StackPanel>(buttonContent, new System.Windows.FrameworkElement[] { caption });

		System.Windows.Controls.Button submit = new System.Windows.Controls.Button();
		submit.Content = buttonContent;
		// The button style is looked up by key in the application-wide resources and cast to
		// Style.
		submit.Style = (System.Windows.Style)System.Windows.Application.Current.Resources[StringTable.Get(-1127008098)];
		submit.Margin = new System.Windows.Thickness(10);
		submit.VerticalAlignment = System.Windows.VerticalAlignment.Top;
		submit.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
		card.SubmitButton = submit;

		System.Windows.Controls.Image preview = new System.Windows.Controls.Image();
		preview.Source = bitmap.Bitmap;
		preview.Width = pixels.Offset;
		preview.Height = pixels.Count;
		preview.Margin = new System.Windows.Thickness(10);
		preview.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

		System.Windows.Controls.StackPanel row = new System.Windows.Controls.StackPanel();
		row.Orientation = System.Windows.Controls.Orientation.Horizontal;

		System.Windows.Controls.TextBox input = new System.Windows.Controls.TextBox();
		// The box starts with fixed text from the table, not empty. Because OnTextChanged runs
		// once below, the preview and counter reflect this starting text.
		input.Text = StringTable.Get(-1126979208);
		input.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
		input.AcceptsReturn = false;
		input.Margin = new System.Windows.Thickness(10);
		input.Width = 600;
		input.Height = 50;
		input.FontFamily = new System.Windows.Media.FontFamily(StringTable.Get(-1126969368));
		input.FontSize = 14;
		// Tag starts as an empty string rather than null.
		input.Tag = string.Empty;
		input.TextWrapping = System.Windows.TextWrapping.Wrap;
		card.InputBox = input;

		System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock();
		// Uses the same product test as the suffix choice above, so the label and the suffixes
		// always refer to the same product.
		label.Text = card.ProductName == StringTable.Get(-1127015088) ? StringTable.Get(-1126979383) : StringTable.Get(-1126979393);
		label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
		label.TextAlignment = System.Windows.TextAlignment.Left;
		label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
		label.Margin = new System.Windows.Thickness(10, 10, 0, 10);
		label.FontFamily = new System.Windows.Media.FontFamily(StringTable.Get(-1126969368));
		label.FontSize = 14;

		System.Windows.Controls.TextBlock previewText = new System.Windows.Controls.TextBlock();
		previewText.VerticalAlignment = System.Windows.VerticalAlignment.Top;
		previewText.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
		previewText.Margin = new System.Windows.Thickness(10);
		previewText.FontFamily = new System.Windows.Media.FontFamily(StringTable.Get(-1126969368));
		previewText.FontSize = 14;
		// An opaque colour with red 51, green 51 and blue 255.
		previewText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 51, 255));
		previewText.Width = 400;
		previewText.Height = 50;
		previewText.TextWrapping = System.Windows.TextWrapping.Wrap;
		card.PreviewText = previewText;

		System.Windows.Controls.TextBlock counter = new System.Windows.Controls.TextBlock();
		counter.VerticalAlignment = System.Windows.VerticalAlignment.Top;
		counter.Margin = new System.Windows.Thickness(10);
		counter.FontFamily = new System.Windows.Media.FontFamily(StringTable.Get(-1126969368));
		counter.FontSize = 14;
		counter.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
		card.CharacterCount = counter;

		// The action is kept on the card as well as attached to TextChanged. It is then invoked
		// once by hand, so the initial text is processed without waiting for the first edit. This
		// happens only after InputBox, PreviewText and CharacterCount have been assigned.
		card.OnTextChanged = new System.Action(card.UpdatePreview);
		card.InputBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(card.HandleTextChanged);
		card.OnTextChanged.Invoke();
		card.SubmitButton.Click += new System.Windows.RoutedEventHandler(card.OnSubmitClicked);

		// The footer grid has three columns, sized Auto, Star and Auto, and two Auto rows. The
		// label keeps the default cell (0,0). PreviewText fills the stretching middle column
		// across both rows, and the button sits above the counter in the right column.
		System.Windows.Controls.Grid footer = new System.Windows.Controls.Grid();
		footer.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
		footer.Margin = new System.Windows.Thickness(5, 0, 5, 0);
		System.Windows.Controls.ColumnDefinition firstColumn = new System.Windows.Controls.ColumnDefinition();
		firstColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
		footer.ColumnDefinitions.Add(firstColumn);
		System.Windows.Controls.ColumnDefinition middleColumn = new System.Windows.Controls.ColumnDefinition();
		middleColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
		footer.ColumnDefinitions.Add(middleColumn);
		System.Windows.Controls.ColumnDefinition lastColumn = new System.Windows.Controls.ColumnDefinition();
		lastColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
		footer.ColumnDefinitions.Add(lastColumn);
		System.Windows.Controls.RowDefinition topRow = new System.Windows.Controls.RowDefinition();
		topRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
		footer.RowDefinitions.Add(topRow);
		System.Windows.Controls.RowDefinition bottomRow = new System.Windows.Controls.RowDefinition();
		bottomRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
		footer.RowDefinitions.Add(bottomRow);
		footer.Children.Add(label);
		footer.Children.Add(card.PreviewText);
		footer.Children.Add(card.SubmitButton);
		footer.Children.Add(card.CharacterCount);
		card.PreviewText.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
		card.PreviewText.SetValue(System.Windows.Controls.Grid.RowSpanProperty, 2);
		card.SubmitButton.SetValue(System.Windows.Controls.Grid.ColumnProperty, 2);
		card.CharacterCount.SetValue(System.Windows.Controls.Grid.ColumnProperty, 2);
		card.CharacterCount.SetValue(System.Windows.Controls.Grid.RowProperty, 1);

		// AddChildren returns the panel it was given, so these calls chain. The horizontal row
		// ends up holding the preview, the input box and the footer, in that order.
		System.Windows.Controls.StackPanel withPreview = FrameworkExtensions.AddChildren<System.Windows.Controls.StackPanel>(row, new System.Windows.FrameworkElement[] { preview });
		System.Windows.Controls.StackPanel withInput = FrameworkExtensions.AddChildren<System.Windows.Controls.StackPanel>(withPreview, new System.Windows.FrameworkElement[] { card.InputBox });
		FrameworkExtensions.AddChildren<System.Windows.Controls.StackPanel>(withInput, new System.Windows.FrameworkElement[] { footer });
		card.InputBox.Focus();
		// The whole row is wrapped in a border with 5 units of padding, and that border is the
		// element returned to the caller.
		System.Windows.Controls.Border frame = new System.Windows.Controls.Border();
		frame.Padding = new System.Windows.Thickness(5);
		frame.Child = row;
		return frame;
	}

	private void InvokeProcessClick() {
		// Reuses the click handler directly and passes null for both sender and event args.
		ZazzleProcessButton_Click(null, null);
	}

	private void HandleTabSelected(string tab) {
		// Printing starts only when the selected tab equals this one table entry; all other tabs
		// are ignored.
		if (tab == StringTable.Get(-1126970505)) {
			this.PrintImage();
		}
	}

	private void HandleFilterChanged(string filter) {
		// Only one filter value triggers a refresh of the data context; all other values do
		// nothing.
		if (filter == StringTable.Get(-1126970685)) {
			RefreshDataContext();
		}
	}

	private void OnSaveClicked(object sender, System.Windows.RoutedEventArgs e) {
		ApplyChanges();
	}

	private void OnPreviewClicked(object sender, System.Windows.RoutedEventArgs e) {
		DisableOptions();
	}

	private void OnCheckoutClicked(object sender, System.Windows.RoutedEventArgs e) {
		EnableOptions();
	}

	private void ShowStatusMessage(string message) {
		this.ShowMessage(message, false);
	}

	private void ShowErrorMessage(string message) {
		this.ShowMessage(message, true);
	}

	private void AppendLog(string message) {
		this.ShowPopupMessage(message);
	}

	private void RunOnUiThread(string text) {
		// System.Action takes no arguments, so the text and the page travel inside an ItemContext
		// instance. Its ApplyText method is what gets marshalled to the UI thread.
		ItemContext context = new ItemContext();
		context.text = text;
		context.Page = this;
		ClientHelpers.InvokeOnUiThreadAndWait(new System.Action(context.ApplyText));
	}

	private void ApplyPreviewState(bool first, bool second) {
		this.RefreshLayout(first, second);
	}

	private static string FormatSizeLabel(int value) {
		// This helper, and the pixel, DPI and unit helpers below, all append the same table suffix
		// to the plain integer text.
		return value.ToString() + StringTable.Get(-1127014412);
	}

	private static string FormatNumber(int value) {
		return value.ToString();
	}

	private static string FormatPixelLabel(int value) {
		return value.ToString() + StringTable.Get(-1127014412);
	}

	private static string FormatDpiLabel(int value) {
		return value.ToString() + StringTable.Get(-1127014412);
	}

	private static string FormatPercentByte(byte value) {
		// Maps a byte from 0 to 255 onto 0 to 100 and rounds. For example, 128 gives 128 * 100 /
		// 255 = 50.2, which rounds to 50; 255 gives 100; 0 gives 0.
		return ((int)System.Math.Round(value * 100d / 255d)).ToString() + StringTable.Get(-1127014412);
	}

	private static string FormatPluralCount(int value) {
		// Zero takes one suffix; every other value, including 1 and negative numbers, takes the
		// other.
		return value.ToString() + (value == 0 ? StringTable.Get(-1126979351) : StringTable.Get(-1126979371));
	}

	private static string FormatUnitLabel(int value) {
		return value.ToString() + StringTable.Get(-1127014412);
	}

	private void ApplyColorSelection(System.Windows.Media.Color color) {
		// The picked colour's own alpha is discarded and replaced by the document's background
		// opacity; only R, G and B come from the picker.
		System.Windows.Media.Color withAlpha = System.Windows.Media.Color.FromArgb((byte)this.document.GetBackgroundOpacity(), color.R, color.G, color.B);
		// The new colour is committed to the document first and then written to the observable
		// background value, so both hold the same ARGB.
		this.document.CommitBackgroundColor((VisualKit.ArgbColor)withAlpha);
		this.document.GetBackgroundColor().SetValue((VisualKit.ArgbColor)withAlpha);
	}

	private void UpdateZoomState(object state) {
		// The state argument is ignored; only the custom-background flag decides the outcome. When
		// the flag is off, the picker is dimmed to 0.2 opacity and stops hit testing, so clicks on
		// it no longer reach it.
		if (this.document.GetUseCustomBackground().GetValue()) {
			this.colorPickerPresenter.IsHitTestVisible = true;
			this.colorPickerPresenter.Opacity = 1;
			return;
		}
		this.colorPickerPresenter.IsHitTestVisible = false;
		this.colorPickerPresenter.Opacity = 0.2;
	}

	private void ShowPreviewPanel() {
		this.zoomControlBorder.Visibility = System.Windows.Visibility.Collapsed;
	}

	private void OnTemplateDownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e) {
		this.progressBar.Value = e.ProgressPercentage;
	}

	private static void NoOpStatusCallback(bool succeeded, string message) {
	}

	private void OnTemplateLoaded(object sender, System.Net.OpenReadCompletedEventArgs e) {
		// Any failure in this block goes to the single catch and produces the same notice: a
		// download error, a read failure, a parse failure or an exception from RunNavigationStack.
		try {
			if (e.Error != null) {
				throw new System.Exception(StringTable.Get(-1126972870));
			}
			string content;
			// Disposing the reader also closes the downloaded stream e.Result.
			using (System.IO.StreamReader reader = new System.IO.StreamReader(e.Result)) {
				content = reader.ReadToEnd();
			}
			System.Collections.Generic.Stack<Pair2<string, string>> steps = this.ParseNavigationPath(content);
			// The no-op callback is created once and cached in saveCompleted, so later loads reuse
			// the same delegate.
			if (saveCompleted == null) {
				saveCompleted = new System.Action<bool, string>(CloudEditorPage.NoOpCallback);
			}
			this.RunNavigationStack(steps, saveCompleted);
		} catch (System.Exception) {
			this.ShowNotice(StringTable.Get(-1126979334));
		}
	}

	private void OnUploadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e) {
		this.progressBar.Value = e.ProgressPercentage;
	}

	private static void NoOpCallback(bool succeeded, string message) {
	}

	private static void NoOpLogCallback(bool succeeded, string message) {
	}

	private void ClearInputText(bool succeeded, string message) {
		webpageTextBox.Text = string.Empty;
	}

	private static void NoOpNotifyCallback(bool succeeded, string message) {
	}

	private static void NoOpItemCallback(BackgroundTask task, bool succeeded) {
	}

	private static void NoOpSelectionCallback(BackgroundTask task, bool succeeded) {
	}

	private void UpdateFieldPreviews(string value) {
		// Every match of the table pattern is removed. The same cleaned value then goes into all
		// four boxes, each with its own prefix; the iframe box also gets a closing suffix.
		string cleaned = System.Text.RegularExpressions.Regex.Replace(value, StringTable.Get(-1126979553), string.Empty);
		thumbnailUrlBox.Text = StringTable.Get(-1126979538) + cleaned;
		completeUrlBox.Text = StringTable.Get(-1126979510) + cleaned;
		playerOnlyUrlBox.Text = StringTable.Get(-1126979481) + cleaned;
		iframeBox.Text = StringTable.Get(-1126977659) + cleaned + StringTable.Get(-1126977596);
		saveToWebMessage.Text = StringTable.Get(-1126977782);
		// The four boxes are made fully opaque again once they hold a value.
		thumbnailUrlBox.Opacity = 1;
		completeUrlBox.Opacity = 1;
		playerOnlyUrlBox.Opacity = 1;
		iframeBox.Opacity = 1;
	}

	private void LogWhenEnabled(bool enabled) {
		if (enabled) {
			this.ShowPreviewCard(StringTable.Get(-1126977775));
		}
	}

	private ArraySlice CreatePreviewBitmap() {
		// Renders a fixed 128x128 image, whatever the canvas size.
		return this.document.RenderPixels(128, 128, true);
	}

	private ArraySlice CreateRenderedPage() {
		Pair2<int, int> point = this.document.ComputePoint(0, 0, 120000 * 2, 0, 0, 0);
		// Only the first item of the layout result is returned; the rest is dropped.
		return this.document.CreateLayout(point, false, new System.Nullable<AngleSetting>(AngleSetting.Shadow), default(System.Nullable<VisualKit.ArgbColor>), false, false).GetFirst();
	}

	private void RequestRefresh(EntryGroup group) {
		// Each of these handlers does nothing while the document reports IsBusy. Font files are
		// opened only when it does not.
		if (this.document.IsBusy()) {
			return;
		}
		this.document.OpenFontFiles();
	}

	/// <summary>
	/// Flips inlineFontsShown and shows or hides every inline font entry to match. Each child of
	/// fontStack must be a StackPanel whose Tag is a Button whose Tag is an EntryGroup holding
	/// exactly one entry; anything else makes the method throw.
	/// </summary>
	private void ToggleVisibilityAll(EntryGroup group) {
		if (this.document.IsBusy()) {
			return;
		}
		FontFallbackTable.AddFontFallbacks(EntryRegistry.GetInstance());
		inlineFontsShown = !inlineFontsShown;
		foreach (System.Windows.UIElement child in fontStack.Children) {
			System.Windows.Controls.StackPanel panel = FrameworkExtensions.CastOrThrow<System.Windows.Controls.StackPanel>(child);
			System.Windows.Controls.Button button = FrameworkExtensions.CastOrThrow<System.Windows.Controls.Button>(panel.Tag);
			EntryGroup entries = FrameworkExtensions.CastOrThrow<EntryGroup>(button.Tag);
			if (!entries.IsSingle()) {
				throw new System.Exception();
			}
			GlyphSpec glyph = entries.GetEntryAt(0);
			// Only inline glyphs change; other entries keep their visibility and enabled state. An
			// inline glyph's isEnabled always follows its panel's visibility.
			if (glyph.isInline) {
				panel.Visibility = inlineFontsShown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				glyph.isEnabled = inlineFontsShown;
			}
		}
		System.Windows.Controls.Grid host = fontAddButtonGrid;
		// The predicate is created once and cached in labelFilter.
		if (labelFilter == null) {
			labelFilter = new System.Predicate<System.Windows.Controls.TextBlock>(CloudEditorPage.IsToggleLabel);
		}
		System.Windows.Controls.TextBlock toggleLabel = FrameworkExtensions.FindSingleMatching<System.Windows.Controls.TextBlock>(host, labelFilter);
		// The label is found by its text, so the next toggle can find it again only if both texts
		// set here still contain the substring that IsToggleLabel looks for.
		toggleLabel.Text = inlineFontsShown ? StringTable.Get(-1126977723) : StringTable.Get(-1126980710);
	}

	private static bool IsToggleLabel(System.Windows.Controls.TextBlock block) {
		return block.Text.Contains(StringTable.Get(-1126977688));
	}

	private void ApplyFontGroup(EntryGroup group) {
		if (this.document.IsBusy()) {
			return;
		}
		CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
		request.FontGroup = group;
		// Only the Font filter flag is passed, so this request carries just the font group.
		this.document.Generate(request, null, new FilterFlag[] { FilterFlag.Font });
	}

	private void BrowseForImage(SvgPath shape) {
		System.Windows.Controls.OpenFileDialog dialog = new System.Windows.Controls.OpenFileDialog();
		dialog.Filter = StringTable.Get(-1126977674);
		dialog.Multiselect = true;
		bool? result = dialog.ShowDialog();
		// A cancelled dialog returns false or null; both end the method before any file is read.
		if (result == null || !((bool)result)) {
			return;
		}
		if (dialog.File == null) {
			return;
		}
		string fileName = dialog.File.Name;
		// With Multiselect on, only the first chosen file is read. The stream is disposed after
		// LoadImageShape returns.
		using (System.IO.Stream stream = dialog.File.OpenRead()) {
			this.LoadImageShape(stream, fileName, default(System.Nullable<int>), default(System.Nullable<int>), true, null);
		}
	}

	private void ApplyTopTemplate(SvgPath shape) {
		this.SelectItem(this.addImageShapeMenu.GetBorder());
	}

	private void ApplyBottomTemplate(SvgPath shape) {
		this.SelectItem(this.addWordShapeMenu.GetBorder());
		// Selecting all the text before focusing means the first thing typed replaces the old
		// word.
		this.addWordShapeTextBox.SelectAll();
		this.addWordShapeTextBox.Focus();
	}

	private void QueueDesignSave(SvgPath shape) {
		// The selection is cleared before the busy check, so the menu closes even when no
		// generation is queued.
		this.SelectItem(default(System.Windows.Controls.Border));
		if (this.document.IsBusy()) {
			return;
		}
		// The shape comes from the catalog by a fixed key, and its aspect ratio is taken from that
		// same shape. The export variant below differs only in the key.
		SvgPath found = ShapeCatalog.GetInstance().FindItem(StringTable.Get(-1127016091));
		CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
		request.Shape = found;
		request.AspectRatio = found.GetAspectRatio();
		this.document.Generate(request, null, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Layout });
	}

	private void QueueDesignExport(SvgPath shape) {
		this.SelectItem(default(System.Windows.Controls.Border));
		if (this.document.IsBusy()) {
			return;
		}
		SvgPath found = ShapeCatalog.GetInstance().FindItem(StringTable.Get(-1127016073));
		CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
		request.Shape = found;
		request.AspectRatio = found.GetAspectRatio();
		this.document.Generate(request, null, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Layout });
	}

	private void ToggleLayoutMode(SvgPath shape) {
		// Flips the document's layout mode and then updates every button's preview to the new
		// mode. Each child of buttonGrid must be a Button whose Content is a StackPanel.
		this.document.SetAlternateLayout(!this.document.IsAlternateLayout());
		foreach (System.Windows.UIElement child in buttonGrid.Children) {
			System.Windows.Controls.StackPanel content = FrameworkExtensions.CastOrThrow<System.Windows.Controls.StackPanel>(FrameworkExtensions.CastOrThrow<System.Windows.Controls.Button>(child).Content);
			this.SwitchPreview(content, this.document.IsAlternateLayout());
		}
	}

	private void QueueDesignUpdate(SvgPath shape) {
		if (this.document.IsBusy()) {
			return;
		}
		CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
		// Unlike the two catalog-based methods above, this one uses the shape it was given.
		request.Shape = shape;
		request.AspectRatio = shape.GetAspectRatio();
		this.document.Generate(request, null, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Layout });
	}

	/// <summary>
	/// Sorts by Kind in descending order, then by name ordinal, then by Id in ascending order. For
	/// example, with Kind values 2 and 1, kindDifference is 1 and the method returns -1, so the
	/// Kind 2 button comes first. Both Tags must be SvgPath instances.
	/// </summary>
	private static int CompareButtonsByOrder(System.Windows.Controls.Button first, System.Windows.Controls.Button second) {
		SvgPath left = FrameworkExtensions.CastOrThrow<SvgPath>(first.Tag);
		SvgPath right = FrameworkExtensions.CastOrThrow<SvgPath>(second.Tag);
		int kindDifference = (int)left.Kind - (int)right.Kind;
		if (kindDifference != 0) {
			return -kindDifference;
		}
		int nameOrder = System.String.CompareOrdinal(left.Name, right.Name);
		if (nameOrder != 0) {
			return nameOrder;
		}
		return left.Id.CompareTo(right.Id);
	}

	private void ScrollToBottom() {
		// While the viewer is collapsed, the scroll is recorded as pending by setting scrollPending
		// rather than performed. double.MaxValue is clamped to the end of the content.
		if (historyScrollViewer.Visibility == System.Windows.Visibility.Collapsed) {
			scrollPending = true;
			return;
		}
		historyScrollViewer.ScrollToVerticalOffset(double.MaxValue);
	}

	public sealed class Backdrop : ShaderEffectBase {
		/// <summary>
		/// The parameter array is read in triples of kind, name and default value: one sampler with
		/// no default, two doubles (0.5 and 0.0), and two colours (black and white).
		/// </summary>
		public Backdrop() : base(StringTable.Get(-1126972593), new object[] {ShaderEffectBase.ParameterKind.Sampler, StringTable.Get(-1126972577), null, ShaderEffectBase.ParameterKind.Double, StringTable.Get(-1126972593), 0.5, ShaderEffectBase.ParameterKind.Double, StringTable.Get(-1126972589), 0.0, ShaderEffectBase.ParameterKind.Color, StringTable.Get(-1126972572), System.Windows.Media.Colors.Black, ShaderEffectBase.ParameterKind.Color, StringTable.Get(-1126972552), System.Windows.Media.Colors.White}) {
		}
	}

	public sealed class BrushEffect : ShaderEffectBase {
		/// <summary>
		/// Same triple layout: two samplers with no default, then one double starting at 0.0.
		/// </summary>
		public BrushEffect() : base(StringTable.Get(-1126972788), new object[] {ShaderEffectBase.ParameterKind.Sampler, StringTable.Get(-1126972577), null, ShaderEffectBase.ParameterKind.Sampler, StringTable.Get(-1126972773), null, ShaderEffectBase.ParameterKind.Double, StringTable.Get(-1126972755), 0.0}) {
		}
	}

	public sealed partial class ColorScheme {
		internal string SourceName;
		internal string SourceKey;
		internal string SourceTitle;
		internal string SourceNote;
		private bool isLocked;
		private bool isHidden;
		private bool isDirty;
		private uint offsetX;
		private uint offsetY;
		private uint offsetZ;
		private uint scaleA;
		private uint scaleB;
		/// <summary>
		/// The list is created with the object, so Samples is never null right after construction.
		/// </summary>
		internal System.Collections.Generic.List<uint> Samples = new System.Collections.Generic.List<uint>();
		internal int BestScore = System.Int32.MaxValue;
		public ColorScheme() {
		}
	}

	/// <summary>
	/// Holds what printing needs between page layout and end-of-print. PageTransform, RenderOrigin
	/// and SavedOpacity must already hold the page's values from before printing, since this class
	/// never sets them; RestorePageAfterPrint puts them back.
	/// </summary>
	private sealed class PrintContext {
		public System.Windows.Controls.Grid PrintRoot;
		public System.Windows.Controls.Canvas PrintCanvas;
		public System.Windows.Media.Transform PageTransform;
		public System.Windows.Point RenderOrigin;
		public double SavedOpacity;
		public CloudEditorPage Owner;
		public PrintContext() {
		}

		public void RestorePageAfterPrint(object sender, System.Windows.Printing.EndPrintEventArgs e) {
			// Undoes LayoutPrintPage. mainCanvas must leave the print canvas before it is inserted
			// back, because an element can have only one parent. Inserting at index 0 puts it back
			// as the first child of PrintRoot.
			PrintCanvas.Children.Remove(Owner.mainCanvas);
			PrintRoot.Children.Insert(0, Owner.mainCanvas);
			Owner.mainCanvas.RenderTransform = PageTransform;
			Owner.mainCanvas.RenderTransformOrigin = RenderOrigin;
			if (Owner.document.GetBackdropElement() != null) {
				Owner.document.GetBackdropElement().Opacity = SavedOpacity;
			}
		}

		public void LayoutPrintPage(object sender, System.Windows.Printing.PrintPageEventArgs e) {
			// For example, take a printable area of 800x1000 and a document of 1200x800. The
			// margin is 1000 * 0 + min(800, 1000) * 0.05 = 40, so the inner area is 720x920.
			// Because the page is portrait and the document landscape, rotate is true, and scale =
			// min(720 / 800, 920 / 1200) = 0.767.
			System.Windows.Size area = e.PrintableArea;
			int pageWidth = (int)area.Width;
			int pageHeight = (int)e.PrintableArea.Height;
			int margin = (int)(System.Math.Min(pageWidth, pageHeight) * 0.05);
			int margins = margin + margin;
			int innerWidth = pageWidth - margins;
			int innerHeight = pageHeight - margins;
			bool rotate = false;
			double scale = 0;
			// The comparisons are strict, so a square page or a square document never rotates.
			if ((pageWidth < pageHeight && Owner.document.GetPixelWidth() > Owner.document.GetPixelHeight()) || (pageWidth > pageHeight && Owner.document.GetPixelWidth() < Owner.document.GetPixelHeight())) {
				rotate = true;
				scale = System.Math.Min(innerWidth / (double)Owner.document.GetPixelHeight(), innerHeight / (double)Owner.document.GetPixelWidth());
			} else {
				scale = System.Math.Min(innerWidth / (double)Owner.document.GetPixelWidth(), innerHeight / (double)Owner.document.GetPixelHeight());
			}
			// mainCanvas is detached from PrintRoot and its page transform is cleared before it is
			// reparented. The transform below is built from the untransformed document size.
			PrintRoot.Children.Remove(Owner.mainCanvas);
			Owner.mainCanvas.RenderTransform = null;
			Owner.mainCanvas.RenderTransformOrigin = default(System.Windows.Point);
			System.Windows.Controls.Canvas canvas = new System.Windows.Controls.Canvas();
			canvas.Width = pageWidth;
			canvas.Height = pageHeight;
			PrintCanvas = canvas;
			System.Windows.Media.CompositeTransform transform = new System.Windows.Media.CompositeTransform();
			// Rotation and scale pivot on the document's centre. The translation centres the
			// document on the full page: in the example above, that is (800 - 1200) / 2 = -200 and
			// (1000 - 800) / 2 = 100.
			transform.CenterX = Owner.document.GetPixelWidth() / 2;
			transform.CenterY = Owner.document.GetPixelHeight() / 2;
			transform.Rotation = rotate ? 270 : 0;
			transform.TranslateX = (pageWidth - Owner.document.GetPixelWidth()) / 2;
			transform.TranslateY = (pageHeight - Owner.document.GetPixelHeight()) / 2;
			transform.ScaleX = scale;
			transform.ScaleY = scale;
			Owner.mainCanvas.RenderTransform = transform;
			System.Windows.Controls.UIElementCollection children = PrintCanvas.Children;
			// This border repeats PrintRoot's background over the inner area only. It is shifted
			// by the margin, so the page edges stay blank.
			System.Windows.Controls.Border background = new System.Windows.Controls.Border();
			background.Width = innerWidth;
			background.Height = innerHeight;
			background.Background = PrintRoot.Background;
			System.Windows.Media.TranslateTransform offset = new System.Windows.Media.TranslateTransform();
			offset.X = margin;
			offset.Y = margin;
			background.RenderTransform = offset;
			// The background is added before mainCanvas, so it is drawn underneath the document.
			children.Add(background);
			if (Owner.document.GetBackdropElement() != null) {
				// The backdrop is hidden for printing; RestorePageAfterPrint sets it back to
				// SavedOpacity.
				Owner.document.GetBackdropElement().Opacity = 0;
			}
			PrintCanvas.Children.Add(Owner.mainCanvas);
			e.PageVisual = PrintCanvas;
		}
	}

	private sealed class FileUploadHandler {
		public ItemRange UploadItem;
		public CloudEditorPage Owner;
		public FileUploadHandler() {
		}

		/// <summary>
		/// On failure nothing happens. On success, the uploaded item is sent for generation with
		/// only the Words filter, and then a notice is shown.
		/// </summary>
		public void OnFileUploadFinished(BackgroundTask task, bool succeeded) {
			if (succeeded) {
				CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
				request.Items = UploadItem;
				Owner.document.Generate(request, null, new FilterFlag[] { FilterFlag.Words });
				Owner.ShowNotice(StringTable.Get(-1126973182));
			}
		}
	}

	private sealed class StreamState {
		public CloudEditorPage Owner;
		public System.IO.Stream SourceStream;
		public StreamState() {
		}

		public void UploadStreamResource() {
			// With no source stream, nothing is loaded.
			if (SourceStream == null) {
				return;
			}
			// SourceStream is treated as a package. GetResourceStream then pulls one entry out of
			// it, selected by a fixed relative URI.
			System.Windows.Resources.StreamResourceInfo package = new System.Windows.Resources.StreamResourceInfo(SourceStream, null);
			System.Windows.Resources.StreamResourceInfo resource = System.Windows.Application.GetResourceStream(package, new System.Uri(StringTable.Get(-1127018559), System.UriKind.Relative));
			System.IO.Stream stream = resource.Stream;
			// The entry is read into a buffer sized to its full length. The entry stream is closed
			// before the bytes are loaded, while the package itself goes to LoadCloud inside a
			// StreamResourceHolder.
			byte[] data = new byte[stream.Length];
			int length = (int)stream.Length;
			stream.Read(data, 0, length);
			stream.Close();
			Owner.document.LoadCloud(data, new VisualKit.StreamResourceHolder(package), null);
		}
	}
}
