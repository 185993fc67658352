/*
 * Handles the editor canvas and the cloud export panel. The threshold and blur sliders update the
 * backdrop effect and redraw the preview bitmap. Mouse-drag panning and wheel zoom go through
 * ZoomControl, and ToggleOverlay turns zoom mode on and off. The export handlers read the size
 * boxes, check they are in range, fit them to the canvas aspect with RedimensionSizeAspect, and
 * save markup, text or an image through a save dialog. GenerateCompiledCloudImage builds a grid of
 * up to two clickable cloud previews. The three glass mouse handlers share isPanning and
 * lastPanPoint: they are set on button down, read on move and cleared on button up.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using Galtevik.Visuals;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// The slider value is divided by 255 before it reaches the backdrop, and the label shows that
    /// fraction as a whole percent: 128 gives 100*128/255 = 50.2, which rounds to 50. The preview
    /// is then rebuilt by rendering blurBorder into the preview's WriteableBitmap. CastOrThrow
    /// throws if the image source is any other type.
    /// </summary>
    public void AddImageShapeThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        this.CommitInkStroke();
        this.activeBackdrop.SetParameter(StringTable.Get(-1126972593), e.NewValue / 255d);
        this.thresholdLabel.Text = ((int)Math.Round(100d * e.NewValue / 255d)).ToString() + StringTable.Get(-1127014412);
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(this.previewImage.Source).Render(this.blurBorder, null);
        // Without Invalidate, the pixels written by Render would not appear on screen.
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(this.previewImage.Source).Invalidate();
    }

    /// <summary>
    /// The blur radius takes the raw slider value, but the label treats 20 as 100 percent. A value
    /// of 5 shows 25, and a value above 20 shows more than 100.
    /// </summary>
    public void AddImageShapeBlurSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        this.CommitInkStroke();
        this.blurEffect.Radius = e.NewValue;
        this.blurLabel.Text = Math.Round(100d * (e.NewValue / 20d)).ToString() + StringTable.Get(-1127014412);
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(this.previewImage.Source).Render(this.blurBorder, null);
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(this.previewImage.Source).Invalidate();
    }

    public void FullScreenButton_Click(object sender, RoutedEventArgs e)
    {
        // Flips the host between full-screen and windowed each time the button is clicked.
        Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
    }

    /// <summary>
    /// Each 120 units of wheel delta scales the zoom by 1/0.8. A delta of 120 gives 0.8^-1 = 1.25
    /// (zoom in), -120 gives 0.8, and 240 gives 1.5625. Wheel input is ignored while ZoomControl is
    /// disabled.
    /// </summary>
    public void ZoomByWheelDelta(int delta)
    {
        if (this.ZoomControl.IsEnabled)
        {
            this.ZoomControl.ZoomByFactor(Math.Pow(0.8, -delta / 120d));
        }
    }

    internal void MainCanvasGlass_MouseMove(object sender, MouseEventArgs e)
    {
        // The pointer's movement since the last event is divided by the current scale, so the
        // content follows the cursor at any zoom. A 30-pixel move at scale 2 pans by 15.
        if (this.isPanning)
        {
            VisualKit.DoublePoint previous = this.lastPanPoint;
            this.lastPanPoint = (VisualKit.DoublePoint)e.GetPosition(this.mainCanvas);
            double scale = this.ZoomControl.Scale();
            this.ZoomControl.Pan((this.lastPanPoint.X - previous.X) / scale, (this.lastPanPoint.Y - previous.Y) / scale);
        }
    }

    internal void MainCanvasGlass_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        this.isPanning = false;
        // Releases the capture taken on button down, so the border stops receiving mouse events
        // once panning ends.
        FrameworkExtensions.CastOrThrow<Border>(sender).ReleaseMouseCapture();
    }

    internal void MainCanvasGlass_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.isPanning = true;
        // Capturing the mouse keeps move events arriving while the pointer leaves the border
        // during a drag.
        FrameworkExtensions.CastOrThrow<Border>(sender).CaptureMouse();
        // Sets the start point so the first move event pans only by the distance from here, not
        // from the point of an earlier drag.
        this.lastPanPoint = (VisualKit.DoublePoint)e.GetPosition(this.mainCanvas);
    }

    public void ToggleOverlay(ContentPresenter presenter, OverlayMode mode)
    {
        // Returns without change if there is no presenter or if the zoom frame does not exist yet.
        if (presenter == null || this.zoomControlBorder == null)
        {
            return;
        }
        // Toggle always flips the zoom frame. Show flips it only if it is collapsed, and Hide only
        // if it is visible, so repeated Show or Hide calls do nothing.
        bool shouldToggle = mode == OverlayMode.Toggle
            || (mode == OverlayMode.Show && this.zoomControlBorder.Visibility == Visibility.Collapsed)
            || (mode == OverlayMode.Hide && this.zoomControlBorder.Visibility == Visibility.Visible);
        if (!shouldToggle)
        {
            return;
        }
        if (this.zoomControlBorder.Visibility == Visibility.Visible)
        {
            this.zoomControlBorder.Visibility = Visibility.Collapsed;
            this.ZoomControl.Disable();
        }
        else
        {
            this.zoomControlBorder.Visibility = Visibility.Visible;
            this.ZoomControl.Enable();
            // Turning zoom mode on also clears the current item selection.
            this.SelectItem(null);
        }
        // The glass over the canvas takes the mouse for panning only while zooming is enabled.
        FrameworkExtensions.CastOrThrow<Border>(this.RootGrid.FindName("MainCanvasGlass")).Visibility = this.zoomControlBorder.Visibility;
        // The presenter's visibility is inverted from its own current value rather than copied
        // from the zoom frame.
        presenter.Visibility = presenter.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    public void MainBorder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Gives the clicked button a border of 1 and every other button under the same parent a border
    /// of 0. The export code later reads a nonzero border on the exact-size buttons as a flag, so
    /// the border thickness is the selection state.
    /// </summary>
    public void HtmlCloudOptionButton_Click(object sender, RoutedEventArgs e)
    {
        foreach (Button button in FrameworkExtensions.Descendants<Button>(FrameworkExtensions.CastOrThrow<Button>(sender).Parent))
        {
            button.BorderThickness = new Thickness(ReferenceEquals(button, sender) ? 1 : 0);
        }
    }

    /// <summary>
    /// Shrinks one dimension so that width over height matches the canvas aspect; it never grows
    /// either one, and each result is at least 1. With a canvas of 800x400 (aspect 2), a request of
    /// 1000x300 with no flags gives 1000/300 = 3.33 &gt; 2, so width becomes min(1000,
    /// round(300*2)) = 600. With both flags set, both values are returned unchanged.
    /// </summary>
    private void RedimensionSizeAspect(ref int width, ref int height, bool keepHeight, bool keepWidth)
    {
        if (keepHeight && keepWidth)
        {
            return;
        }
        double aspect = this.document.GetCanvasSize().Width / this.document.GetCanvasSize().Height;
        // keepHeight leaves height fixed and fits only width. keepWidth does the reverse.
        if (keepHeight)
        {
            width = Math.Max(1, Math.Min(width, (int)Math.Round(height * aspect)));
            return;
        }
        if (keepWidth)
        {
            height = Math.Max(1, Math.Min(height, (int)Math.Round(width / aspect)));
            return;
        }
        // With no flag set, the dimension that is too large for the aspect is the one reduced.
        if ((double)width / (double)height > aspect)
        {
            width = Math.Max(1, Math.Min(width, (int)Math.Round(height * aspect)));
            return;
        }
        height = Math.Max(1, Math.Min(height, (int)Math.Round(width / aspect)));
    }

    /// <summary>
    /// Checks input in order: busy document, unparsable width, unparsable height, then range. It
    /// stops at the first failure and shows a notice.
    /// </summary>
    public void SaveAsHtmlCloud(CloudFormat format)
    {
        ExportContext context = new ExportContext();
        context.Page = this;
        // If the document is busy, the method returns silently, before any notice is shown.
        if (this.document.IsBusy())
        {
            return;
        }
        bool isAllowUpScaleX = this.htmlWidthExactButton.BorderThickness != new Thickness(0);
        bool isAllowUpScaleY = this.htmlHeightExactButton.BorderThickness != new Thickness(0);
        if (!int.TryParse(this.htmlWidthBox.Text, out context.Width))
        {
            this.ShowNotice(StringTable.Get(-1126980187));
            return;
        }
        if (!int.TryParse(this.htmlHeightBox.Text, out context.Height))
        {
            this.ShowNotice(StringTable.Get(-1126980121));
            return;
        }
        // Both sides must be between 50 and 2400 inclusive. The check is done before aspect
        // fitting, and fitting can push one side below 50, down to a minimum of 1.
        if (context.Width < 50 || context.Width > 2400 || context.Height < 50 || context.Height > 2400)
        {
            this.ShowNotice(StringTable.Get(-1126980314));
            return;
        }
        this.RedimensionSizeAspect(ref context.Width, ref context.Height, isAllowUpScaleX, isAllowUpScaleY);
        // The notice shows the size after fitting, so it can differ from what was typed.
        this.ShowNotice(StringTable.Get(-1126980230) + context.Width + StringTable.Get(-1126980480) + context.Height);
        try
        {
            ExportWriter exportWriter = new ExportWriter();
            exportWriter.Size = context;
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                DefaultExt = StringTable.Get(-1126980458),
                Filter = StringTable.Get(-1126980438)
            };
            // If the dialog is cancelled (result null or false), no file is opened and nothing is
            // written.
            bool? nullable = saveFileDialog.ShowDialog();
            if (!nullable.HasValue || !nullable.Value)
            {
                return;
            }
            exportWriter.Output = saveFileDialog.OpenFile();
            exportWriter.writer = new StreamWriter(exportWriter.Output);
            exportWriter.writer.NewLine = StringTable.Get(-1127011719);
            // The markup is built for the fitted size before the extension is inspected. The two
            // formats differ only in the fourth boolean argument to Export.
            string html = format == CloudFormat.Html
                ? this.document.GetExporter().Export(new Pair2<int, int>(context.Width, context.Height), StringTable.Get(-1126997599), null, false, false)
                : this.document.GetExporter().Export(new Pair2<int, int>(context.Width, context.Height), StringTable.Get(-1126997599), null, true, false);
            string fileName = saveFileDialog.SafeFileName.ToLower();
            // The output kind is chosen from the lower-cased file name. The HTML flag also needs
            // the name to contain a second marker string.
            exportWriter.ExportAsText = fileName.EndsWith(StringTable.Get(-1126980410));
            exportWriter.ExportAsSvg = fileName.EndsWith(StringTable.Get(-1126966073));
            exportWriter.ExportAsXml = fileName.EndsWith(StringTable.Get(-1126980387));
            exportWriter.ExportAsPdf = fileName.EndsWith(StringTable.Get(-1126980400));
            exportWriter.ExportAsHtml = fileName.EndsWith(StringTable.Get(-1126980458)) && fileName.Contains(StringTable.Get(-1126980377));
            // If any flag is set, writing is handed to the exporter through the WriteExport
            // callback. Otherwise the markup built above is written directly, and the writer and
            // the stream are both closed here.
            if (exportWriter.ExportAsText || exportWriter.ExportAsSvg || exportWriter.ExportAsXml || exportWriter.ExportAsPdf || exportWriter.ExportAsHtml)
            {
                this.document.GetExporter().Export(new Action(exportWriter.WriteExport));
            }
            else
            {
                exportWriter.writer.Write(html);
                exportWriter.writer.Close();
                exportWriter.Output.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    public void SaveAsHtmlCloudHtmlButton_Click(object sender, RoutedEventArgs e)
    {
        this.SaveAsHtmlCloud(CloudFormat.Html);
    }

    public void SaveAsHtmlCloudTwoHtmlButton_Click(object sender, RoutedEventArgs e)
    {
        this.SaveAsHtmlCloud(CloudFormat.TwoColorHtml);
    }

    /// <summary>
    /// Uses the same busy check, parsing, range check and aspect fitting as SaveAsHtmlCloud, but
    /// saves a rendered image instead of markup.
    /// </summary>
    public void SaveAsHtmlCloudImageButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.document.IsBusy())
        {
            return;
        }
        bool isAllowUpScaleX = this.htmlWidthExactButton.BorderThickness != new Thickness(0);
        bool isAllowUpScaleY = this.htmlHeightExactButton.BorderThickness != new Thickness(0);
        int width, height;
        if (!int.TryParse(this.htmlWidthBox.Text, out width))
        {
            this.ShowNotice(StringTable.Get(-1126980187));
            return;
        }
        if (!int.TryParse(this.htmlHeightBox.Text, out height))
        {
            this.ShowNotice(StringTable.Get(-1126980121));
            return;
        }
        if (width < 50 || width > 2400 || height < 50 || height > 2400)
        {
            this.ShowNotice(StringTable.Get(-1126980314));
            return;
        }
        this.RedimensionSizeAspect(ref width, ref height, isAllowUpScaleX, isAllowUpScaleY);
        this.ShowNotice(StringTable.Get(-1126980230) + width + StringTable.Get(-1126980480) + height);

        // The layout is rendered before the dialog opens, so it is computed even if the user then
        // cancels.
        ArraySlice previewData = this.document.CreateLayout(new Pair2<int, int>(width, height), false, null, null, false, true).GetFirst();
        try
        {
            ExportSaver saver = new ExportSaver();
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                DefaultExt = ".jpg",
                Filter = "Image (JPEG)|*.jpg"
            };
            bool? nullable = saveFileDialog.ShowDialog();
            if (!nullable.HasValue || !nullable.Value)
            {
                return;
            }
            saver.Stream = saveFileDialog.OpenFile();
            // The stream is saved as PNG when the name ends with the matching extension string.
            // Any other name gets JPEG at quality 80. The two paths pass different saver
            // callbacks.
            if (saveFileDialog.SafeFileName.ToLower().EndsWith(StringTable.Get(-1127009749)))
            {
                this.document.SavePng(previewData, saver.Stream, new Action<bool>(saver.CloseStreamOnSuccess), true);
            }
            else
            {
                this.document.SaveJpeg(80, previewData, saver.Stream, new Action<bool>(saver.CloseStreamOnError), true);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Puts one of two prefixes in front of the image string, chosen by the background. Any color
    /// other than pure black or pure white throws.
    /// </summary>
    private string GenerateCloud(string img, Color backColor)
    {
        string imgCode;
        if (backColor == Colors.Black)
            imgCode = StringTable.Get(-1126980591) + img;
        else if (backColor == Colors.White)
            imgCode = StringTable.Get(-1126978764) + img;
        else
            throw new Exception();

        return imgCode;
    }

    /// <summary>
    /// Each image is sized to 200x200 and added at the canvas origin without positioning, so all of
    /// them overlap. The last image added is drawn on top. The array must not hold nulls.
    /// </summary>
    public Canvas GetCanvas(Image[] imgs)
    {
        var ret = new Canvas();
        foreach (var i in imgs)
        {
            i.SetValue(FrameworkElement.WidthProperty, 200.0);
            i.SetValue(FrameworkElement.HeightProperty, 200.0);
            (ret.Children).Add(i);
        }
        return ret;
    }

    /// <summary>
    /// Builds the cloud-link grid and returns it. The grid is also stored on the document
    /// controller when there is one.
    /// </summary>
    public UIElement GenerateCompiledCloudImage()
    {
        LinkPanelUpdater linkPanel = new LinkPanelUpdater();
        linkPanel.Page = this;
        VisualKit.ArgbColor clrBack = this.document.GetBackgroundColor();
        linkPanel.isBusy = false;
        int leftColumn = 0, rightColumn = 1;
        // Preview height is fixed at 150 and width follows the canvas aspect: an 800x400 canvas
        // gives round(150*2) = 300.
        int width = (int)Math.Round(150d * this.document.GetCanvasSize().Width / this.document.GetCanvasSize().Height);
        bool isWhiteBack = clrBack == VisualKit.ArgbColor.White;
        // The own-background preview exists only for a non-white background, and the white preview
        // exists only when the background is not dark. The method throws if neither preview
        // applies.
        bool hasOwnVersion = !isWhiteBack;
        bool hasWhiteVersion = !ClientHelpers.IsDarkColor((Color)clrBack);
        if (!hasOwnVersion && !hasWhiteVersion)
        {
            throw new Exception();
        }

        ArraySlice pdWhite = hasWhiteVersion
            ? this.document.CreateLayout(new Pair2<int, int>(width, 150), false, default(AngleSetting), VisualKit.ArgbColor.White, true, false).GetFirst()
            : null;
        ArraySlice pdBack = hasOwnVersion
            ? (isWhiteBack ? pdWhite : this.document.CreateLayout(new Pair2<int, int>(width, 150), false, default(AngleSetting), clrBack, false, false).GetFirst())
            : null;

        ResourceLoader pFactory = new ResourceLoader();
        // Each available preview is made in four rotations (0, 90, 180 and 270). Variables for a
        // missing preview stay null and are only used inside matching flag checks.
        var Back_0 = hasOwnVersion ? pFactory.CreateImage(pdBack) : null;
        var Back_90 = hasOwnVersion ? pFactory.CreateImageRotated90(pdBack) : null;
        var Back_180 = hasOwnVersion ? pFactory.CreateImageRotated180(pdBack) : null;
        var Back_270 = hasOwnVersion ? pFactory.CreateImageRotated270(pdBack) : null;
        var White_0 = hasWhiteVersion ? pFactory.CreateImage(pdWhite) : null;
        var White_90 = hasWhiteVersion ? pFactory.CreateImageRotated90(pdWhite) : null;
        var White_180 = hasWhiteVersion ? pFactory.CreateImageRotated180(pdWhite) : null;
        var White_270 = hasWhiteVersion ? pFactory.CreateImageRotated270(pdWhite) : null;

        linkPanel.StatusText = new TextBlock()
        {
            Text = string.Empty,
            Style = (Style)Application.Current.Resources["CloudTextBlockStyle"],
            HorizontalAlignment = HorizontalAlignment.Left,
            Foreground = new SolidColorBrush(Colors.Red),
            Margin = new Thickness(5)
        };
        // Each link provider supplies the URI for one button: MessageChannel for the
        // own-background button and SecondaryChannel for the white one.
        linkPanel.MessageChannel = new LinkProvider(false);
        linkPanel.SecondaryChannel = new LinkProvider(false);
        linkPanel.ShareLink = null;
        linkPanel.EmbedLink = null;

        if (hasOwnVersion)
        {
            var ownStack = GetCanvas(new Image[] { Back_0, Back_270, Back_90, Back_180 });
            // The own-background stack starts its round of turns half-way, while the white stack
            // below starts at 0.
            pFactory.ApplyOpacity(ownStack, 0.5);
            Canvas c = new Canvas();
            c.Width = 200;
            c.Height = 200;
            // Clipping to the 200-pixel square keeps rotated images from drawing outside the
            // button.
            c.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, 200, 200) };
            Canvas c1 = FrameworkExtensions.AddChildren(c, new FrameworkElement[] { ownStack });

            var ownButton = new HyperlinkButton()
                     {
                         HorizontalAlignment = HorizontalAlignment.Center,
                         Style = (Style)Application.Current.Resources["CloudButtonStyle"],
                         Content = c1,
                         Margin = new Thickness(5),
                         TargetName = "_blank",
                         NavigateUri = linkPanel.MessageChannel.GetChannelUri()
                     };
            // The own-background button goes in the right column of row 1. Its click calls
            // OnShareClicked, and TargetName "_blank" opens its URI in a new window.
            linkPanel.ShareLink = FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(ownButton, Grid.ColumnProperty, rightColumn), Grid.RowProperty, 1);
            linkPanel.ShareLink.Click += new RoutedEventHandler(linkPanel.OnShareClicked);
        }

        if (hasWhiteVersion)
        {
            LinkButtonClickHandler clickHandler = new LinkButtonClickHandler();
            clickHandler.Owner = linkPanel;
            var whiteStack = GetCanvas(new Image[] { White_0, White_270, White_90, White_180 });
            pFactory.ApplyOpacity(whiteStack, 0d);
            Canvas d = new Canvas();
            d.Width = 200;
            d.Height = 200;
            d.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, 200, 200) };
            Canvas d1 = FrameworkExtensions.AddChildren(d, new FrameworkElement[] { whiteStack });

            var whiteButton = new HyperlinkButton()
                     {
                         HorizontalAlignment = HorizontalAlignment.Center,
                         Style = (Style)Application.Current.Resources["CloudButtonStyle"],
                         Content = d1,
                         Margin = new Thickness(5),
                         TargetName = "_blank",
                         NavigateUri = linkPanel.SecondaryChannel.GetChannelUri()
                     };
            // The white-background button goes in the left column of row 1. Its click passes
            // through LinkButtonClickHandler, which forwards the button to RequestShareLink.
            linkPanel.EmbedLink = FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(whiteButton, Grid.ColumnProperty, leftColumn), Grid.RowProperty, 1);
            clickHandler.OnClick = new Action<HyperlinkButton>(linkPanel.RequestShareLink);
            linkPanel.EmbedLink.Click += new RoutedEventHandler(clickHandler.HandleClick);
        }

        // Two auto-sized columns and four auto-sized rows. Row 0 holds the heading spanning both
        // columns, row 1 the buttons, row 2 the captions and row 3 the notes.
        var parent1 = new Grid();
        parent1.HorizontalAlignment = HorizontalAlignment.Center;
        parent1.Margin = new Thickness(0, 0, 0, 5);
        Grid parent = parent1;
        parent.ColumnDefinitions.Add(
            new ColumnDefinition()
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
        parent.ColumnDefinitions.Add(
            new ColumnDefinition()
            {
                Width = new GridLength(1.0, GridUnitType.Auto)
            });
        parent.RowDefinitions.Add(
            new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
        parent.RowDefinitions.Add(
            new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
        parent.RowDefinitions.Add(
            new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
        parent.RowDefinitions.Add(
            new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });

        var parent1_ = new StackPanel();
            parent1_.Orientation = Orientation.Horizontal;
                parent1_.HorizontalAlignment = HorizontalAlignment.Left;
                parent1_.Margin = new Thickness(5);
        StackPanel parent2 = parent1_;
            (parent2.Children).Add(new TextBlock()
                             {
                                 Text = "Click to open the cloud",
                                 Style =
                                     (Style) Application.Current.Resources["CloudTextBlockStyle"],
                                     HorizontalAlignment = HorizontalAlignment.Left,
                                     Margin = new Thickness(5)
                             });

            (parent2.Children).Add(linkPanel.StatusText);
            (parent.Children).Add(FrameworkExtensions.WithProperty(parent2, Grid.ColumnSpanProperty, 2));

        if (hasOwnVersion)
        {
            (parent.Children).Add(linkPanel.ShareLink);
            (parent.Children).Add(
                FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(
                new TextBlock()
                {
                    Text = "Click to copy the cloud (pure image)",
                    Style = (Style)Application.Current.Resources["CloudTextBlockStyle"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(2)
                }, Grid.ColumnProperty, rightColumn), Grid.RowProperty, 2));
            (parent.Children).Add(
                FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(
                new TextBlock()
                {
                    Text = isWhiteBack ? "This version is for sites that have white background." : string.Empty,
                    Style = (Style)Application.Current.Resources["CloudTextBlockStyle"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(2)
                }, Grid.ColumnProperty, rightColumn), Grid.RowProperty, 3));
        }

        // The note in row 3 gets its text only when both previews exist; otherwise the row stays
        // empty.
        if (hasWhiteVersion)
        {
            (parent.Children).Add(linkPanel.EmbedLink);
            (parent.Children).Add(
                FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(
                new TextBlock()
                {
                    Text = StringTable.Get(-1126979111),
                    Style = (Style)Application.Current.Resources["CloudTextBlockStyle"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(2)
                }, Grid.ColumnProperty, leftColumn), Grid.RowProperty, 2));
            (parent.Children).Add(
                FrameworkExtensions.WithProperty(FrameworkExtensions.WithProperty(
                new TextBlock()
                {
                    Text = hasOwnVersion && hasWhiteVersion ? StringTable.Get(-1126979097) : string.Empty,
                    Style = (Style)Application.Current.Resources["CloudTextBlockStyle"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(2)
                }, Grid.ColumnProperty, leftColumn), Grid.RowProperty, 3));
        }

        // When the document has a controller, the panel is also stored there as CloudPanel.
        if (this.document.GetController() != null)
        {
            this.document.GetController().CloudPanel = parent;
        }

        return parent;
    }

    /// <summary>
    /// Shows the menu border in the detail panel, then builds a new cloud grid with new link
    /// providers on every click.
    /// </summary>
    public void ZazzleProcessButton_Click(object sender, RoutedEventArgs e)
    {
        this.SetDetailPanel(this.zazzleMenu.GetBorder());
        this.zazzleMenuContent.Child = GenerateCompiledCloudImage();
    }
}
