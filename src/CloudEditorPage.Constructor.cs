/*
 * Builds the whole editor page from the host page: it copies the host's named controls into
 * fields, adds the collapsible menus, tab strips and link buttons, and styles the visual tree. It
 * then works out a site key and random seed from the page address and query string, and makes a
 * tinted copy of an icon bitmap. Next it reads the startup parameters, creates the CloudWorkspace
 * document and binds one editor control and one status label to each document option. Last, it
 * starts at most one of three loading paths (a file URL, a named template, or a generation
 * request) and queues the final update on the UI thread. Only one instance may exist: the
 * constructor throws if Instance is already set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using EasyPainter.Imaging.Silverlight;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// Steps that read fields must run after the steps that set them. The document is created only
    /// after the site seed and init parameters are known, and the option bindings need the document
    /// to exist first.
    /// </summary>
    public CloudEditorPage(Galtevik.MainPage page)
    {
        // Default field state comes first, before the single-instance check. The undo/redo stacks
        // must exist before RefreshUndoRedoButtons runs further down.
        templatesByName = new Dictionary<string, SaveRequest>();
        isExpanded = true;
        // Both icon bitmaps are loaded from relative URIs, so they resolve against the application
        // package, not the web page.
        originalBitmap = new BitmapImage(new Uri(StringTable.Get(-1126971525), UriKind.Relative));
        unlockedIcon = new BitmapImage(new Uri(StringTable.Get(-1126971775), UriKind.Relative));
        ScriptCallbacks = new List<string>();
        zoomLevel = 1d;
        recentFiles = new List<string>();
        isDirty = true;
        uploadedResults = new Dictionary<uint, string>();
        cellMargin = 4;
        items = new List<FrameworkElement>();
        paletteState = ColorScheme.LayoutMode.Auto;
        // Each undo/redo entry is an array of int pairs. The two stacks start empty, so the undo
        // and redo buttons are disabled when first refreshed.
        undoStack = new Stack<Pair2<int, int>[]>();
        redoStack = new Stack<Pair2<int, int>[]>();
        lastPanPoint = default(VisualKit.DoublePoint);

        // pageState gathers the startup choices (file name, status message, shape, font, palette,
        // angle). Its callbacks later finish loading, so it needs a reference back to this page.
        PageInitState pageState = new PageInitState();
        pageState.Page = this;
        // Enforces one page per application. A second construction throws here, before any host
        // control is touched.
        if (Instance != null)
            throw new Exception(StringTable.Get(-1126971739));
        Instance = this;

        // Most of the following lines store references to controls that already exist in the host
        // page's markup. Several fields have names that differ from the host control they hold, so
        // check the right-hand side before relying on a field name.
        RootGrid = page.LayoutRoot;
        buttonGrid = page.ShapeMenuGrid;
        mainCanvas = page.MainCanvas;
        webpageTextBox = page.WebpageTextBox;
        enterTextBox = page.EnterTextBox;
        // Each CollapsibleMenu wraps a host content element and attaches to RootGrid. The false
        // argument here, and the true used for the viral panels below, select how that menu
        // behaves.
        fontPopup = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126971688), page.FontMenuContent, null);
        historyScrollViewer = page.HistoryScrollViewer;
        wordList = page.SkipWordsListBox;
        showHistoryButton = page.ShowHistoryButton;
        fontLockButton = page.FontLockButton;
        shapeMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126971672), page.ShapeMenuContent, null);
        messageBorder = page.MessageBorder;
        statusText = page.MainMessage;
        mainMessageBorder = page.MainMessageBorder;
        changeShapeButton = page.ChangeShapeButton;
        themeMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126971655), page.ThemeMenuContent, null);
        respinThemeButton = page.RespinThemeButton;
        themeLockButton = page.ThemeLockButton;
        orientationMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126971898), page.OrientationMenuContent, null);
        respinOrientationButton = page.RespinOrientationButton;
        orientationLockButton = page.OrientationLockButton;
        anyButton = page.AnyButton;
        horizontalButton = page.HorizontalButton;
        verticalButton = page.VerticalButton;
        orthogonalButton = page.OrthogonalButton;
        messageText = page.MessageTextBlock;
        themeStack = page.ThemeMenuStackPanel;
        themeAddButtonGrid = page.ThemeMenuAddButtonGrid;
        fontAddButtonGrid = page.FontMenuAddButtonGrid;
        fontStack = page.FontMenuStackPanel;
        historyStack = page.HistoryScrollViewerStackPanel;
        shapeContentPresenter = page.ShapeContentPresenter;
        fontPresenter = page.FontContentPresenter;
        themeContentPresenter = page.ThemeContentPresenter;
        orientationContentPresenter = page.OrientationContentPresenter;
        summaryStack = page.SummaryStackPanel;
        footerText = page.ViralMenuMessageTextBlock;
        viralThumbnailImage = page.ViralMenuThumbnailImage;
        colorPickerPresenter = page.ColorPickerContentPresenter;
        hostedElement = page.ThemePreferencePrompt;
        leftElement = page.ThemePreferenceContentPresenter;
        rightElement = page.ThemePreferenceStar;

        // The stamp is the current UTC time moved back eight hours and formatted with a table
        // format string. Only the like button's link gets it, appended to the end of its fourth
        // argument.
        DateTime now = DateTime.UtcNow;
        now = now.Subtract(new TimeSpan(8, 0, 0));
        string stamp = now.ToString(StringTable.Get(-1126971887));
        // Each link button takes four table strings plus an optional action. Where the fourth
        // string is null, an Action is passed instead (notes panel, info panel, process click), or
        // nothing at all for the later button.
        page.ViralStoreContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126971870), StringTable.Get(-1126971827), StringTable.Get(-1126971821), StringTable.Get(-1126971787), null);
        page.ViralLikeContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126972013), StringTable.Get(-1126971971), StringTable.Get(-1126971965), StringTable.Get(-1126971924) + stamp, null);
        page.ViralLaterContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126972149), StringTable.Get(-1126972142), StringTable.Get(-1126972103), null, null);
        page.ViralTwitterContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126972074), StringTable.Get(-1126972033), StringTable.Get(-1126972288), null, new Action(ShowNotesPanel));
        page.ViralFacebookContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126972225), StringTable.Get(-1126972219), StringTable.Get(-1126972185), null, new Action(ShowInfoPanel));
        page.ViralDonateContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126972411), StringTable.Get(-1126972371), StringTable.Get(-1126972367), StringTable.Get(-1126972310), null);
        page.ViralZazzleContentPresenter.Content = CreateLinkButton(StringTable.Get(-1126970493), StringTable.Get(-1126970453), StringTable.Get(-1126970417), null, new Action(InvokeProcessClick));

        // The viral menus attach to an element found by name under RootGrid. CastOrThrow fails at
        // startup if that element is missing or is not a FrameworkElement.
        FrameworkElement viralHost = FrameworkExtensions.CastOrThrow<FrameworkElement>(RootGrid.FindName(StringTable.Get(-1126963872)));
        previewPanel = new CollapsibleMenu(viralHost, true, StringTable.Get(-1126970393), page.ViralMenuContent, null);
        sidePanel = new CollapsibleMenu(viralHost, true, StringTable.Get(-1126970612), page.TweetableMenuContent, null);
        toolbarPanel = new CollapsibleMenu(viralHost, true, StringTable.Get(-1126970579), page.FacebookPostableMenuContent, null);
        loadMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970549), page.LoadMenuContent, null);

        // Two entries have null content and carry only a title. HandleTabSelected receives the
        // selected tab's title string, so any logic keyed on titles must match these table
        // entries.
        TabStrip saveTabs = new TabStrip(new Pair2<string, FrameworkElement>[] {
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970533), page.SaveAsImageMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970513), page.LicenseMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970527), page.SaveToWebMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970505), null),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970741), page.SaveAsThumbnailMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970725), page.SaveMenuAdvancedContent)
        });
        saveTabs.AddSelectionListener(new Action<string>(HandleTabSelected));
        saveMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970710), saveTabs.GetRootGrid(), saveTabs);

        // The options tab strip notifies HandleFilterChanged rather than HandleTabSelected. Its
        // third entry has no content.
        TabStrip optionTabs = new TabStrip(new Pair2<string, FrameworkElement>[] {
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970694), page.WordOptionMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970703), page.LayoutOptionMenuContent),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970685), null),
            new Pair2<string, FrameworkElement>(StringTable.Get(-1126970725), page.AdvancedLayoutOptionMenuContent)
        });
        optionTabs.AddSelectionListener(new Action<string>(HandleFilterChanged));

        // The three option buttons share one style from the application resources. They call
        // ApplyChanges, DisableOptions and EnableOptions, in that order from left to right.
        Button applyOptionsButton = new Button();
        applyOptionsButton.Content = StringTable.Get(-1126970666);
        applyOptionsButton.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008098)];
        applyOptionsButton.Margin = new Thickness(10d);
        applyOptionsButton.Click += (sender, args) => ApplyChanges();

        Button disableOptionsButton = new Button();
        disableOptionsButton.Content = StringTable.Get(-1126970645);
        disableOptionsButton.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008098)];
        disableOptionsButton.Margin = new Thickness(10d);
        disableOptionsButton.Click += (sender, args) => DisableOptions();

        Button enableOptionsButton = new Button();
        enableOptionsButton.Content = StringTable.Get(-1127016091);
        enableOptionsButton.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008098)];
        enableOptionsButton.Margin = new Thickness(10d);
        enableOptionsButton.Click += (sender, args) => EnableOptions();

        StackPanel optionsPanel = new StackPanel();
        optionsPanel.Orientation = Orientation.Vertical;
        StackPanel optionButtonsPanel = new StackPanel();
        optionButtonsPanel.Orientation = Orientation.Horizontal;
        optionButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
        // The options menu content is a vertical stack holding the tab strip, with a right-aligned
        // row of the three buttons below it. The optionTabs reference is also passed, as with
        // saveMenu.
        optionsMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970625),
            FrameworkExtensions.AddChildren<StackPanel>(optionsPanel, new FrameworkElement[] {
                optionTabs.GetRootGrid(),
                FrameworkExtensions.AddChildren<StackPanel>(optionButtonsPanel, new FrameworkElement[] { applyOptionsButton, disableOptionsButton, enableOptionsButton })
            }), optionTabs);

        themeLockImage = page.ThemeLockImage;
        fontLockImage = page.FontLockImage;
        orientationLockImage = page.OrientationLockImage;
        skipWordsMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970867), page.SkipWordsMenuContent, null);
        addWordShapeTextBox = page.AddWordShapeTextBox;
        addWordShapeMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970857), page.AddWordShapeMenuContent, null);
        progressBar = page.MainProgressBar;
        colourLoversManualBox = page.ColourLoversManualTextBox;
        colourLoversSearchBox = page.ColourLoversSearchTextBox;
        colourLoversMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970845), page.ColourLoversMenuContent, null);
        colourLoversResultStack = page.ColourLoversResultStackPanel;
        actionStack = page.ColourLoversBackgroundStackPanel;
        colourLoversAutoButton = page.ColourLoversAutoButton;
        colourLoversBlackButton = page.ColourLoversBlackButton;
        colourLoversWhiteButton = page.ColourLoversWhiteButton;
        colourLoversDarkestButton = page.ColourLoversDarkestButton;
        colourLoversBrightestButton = page.ColourLoversBrightestButton;
        colourLoversFarthestButton = page.ColourLoversFarthestButton;
        colourLoversFirstButton = page.ColourLoversFirstButton;
        zazzleMenu = new CollapsibleMenu(viralHost, false, StringTable.Get(-1126970829), page.ZazzleMenuContent, null);
        fontCombo = page.AddWordShapeFontComboBox;
        previewImage = page.AddImageShapeImage;
        showOriginalImage = page.AddImageShapeShowOriginalImage;
        addImageShapeMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970782), page.AddImageShapeMenuContent, null);
        blurLabel = page.AddImageShapeBlurSliderValue;
        thresholdLabel = page.AddImageShapeThresholdSliderValue;
        blurSlider = page.AddImageShapeBlurSlider;
        thresholdSlider = page.AddImageShapeThresholdSlider;
        actionGrid = page.ShapeMenuAddButtonTopRowGrid;
        actionPanel = page.ShapeMenuAddButtonBottomRowStackPanel;
        appWidthBox = page.SaveAsAppWidthTextBox;
        appHeightBox = page.SaveAsAppHeightTextBox;
        popupMessageMenu = new CollapsibleMenu(RootGrid, false, StringTable.Get(-1126970993), page.PopupMessageMenuContent, null);
        popupMessageText = page.PopupMessageTextBlock;
        clearStrokeButton = page.PopupMessageAcceptButton;
        appSnippetBox = page.SaveAsAppSnippetTextBox;
        appFullHtmlBox = page.SaveAsAppFullHtmlTextBox;
        appNameBox = page.SaveAsAppNameTextBox;
        eraserButton = page.SaveAsEmbeddedAppCreateButton;
        editButton = page.SaveAsDynamicAppCreateButton;
        commitImage = page.AddImageShapeCommitImage;
        inkPresenter = page.AddImageShapeCommitInkPresenter;
        undoButton = page.AddImageShapeBrushUndoButton;
        redoButton = page.AddImageShapeBrushRedoButton;
        saveToWebNameBox = page.SaveToWebNameTextBox;
        saveToWebTitleBox = page.SaveToWebTitleTextBox;
        saveToWebCommentBox = page.SaveToWebCommentTextBox;
        thumbnailUrlBox = page.SaveToWebThumbnailTextBox;
        completeUrlBox = page.SaveToWebCompleteURLTextBox;
        playerOnlyUrlBox = page.SaveToWebPlayerOnlyURLTextBox;
        iframeBox = page.SaveToWebIFrameTextBox;
        saveToWebMessage = page.SaveToWebMessageTextBlock;
        saveToWebPrivateBox = page.SaveToWebPrivateCheckBox;
        overlayGrid = page.ColourLoversContainerGrid;
        zoomText = page.RichZoomVisibilityTextBlock;
        zoomFitButton = page.SaveAsHtmlCloudImageButton;
        zoomActualButton = page.SaveAsHtmlCloudHtmlButton;
        htmlWidthExactButton = page.SaveAsHtmlCloudWidthExact;
        panRightButton = page.SaveAsHtmlCloudWidthMax;
        htmlHeightExactButton = page.SaveAsHtmlCloudHeightExact;
        panDownButton = page.SaveAsHtmlCloudHeightMax;
        htmlWidthBox = page.SaveAsHtmlCloudWidthTextBox;
        htmlHeightBox = page.SaveAsHtmlCloudHeightTextBox;
        twoHtmlButton = page.SaveAsHtmlCloudTwoHtmlButton;
        printButton = page.LoadTextButton;
        shareButton = page.SaveButton;
        zazzleTeaserButton = page.ZazzleTeaserButton;
        zazzleMenuContent = page.ZazzleMenuContent;
        footerBorder = page.TweetableMenuContent;
        sideBorder = page.FacebookPostableMenuContent;
        historyBackButton = page.LicensedImageAcquireButton;
        historyForwardButton = page.LicensedImagePngButton;
        helpButton = page.LicensedImageSvgButton;
        closeButton = page.LicensedImageReceiptButton;
        versionText = page.LicensedImageDescription;

        // This runs once over the tree as it is now, so TextBoxes added later keep their default
        // selection colours. The selection background is pure green with alpha 34 of 255, which is
        // about 13% opaque.
        foreach (TextBox textBox in FrameworkExtensions.Descendants<TextBox>(RootGrid)) {
            textBox.SelectionForeground = new SolidColorBrush(Colors.Black);
            textBox.SelectionBackground = new SolidColorBrush(Color.FromArgb(34, 0, 255, 0));
        }
        // Sets a transparent background on every InkPresenter present right now.
        foreach (InkPresenter presenter in FrameworkExtensions.Descendants<InkPresenter>(RootGrid)) {
            presenter.Background = new SolidColorBrush(Colors.Transparent);
        }
        // Two texture images are made, one per flag value. interiorCanvas must exist before the
        // preview grid's brush effect is set up below, because that step uses its Bitmap.
        exteriorCanvas = CreateTextureImage(false);
        interiorCanvas = CreateTextureImage(true);

        // The site key comes first from the query string. TryParse writes 0 when the text is not a
        // valid uint, so a bad value falls through to the lookups below in the same way as a
        // missing key.
        string address = ColorFormatter.NormalizeAddress(HtmlPage.Document.DocumentUri.AbsoluteUri);
        uint siteKey = 0u;
        IDictionary<string, string> pageQuery = ClientHelpers.GetQueryString();
        if (pageQuery.ContainsKey(StringTable.Get(-1126971007)))
            uint.TryParse(pageQuery[StringTable.Get(-1126971007)], out siteKey);
        // Without a usable key from the query, the hash of the normalized address is matched
        // against a fixed table. An address whose hash is not listed leaves the key at 0.
        if (siteKey == 0u) {
            switch (ClientHelpers.ComputeHashText(address, null)) {
                case 403962038u:
                    siteKey = 1336906206u;
                    break;
                case 607387121u:
                    siteKey = 1773979405u;
                    break;
                case 1782213216u:
                    siteKey = 938783183u;
                    break;
                case 1796132852u:
                    siteKey = 1593720396u;
                    break;
                case 1800940903u:
                    siteKey = 2139329268u;
                    break;
                case 3055405091u:
                    siteKey = 981643322u;
                    break;
                case 3371117277u:
                    siteKey = 1503092082u;
                    break;
                case 4002466889u:
                    siteKey = 332760244u;
                    break;
            }
        }
        // As a last resort the key is computed directly from the address.
        if (siteKey == 0u) {
            siteKey = ColorFormatter.ComputeSiteKey(address);
            if (siteKey != 0u) {
                string message = StringTable.Get(-1126970989) + ClientHelpers.ComputeHashText(address, null) + StringTable.Get(-1126970969) + siteKey + StringTable.Get(-1126970957) + address;
                Debugger.Break();
            }
        }
        // Print and share stay visible only when the address starts with one of three table
        // prefixes. Every other address hides both buttons.
        if (!address.StartsWith(StringTable.Get(-1126970916)) && !address.StartsWith(StringTable.Get(-1126970882)) && !address.StartsWith(StringTable.Get(-1126971109))) {
            printButton.Visibility = Visibility.Collapsed;
            shareButton.Visibility = Visibility.Collapsed;
        }
        // The workspace's random seed base depends on both the address and the resolved site key,
        // so it must come after every siteKey step above.
        CloudWorkspace.RandomSeedBase = ColorFormatter.ComputeSeed(address, siteKey);

        // The assembly name is the part of the assembly's display name before the first comma. It
        // is used to build the resource path of the icon stream.
        string assemblyName = GetType().Assembly.ToString().Substring(0, GetType().Assembly.ToString().IndexOf(','));
        using (Stream stream = Application.GetResourceStream(new Uri(StringTable.Get(-1127010547) + assemblyName + StringTable.Get(-1126971101), UriKind.Relative)).Stream) {
            VisualKit.BitmapCanvas source = new VisualKit.BitmapCanvas(stream);
            // lockedIcon is built from the decoded source bitmap, and its pixel buffer is
            // rewritten in place while the stream is still open.
            lockedIcon = new VisualKit.BitmapCanvas(source);
            int[] pixels = lockedIcon.Buffer.Pixels;
            // Each pixel is packed ARGB. The loop peels off blue, green, red and alpha 8 bits at a
            // time, from the low bits up. Each pixel is handled on its own, so the backward order
            // has no effect on the result.
            for (int index = pixels.Length - 1; index >= 0; index--) {
                int argb = pixels[index];
                int blue = argb & 255;
                argb >>= 8;
                int green = argb & 255;
                argb >>= 8;
                int red = argb & 255;
                argb >>= 8;
                int alpha = argb & 255;
                // Any pixel that is not fully opaque, including a partly translucent one, becomes
                // 0, which is fully transparent.
                if (alpha != 255) {
                    pixels[index] = 0;
                }
                else {
                    // Opaque pixels move halfway toward white. For example, red 100 gives 255 -
                    // (155 >> 1) = 255 - 77 = 178, and 0 becomes 128, while 255 stays 255.
                    int lightRed = 255 - ((255 - red) >> 1);
                    int lightGreen = 255 - ((255 - green) >> 1);
                    int lightBlue = 255 - ((255 - blue) >> 1);
                    pixels[index] = alpha << 24 | lightRed << 16 | lightGreen << 8 | lightBlue;
                }
            }
            // Invalidate is called after the pixel array is edited, so the changed pixels are
            // shown.
            lockedIcon.Invalidate();
        }

        // This builds three nested layers: baseImage inside innerBorder inside blurBorder. The
        // image gets activeBackdrop, the middle border the 10-pixel blur, and the outer border
        // pendingBackdrop. Each effect is applied to the output of the layer inside it.
        blurBorder = new Border();
        Border innerBorder = new Border();
        baseImage = new Image();
        blurBorder.Child = innerBorder;
        innerBorder.Child = baseImage;
        BlurEffect blur = new BlurEffect();
        blur.Radius = 10d;
        blurEffect = blur;
        activeBackdrop = new Backdrop();
        pendingBackdrop = new Backdrop();
        // Only pendingBackdrop gets parameters here: a number of 1 and an opaque colour with red
        // and blue full and green zero. activeBackdrop keeps its defaults.
        pendingBackdrop.SetParameter(StringTable.Get(-1126972589), 1d);
        pendingBackdrop.SetParameter(StringTable.Get(-1126972552), Color.FromArgb(255, 255, 0, 255));
        blurBorder.Effect = pendingBackdrop;
        innerBorder.Effect = blurEffect;
        baseImage.Effect = activeBackdrop;
        // previewImage's parent must be a Grid, or CastOrThrow throws. The effect is then read
        // back from the grid and cast, so it can be set up as a BrushEffect.
        Grid previewGrid = FrameworkExtensions.CastOrThrow<Grid>(previewImage.Parent);
        previewGrid.Effect = new BrushEffect();
        BrushEffect brushEffect = FrameworkExtensions.CastOrThrow<BrushEffect>(previewGrid.Effect);
        ImageBrush textureBrush = new ImageBrush();
        textureBrush.ImageSource = interiorCanvas.Bitmap;
        // The brush samples the interior texture created above. The second parameter is set to -1.
        brushEffect.SetParameter(StringTable.Get(-1126972773), textureBrush);
        brushEffect.SetParameter(StringTable.Get(-1126972755), -1d);

        // The embedded-app button's string caption is replaced by a text line over a loading
        // indicator. This happens before the badge pass below, so that pass skips this button
        // because its content is no longer a string.
        StackPanel embeddedPanel = new StackPanel();
        embeddedPanel.Orientation = Orientation.Vertical;
        TextBlock embeddedText = new TextBlock();
        embeddedText.Text = StringTable.Get(-1126971044);
        embeddedText.HorizontalAlignment = HorizontalAlignment.Center;
        embeddedText.Margin = new Thickness(2d);
        embeddedPanel.Children.Add(embeddedText);
        LoadingIndicator embeddedIndicator = new LoadingIndicator();
        embeddedIndicator.HorizontalAlignment = HorizontalAlignment.Center;
        embeddedPanel.Children.Add(embeddedIndicator);
        eraserButton.Content = embeddedPanel;

        StackPanel dynamicPanel = new StackPanel();
        dynamicPanel.Orientation = Orientation.Vertical;
        TextBlock dynamicText = new TextBlock();
        dynamicText.Text = StringTable.Get(-1126971038);
        dynamicText.HorizontalAlignment = HorizontalAlignment.Center;
        dynamicText.Margin = new Thickness(2d);
        dynamicPanel.Children.Add(dynamicText);
        LoadingIndicator dynamicIndicator = new LoadingIndicator();
        dynamicIndicator.HorizontalAlignment = HorizontalAlignment.Center;
        dynamicPanel.Children.Add(dynamicIndicator);
        editButton.Content = dynamicPanel;
        // The dynamic-app button gets the same layout, but starts at 20% opacity.
        dynamicPanel.Opacity = 0.2;

        // Every button whose content is a plain string, and whose caption ends with one of four
        // table suffixes, is rebuilt as a framed row: the caption text plus a coloured badge with
        // white text.
        foreach (Button button in FrameworkExtensions.Descendants<Button>(RootGrid)) {
            if (button.Content != null && button.Content is string) {
                string caption = FrameworkExtensions.CastOrThrow<string>(button.Content);
                bool firstBadge = caption.EndsWith(StringTable.Get(-1126971253));
                bool secondBadge = caption.EndsWith(StringTable.Get(-1126971234));
                bool textBadge = caption.EndsWith(StringTable.Get(-1126971243)) || caption.EndsWith(StringTable.Get(-1126971224));
                if (firstBadge || secondBadge || textBadge) {
                    string badge;
                    // The first two suffixes map to fixed badge texts. For the other two, the
                    // badge is the second space-separated word of the caption.
                    if (firstBadge)
                        badge = StringTable.Get(-1126971215);
                    else if (secondBadge)
                        badge = StringTable.Get(-1126971205);
                    else
                        badge = caption.Split(' ')[1];
                    // The shown caption keeps only the first word, so for a two-word caption like
                    // "A B" the label is "A" and, in the text-badge case, the badge is "B". A
                    // caption with no space that still matches a text suffix would fail on index
                    // 1.
                    caption = caption.Split(' ')[0];

                    Border frame = new Border();
                    frame.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 170, 170, 255));
                    frame.BorderThickness = new Thickness(1d);
                    frame.CornerRadius = new CornerRadius(2d);
                    frame.Padding = new Thickness(1d);
                    StackPanel row = new StackPanel();
                    row.Orientation = Orientation.Horizontal;
                    TextBlock captionText = new TextBlock();
                    captionText.Text = caption;
                    captionText.Margin = new Thickness(2d);
                    captionText.VerticalAlignment = VerticalAlignment.Center;
                    Border badgeBorder = new Border();
                    badgeBorder.Background = new SolidColorBrush(Color.FromArgb(255, 170, 170, 255));
                    badgeBorder.CornerRadius = new CornerRadius(2d);
                    badgeBorder.Margin = new Thickness(2d);
                    badgeBorder.VerticalAlignment = VerticalAlignment.Center;
                    TextBlock badgeText = new TextBlock();
                    badgeText.Text = badge;
                    badgeText.Padding = new Thickness(2d);
                    badgeText.FontFamily = new FontFamily(StringTable.Get(-1127020308));
                    badgeText.Foreground = new SolidColorBrush(Colors.White);
                    badgeBorder.Child = badgeText;
                    frame.Child = FrameworkExtensions.AddChildren<StackPanel>(row, new FrameworkElement[] { captionText, badgeBorder });
                    button.Content = frame;
                }
            }
        }
        // Runs after the stacks are created, so the buttons show the empty undo and redo state.
        RefreshUndoRedoButtons();

        // The four startup modes form an else-if chain, so only the first key found is used, in
        // this order: file name, template, status message, blank flag.
        Dictionary<string, string> initParams = ClientHelpers.MergeInitParams();
        pageState.fileName = null;
        string templateName = null;
        pageState.StatusMessage = null;
        bool startBlank = false;
        if (initParams.ContainsKey(StringTable.Get(-1126971193)))
            pageState.fileName = initParams[StringTable.Get(-1126971193)];
        else if (initParams.ContainsKey(StringTable.Get(-1126971176)))
            templateName = initParams[StringTable.Get(-1126971176)];
        else if (initParams.ContainsKey(StringTable.Get(-1126971473)))
            pageState.StatusMessage = initParams[StringTable.Get(-1126971473)];
        else if (initParams.ContainsKey(StringTable.Get(-1126971159)) && initParams[StringTable.Get(-1126971159)].ToLower() == StringTable.Get(-1127009827))
            startBlank = true;
        // isDefault is true only when none of the four modes was chosen. This includes the case
        // where the blank key is present but its value does not match.
        pageState.isDefault = pageState.fileName == null && templateName == null && pageState.StatusMessage == null && !startBlank;

        int seed = 0;
        int seedParam;
        // The seed stays 0 unless the parameter parses to a nonzero int. A nonzero value is not
        // used directly: it seeds a Random, and that Random's first Next() becomes the seed.
        if (initParams.ContainsKey(StringTable.Get(-1126971140)) && int.TryParse(initParams[StringTable.Get(-1126971140)], out seedParam) && seedParam != 0) {
            Random random = new Random(seedParam);
            seed = random.Next();
        }
        // The document starts at 700 by 700 with a named size, on the host's layout root. The
        // size-spec parameter can change this right away.
        document = new CloudWorkspace(page.LayoutRoot, new CloudSize(StringTable.Get(-1126971151), 700, 700), seed);
        // The panel is collapsed when the key is missing or its value equals the table string
        // (compared in lower case). Any other value leaves it open.
        if (!initParams.ContainsKey(StringTable.Get(-1126971385)) || initParams[StringTable.Get(-1126971385)].ToLower() == StringTable.Get(-1127009094))
            CollapsePanel(null);
        if (initParams.ContainsKey(StringTable.Get(-1126971371))) {
            // The spec must be exactly three 'x'-separated integers, width, height and depth.
            // Anything else, such as "700x700", is ignored without a message.
            string[] sizeParts = initParams[StringTable.Get(-1126971371)].Split('x');
            int width, height, depth;
            if (sizeParts != null && sizeParts.Length == 3 && int.TryParse(sizeParts[0], out width) && int.TryParse(sizeParts[1], out height) && int.TryParse(sizeParts[2], out depth))
                document.ApplySizeSpec(new Triple<int, int, int>(width, height, depth));
        }
        if (initParams.ContainsKey(StringTable.Get(-1126971356)) && initParams[StringTable.Get(-1126971356)].ToLower() == StringTable.Get(-1127009827))
            document.GetCanvas().Visibility = Visibility.Collapsed;
        // If the scale text does not parse, SetScale is not called.
        if (initParams.ContainsKey(StringTable.Get(-1126971339))) {
            double scale = 0d;
            if (double.TryParse(initParams[StringTable.Get(-1126971339)], out scale))
                document.SetScale(scale);
        }
        if (initParams.ContainsKey(StringTable.Get(-1126971298)) && initParams[StringTable.Get(-1126971298)].ToLower() == StringTable.Get(-1127009827))
            document.LogDiagnostics = true;
        if (initParams.ContainsKey(StringTable.Get(-1126971281)) && initParams[StringTable.Get(-1126971281)].ToLower() == StringTable.Get(-1127009827))
            document.LatestShapeOnly = true;
        // The key only needs to be present, whatever its value. Options are reset and the document
        // is marked as not loaded.
        if (initParams.ContainsKey(StringTable.Get(-1126971266))) {
            document.ResetOptions(true);
            document.SetLoaded(false);
        }
        // These callbacks route the document's status, error, log and UI-thread dispatch text,
        // plus preview state and redraw notices, into this page's handlers. SetBoolAction is
        // called twice, with different delegate types.
        document.SetBoolAction(new Action<string>(ShowStatusMessage));
        document.OnStringAction(new Action<string>(ShowErrorMessage));
        document.OnReadyAction(new Action<string>(AppendLog));
        document.OnDispatchAction(new Action<string>(RunOnUiThread));
        document.SetBoolAction(new Action<bool, bool>(ApplyPreviewState));
        document.AddRedrawListener(new Action(UpdateBackgroundImage));

        // Each document option gets an editor (choice buttons, a bound text box, or a slider) and
        // a ToggleStatus label subscribed to the same option object. The numbers passed to
        // BoundTextBox are 100 or 300, and DefaultLink uses 300.
        page.PunctuationsContentPresenter.Content = new ChoiceButtons<bool>(document.Punctuations.IsEnabled).GetPanel();
        page.PunctuationsExceptContentPresenter.Content = new BoundTextBox(document.Punctuations.ExceptText, 100).GetTextBox();
        page.PunctuationsStar.Content = new ToggleStatus(new ISubscribable[] { document.Punctuations }).GetStatusLabel();
        page.NumbersContentPresenter.Content = new ChoiceButtons<bool>(document.Numbers).GetPanel();
        page.NumbersStar.Content = new ToggleStatus(new ISubscribable[] { document.Numbers }).GetStatusLabel();
        page.RemoveCommonWordsContentPresenter.Content = new ChoiceButtons<bool>(document.RemoveCommonWords).GetPanel();
        page.RemoveCommonWordsStar.Content = new ToggleStatus(new ISubscribable[] { document.RemoveCommonWords }).GetStatusLabel();
        page.CombineRelatedWordsContentPresenter.Content = new ChoiceButtons<bool>(document.CombineRelatedWords).GetPanel();
        page.CombineRelatedWordsStar.Content = new ToggleStatus(new ISubscribable[] { document.CombineRelatedWords }).GetStatusLabel();
        page.CombineIdenticalWordsContentPresenter.Content = new ChoiceButtons<bool>(document.CombineIdenticalWords).GetPanel();
        page.CombineIdenticalWordsStar.Content = new ToggleStatus(new ISubscribable[] { document.CombineIdenticalWords }).GetStatusLabel();
        page.FrequencyModifierContentPresenter.Content = new BoundTextBox(document.FrequencyModifier, 100).GetTextBox();
        page.FrequencyModifierStar.Content = new ToggleStatus(new ISubscribable[] { document.FrequencyModifier }).GetStatusLabel();
        page.NormalizeFrequencyContentPresenter.Content = new ChoiceButtons<bool>(document.NormalizeFrequency.IsEnabled).GetPanel();
        page.NormalizeFrequencySpreadContentPresenter.Content = new BoundTextBox(document.NormalizeFrequency.Spread, 100).GetTextBox();
        page.NormalizeFrequencyStar.Content = new ToggleStatus(new ISubscribable[] { document.NormalizeFrequency }).GetStatusLabel();
        page.ApplyNonLatinHeuristicsContentPresenter.Content = new ChoiceButtons<bool>(document.ApplyNonLatinHeuristics).GetPanel();
        page.ApplyNonLatinHeuristicsStar.Content = new ToggleStatus(new ISubscribable[] { document.ApplyNonLatinHeuristics }).GetStatusLabel();
        page.DefaultLinkContentPresenter.Content = new BoundTextBox(document.DefaultLink, 300).GetTextBox();
        page.DefaultLinkStar.Content = new ToggleStatus(new ISubscribable[] { document.DefaultLink }).GetStatusLabel();

        // Sliders take a step and the number 200. Each value label uses a formatter delegate that
        // is created only when its field is still null, and then reused.
        page.EmphasisContentPresenter.Content = new SliderControl<int>(document.Emphasis, 10d, 200).GetSlider();
        if (minSizeCurve == null)
            minSizeCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatSizeLabel);
        page.EmphasisValue.Content = new FormattedLabel<int>(document.Emphasis, minSizeCurve).GetLabel();
        page.EmphasisValueStar.Content = new ToggleStatus(new ISubscribable[] { document.Emphasis }).GetStatusLabel();

        page.MaximumWordCountContentPresenter.Content = new SliderControl<int>(document.MaximumWordCount, 10d, 200).GetSlider();
        if (maxSizeCurve == null)
            maxSizeCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatNumber);
        page.MaximumWordCountValue.Content = new FormattedLabel<int>(document.MaximumWordCount, maxSizeCurve).GetLabel();
        page.MaximumWordCountValueStar.Content = new ToggleStatus(new ISubscribable[] { document.MaximumWordCount }).GetStatusLabel();

        page.TightnessContentPresenter.Content = new SliderControl<int>(document.Tightness, 5d, 200).GetSlider();
        if (stepCurve == null)
            stepCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatPixelLabel);
        page.TightnessValue.Content = new FormattedLabel<int>(document.Tightness, stepCurve).GetLabel();
        page.TightnessValueStar.Content = new ToggleStatus(new ISubscribable[] { document.Tightness }).GetStatusLabel();

        // GetColorVariation and the other getters are called separately for the slider, the label
        // and the status. The three controls stay in sync only if each call returns the same
        // option object.
        page.ColorVariationContentPresenter.Content = new SliderControl<int>(document.GetColorVariation(), 10d, 200).GetSlider();
        if (rangeCurve == null)
            rangeCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatDpiLabel);
        page.ColorVariationValue.Content = new FormattedLabel<int>(document.GetColorVariation(), rangeCurve).GetLabel();
        page.ColorVariationValueStar.Content = new ToggleStatus(new ISubscribable[] { document.GetColorVariation() }).GetStatusLabel();

        // Background opacity is a byte option, so its slider, label and formatter use byte types,
        // with a step of 25.
        page.BackgroundOpacityContentPresenter.Content = new SliderControl<byte>(document.GetBackgroundOpacity(), 25d, 200).GetSlider();
        if (byteCurve == null)
            byteCurve = new FormattedLabel<byte>.LabelFormatter<byte>(FormatPercentByte);
        page.BackgroundOpacityValue.Content = new FormattedLabel<byte>(document.GetBackgroundOpacity(), byteCurve).GetLabel();
        page.BackgroundOpacityValueStar.Content = new ToggleStatus(new ISubscribable[] { document.GetBackgroundOpacity() }).GetStatusLabel();

        page.DejavuContentPresenter.Content = new SliderControl<int>(document.GetDejavu(), 1d, 200).GetSlider();
        if (countCurve == null)
            countCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatPluralCount);
        page.DejavuValue.Content = new FormattedLabel<int>(document.GetDejavu(), countCurve).GetLabel();
        page.DejavuValueStar.Content = new ToggleStatus(new ISubscribable[] { document.GetDejavu() }).GetStatusLabel();

        page.HardBoundaryContentPresenter.Content = new ChoiceButtons<bool>(document.GetHardBoundary()).GetPanel();
        page.HardBoundaryStar.Content = new ToggleStatus(new ISubscribable[] { document.GetHardBoundary() }).GetStatusLabel();
        page.UseSourceColorContentPresenter.Content = new ChoiceButtons<bool>(document.GetUseSourceColor()).GetPanel();
        page.UseSourceColorStar.Content = new ToggleStatus(new ISubscribable[] { document.GetUseSourceColor() }).GetStatusLabel();
        page.UseCustomBackgroundContentPresenter.Content = new ChoiceButtons<bool>(document.GetUseCustomBackground()).GetPanel();
        page.UseCustomBackgroundStar.Content = new ToggleStatus(new ISubscribable[] { document.GetUseCustomBackground() }).GetStatusLabel();
        // The background colour has a status label but no editor here. Its editor is the
        // ColorPicker created below, which sends choices to ApplyColorSelection.
        page.ColorPickerStar.Content = new ToggleStatus(new ISubscribable[] { document.GetBackgroundColor() }).GetStatusLabel();

        page.ScatterContentPresenter.Content = new SliderControl<int>(document.GetScatter(), 10d, 200).GetSlider();
        if (offsetCurve == null)
            offsetCurve = new FormattedLabel<int>.LabelFormatter<int>(FormatUnitLabel);
        page.ScatterValue.Content = new FormattedLabel<int>(document.GetScatter(), offsetCurve).GetLabel();
        page.ScatterValueStar.Content = new ToggleStatus(new ISubscribable[] { document.GetScatter() }).GetStatusLabel();

        page.AllowReplicationContentPresenter.Content = new ChoiceButtons<bool>(document.GetAllowReplication()).GetPanel();
        page.AllowReplicationStar.Content = new ToggleStatus(new ISubscribable[] { document.GetAllowReplication() }).GetStatusLabel();
        page.ThemePreferenceContentPresenter.Content = new ChoiceButtons<PaletteStore.ColorFilter>(document.ThemePreference).GetPanel();
        page.ThemePreferenceStar.Content = new ToggleStatus(new ISubscribable[] { document.ThemePreference }).GetStatusLabel();
        page.FontPreferenceContentPresenter.Content = new ChoiceButtons<EntryRegistry.SelectionMode>(document.FontPreference).GetPanel();
        page.FontPreferenceStar.Content = new ToggleStatus(new ISubscribable[] { document.FontPreference }).GetStatusLabel();

        page.LayoutRoot.Visibility = Visibility.Visible; // cut off the black screen immediately.
        ColorPicker colorPicker = new ColorPicker();
        page.ColorPickerContentPresenter.Content = colorPicker;
        colorPicker.ColorSelected += ApplyColorSelection;
        // Changes to the custom-background option also update the zoom state.
        document.GetUseCustomBackground().AddValueChanged(new Action<object>(UpdateZoomState));

        // A query-string source prefix replaces the workspace's prefix list with this one entry.
        // An empty value throws, and a table string is added when the value does not end in '/'.
        if (pageQuery.ContainsKey(StringTable.Get(-1126969461))) {
            string prefix = pageQuery[StringTable.Get(-1126969461)];
            if (prefix == null || prefix == string.Empty)
                throw new Exception();
            if (prefix[prefix.Length - 1] != '/')
                prefix += StringTable.Get(-1127010547);
            List<string> prefixes = new List<string>();
            prefixes.Add(prefix);
            CloudWorkspace.SourcePrefixes = prefixes;
        }
        // Shape, font and palette names are stored as given, or null when absent. The angle text
        // is parsed only when present, otherwise AngleType stays null.
        pageState.shapeName = initParams.ContainsKey(StringTable.Get(-1126969443)) ? initParams[StringTable.Get(-1126969443)] : null;
        string angleText = initParams.ContainsKey(StringTable.Get(-1126969455)) ? initParams[StringTable.Get(-1126969455)] : null;
        pageState.fontName = initParams.ContainsKey(StringTable.Get(-1126969409)) ? initParams[StringTable.Get(-1126969409)] : null;
        pageState.paletteName = initParams.ContainsKey(StringTable.Get(-1126969422)) ? initParams[StringTable.Get(-1126969422)] : null;
        pageState.AngleType = null;
        if (angleText != null)
            pageState.AngleType = ClientHelpers.ParseAngleType(angleText);

        // The zoom control sits in a 200-wide bordered box at the bottom right. Its presenter
        // starts collapsed, and the preview panel is shown later through a queued UI-thread call.
        ZoomControl = new Galtevik.Visuals.RichZoom(this);
        Border zoomBorder = new Border();
        zoomBorder.Width = 200d;
        zoomBorder.VerticalAlignment = VerticalAlignment.Bottom;
        zoomBorder.HorizontalAlignment = HorizontalAlignment.Right;
        zoomBorder.Margin = new Thickness(5d, 5d, 5d, 5d);
        zoomBorder.Background = new SolidColorBrush(Color.FromArgb(255, 221, 221, 255));
        zoomBorder.Child = ZoomControl;
        zoomControlBorder = zoomBorder;
        page.RichZoomContentPresenter.Content = zoomControlBorder;
        page.RichZoomContentPresenter.Visibility = Visibility.Collapsed;
        ClientHelpers.BeginOnUiThread(new Action(ShowPreviewPanel));

        // Nine font entries are added, each a GlyphSpec that wraps only a FontFamily named by the
        // string table. One of these families is also used for the button badges above.
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969402))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969382))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1127021745))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1127020308))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969368))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969350))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969594))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969584))), false, null));
        AddFontEntry(new GlyphSpec(null, null, new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1127008057))), false, null));

        // These branches mirror the startup modes above, so at most one runs. A file name is
        // downloaded as an absolute URI and given to pageState.OnResourceRead.
        if (pageState.fileName != null) {
            WebClient fileClient = new WebClient();
            fileClient.OpenReadCompleted += new OpenReadCompletedEventHandler(pageState.OnResourceRead);
            fileClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnTemplateDownloadProgress);
            fileClient.OpenReadAsync(new Uri(pageState.fileName, UriKind.Absolute));
        }
        else if (templateName != null) {
            // A template name is URL-encoded and appended to a table base URL. Its progress goes
            // to OnUploadProgress, while the file path reports to OnTemplateDownloadProgress.
            WebClient templateClient = new WebClient();
            templateClient.OpenReadCompleted += new OpenReadCompletedEventHandler(OnTemplateLoaded);
            templateClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnUploadProgress);
            string templateUrl = StringTable.Get(-1126969537) + ClientHelpers.EncodeUrl(templateName);
            templateClient.OpenReadAsync(new Uri(templateUrl, UriKind.Absolute));
        }
        else if (pageState.StatusMessage != null) {
            // The request starts unsubmitted. It is invoked once now with null, and is also added
            // as a progress listener, so later progress notices call SubmitRequest again.
            CloudGenerationRequest request = new CloudGenerationRequest();
            request.Request = pageState;
            request.isSubmitted = false;
            Action<string> submit = new Action<string>(request.SubmitRequest);
            submit.Invoke(null);
            CloudWorkspace.ProgressTracker.Instance.AddListener(submit);
        }
        // FinishUpdate is queued rather than called, so it runs after the constructor returns and
        // after the earlier queued ShowPreviewPanel call.
        ClientHelpers.BeginOnUiThread(new Action(pageState.FinishUpdate));
    }
}
