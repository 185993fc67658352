/*
 * Builds the editor page's tool controls and per-group rows, refreshes its summary presenters, and
 * loads a bitmap as the working image. Elements are linked through Tag properties: each row
 * StackPanel's Tag is its action button, that button's Tag is the EntryGroup, and the row's toggle
 * button's Tag is the same action button. ApplyFont calls BuildToolLayout before inserting each
 * row, keeps fontStack sorted by CompareItems, and ApplyToggle follows the Tag chain back to the
 * group's single GlyphSpec. Reset rebuilds a presenter only when the value cached in its Tag
 * differs. LoadImageShape flattens alpha onto white, derives a default threshold from mean
 * luminance, scales the image, and clears the ink and undo state tied to the previous image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// With no group, the panel holds the default text above a LoadingIndicator, so a_defaultText
    /// is required then. With a group, it holds the group's own view and a tooltip of its joined
    /// names. outerPanel and panel are the same object.
    /// </summary>
    StackPanel BuildLabelPanel(EntryGroup a_font, string a_defaultText)
    {
        StackPanel outerPanel = new StackPanel();
        outerPanel.Orientation = Orientation.Vertical;
        outerPanel.HorizontalAlignment = HorizontalAlignment.Left;
        StackPanel panel = outerPanel;

        if (a_font == null)
        {
            if (a_defaultText == null)
                throw new Exception();
            TextBlock t = new TextBlock();
            t.Text = a_defaultText;
            t.FontSize = 14;
            t.Padding = new Thickness(3, 0, 3, 0);

            panel.Children.Add(t);
            panel.Children.Add(new LoadingIndicator());

        }
        else
        {
            panel.SetValue(ToolTipService.ToolTipProperty, a_font.GetJoinedNames());
            panel.Children.Add(a_font.BuildView());
        }

        return panel;
    }

    Button BuildActionButton(EntryGroup a_font, string a_defaultText, Action<EntryGroup> a_handle)
    {
        // The click handler reads the group back from the sender's Tag instead of capturing
        // a_font, so whatever Tag holds at click time is what a_handle receives. The `as` casts
        // pass null when Tag is not an EntryGroup, as with the null-group buttons BuildToolLayout
        // makes.
        Action<EntryGroup> onclick = a_handle;
        Button button = new Button();
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        // The style key depends only on whether a group is present; BuildEntryButton picks its
        // style the same way.
        button.Style = (Style)Application.Current.Resources[a_font == null ? StringTable.Get(-1127008098) : StringTable.Get(-1126966247)];
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.Tag = a_font;
        button.Content = BuildLabelPanel(a_font, a_defaultText);
        button.Click += (object _sender, RoutedEventArgs _args) =>
        {
            onclick((_sender as Button).Tag as EntryGroup);
        };
        return button;
    }

    public StackPanel CreateSelectionPanel()
    {
        foreach (EntryGroup fd in EntryRegistry.GetInstance().Groups)
        {
            if (fd.IsSingle())
            {
                GlyphSpec entry = fd.GetEntryAt(0);
                Button b = new Button();
                b.HorizontalAlignment = HorizontalAlignment.Stretch;
                b.Style = (Style)Application.Current.Resources[StringTable.Get(-1126966247)];
                b.HorizontalContentAlignment = HorizontalAlignment.Left;
                b.Tag = entry;
                b.Content = BuildLabelPanel(fd, null);
            }
        }
        throw new System.Exception(StringTable.Get(-1126966240));
    }

    /// <summary>
    /// Names starting with '&lt;' sort after all other names, and names within each of the two
    /// classes compare ordinally. For example, "B" against "&lt;x&gt;" returns -1, so "B" comes
    /// first, while "&lt;a&gt;" against "&lt;b&gt;" is an ordinal compare. An empty name throws
    /// IndexOutOfRangeException on the [0] index.
    /// </summary>
    private static int CompareItems(EntryGroup x, EntryGroup y)
    {
        string x_FontDirectory = x.GetName();
        string y_FontDirectory = y.GetName();
        if (x_FontDirectory[0] == '<')
        {
            if (y_FontDirectory[0] == '<')
                return String.CompareOrdinal(x_FontDirectory, y_FontDirectory);

            return 1;
        }
        if (y_FontDirectory[0] == '<')
            return -1;

        return String.CompareOrdinal(x_FontDirectory, y_FontDirectory);
    }

    Button BuildModeButton(ToggleMode a_which)
    {
        // ButtonContext carries the mode and this page, and the Click handler is
        // context.UpdateButtonStates, so each mode button keeps its own context.
        ButtonContext context = new ButtonContext();
        context.Mode = a_which;
        context.Page = this;

        // Toggle gets one label, and every other mode, including Show, gets the other.
        string buttonString = (context.Mode == ToggleMode.Toggle) ? StringTable.Get(-1126966147) : StringTable.Get(-1126966185);
        Button button = new Button();
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008098)];
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        button.VerticalAlignment = VerticalAlignment.Center;
        TextBlock t = new TextBlock();
        t.Text = buttonString;
        t.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008002)];

        button.Content = t;
        button.Margin = new Thickness(4);
        button.Click += context.UpdateButtonStates;
        button.Margin = new Thickness(2);
        button.SetValue(Grid.ColumnProperty, 0);
        return button;
    }


    public void BuildToolLayout()
    {
        // This guard means the layout is built only while fontStack has no rows. The first
        // ApplyFont call builds it, and later calls return here.
        if (fontStack.Children.Count != 0)
            return;

        Grid outerGrid = new Grid();
        outerGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
        // Three columns: Auto for the mode buttons in column 0, Star for the empty middle column
        // that takes the spare width, and Auto for the bulk buttons in column 2.
        outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
        outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

        Button toggleModeButton, showModeButton;
        toggleModeButton = BuildModeButton(ToggleMode.Toggle);
        showModeButton = BuildModeButton(ToggleMode.Show);

        StackPanel modeContainer = new StackPanel()
        {
            Orientation = Orientation.Vertical
        };
        // The inner call adds toggleModeButton first and the outer one adds showModeButton, so
        // Toggle sits above Show.
        FrameworkExtensions.AddChildren<StackPanel>(
            FrameworkExtensions.AddChildren<StackPanel>(modeContainer, new FrameworkElement[] { toggleModeButton }),
            new FrameworkElement[] { showModeButton });
        modeContainer.Margin = new Thickness(2);
        modeContainer.SetValue(Grid.ColumnProperty, 0);
        outerGrid.Children.Add(modeContainer);

        // Both bulk buttons pass a null group, so their labels show the default text with a
        // LoadingIndicator, and their handlers receive null when clicked.
        Button acceptAllButton = BuildActionButton(null, StringTable.Get(-1126980722), new Action<EntryGroup>(RequestRefresh));
        acceptAllButton.VerticalAlignment = VerticalAlignment.Center;
        acceptAllButton.Margin = new Thickness(5);

        Button declineAllButton = BuildActionButton(null, StringTable.Get(-1126980710), new Action<EntryGroup>(ToggleVisibilityAll));
        declineAllButton.VerticalAlignment = VerticalAlignment.Center;
        declineAllButton.Margin = new Thickness(5);

        StackPanel acceptDeclineContainer = new StackPanel()
        {
            Orientation = Orientation.Vertical
        };
        // declineAllButton is added first, so it appears above acceptAllButton.
        FrameworkExtensions.AddChildren<StackPanel>(
            FrameworkExtensions.AddChildren<StackPanel>(acceptDeclineContainer, new FrameworkElement[] { declineAllButton }),
            new FrameworkElement[] { acceptAllButton });
        acceptDeclineContainer.VerticalAlignment = VerticalAlignment.Stretch;
        acceptDeclineContainer.SetValue(Grid.ColumnProperty, 2);
        outerGrid.Children.Add(acceptDeclineContainer);

        fontAddButtonGrid.Children.Add(outerGrid);
    }

    public void ApplyFont(EntryGroup a_font)
    {
        // A null group is rejected before any layout work.
        if (a_font == null)
            throw new Exception(StringTable.Get(-1126980704));

        BuildToolLayout();

        // The action button's Tag is a_font; the insertion loop below and GetEntryOf both read the
        // group from it.
        Button button = BuildActionButton(a_font, null, new Action<EntryGroup>(ApplyFontGroup));
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.HorizontalContentAlignment = HorizontalAlignment.Left;

        Button toggleButton = new Button();
        Border toggleBorder = new Border();
        toggleBorder.BorderBrush = new SolidColorBrush(Colors.Black);
        toggleBorder.BorderThickness = new Thickness(1);
        TextBlock toggleText = new TextBlock();
        toggleText.Text = StringTable.Get(-1127008049);
        toggleText.FontFamily = new FontFamily(StringTable.Get(-1127008057));
        toggleText.Padding = new Thickness(2, 0, 2, 0);
        toggleBorder.Child = toggleText;
        toggleButton.Content = toggleBorder;
        toggleButton.VerticalAlignment = VerticalAlignment.Center;
        toggleButton.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008039)];
        toggleButton.Padding = new Thickness(0);
        toggleButton.Margin = new Thickness(0);
        // ApplyToggle receives this toggle button and reaches the action button through this Tag,
        // then the group through that button's Tag.
        toggleButton.Tag = button;
        toggleButton.Click += (object _sender, RoutedEventArgs _args) =>
        {
            ApplyToggle(FrameworkExtensions.CastOrThrow<Button>(_sender), ToggleMode.Toggle);
        };

        StackPanel panel = new StackPanel()
        {
            Orientation = Orientation.Horizontal
        };
        // The insertion loop reads each row's action button from this Tag, so every child of
        // fontStack must be a StackPanel tagged this way or CastOrThrow throws.
        panel.Tag = button;
        FrameworkExtensions.AddChildren<StackPanel>(
            FrameworkExtensions.AddChildren<StackPanel>(panel, new FrameworkElement[] { toggleButton }),
            new FrameworkElement[] { button });

        // i tracks the insert position, and Int32.MaxValue marks that the row was inserted. For
        // example, with rows "A" and "C", inserting "B" compares above "A" (i becomes 1) and at or
        // below "C", so it goes in at 1. Inserting "D" ends the loop with i at 2 and appends.
        // Because the test is <= 0, an equal name goes before the existing row.
        Int32 i = 0;

        foreach (UIElement child in fontStack.Children)
        {
            Button childButton = FrameworkExtensions.CastOrThrow<Button>(FrameworkExtensions.CastOrThrow<StackPanel>(child).Tag);
            if (CompareItems(a_font, FrameworkExtensions.CastOrThrow<EntryGroup>(childButton.Tag)) <= 0)
            {
                fontStack.Children.Insert(i, panel);
                i = Int32.MaxValue;
                break;
            }
            ++i;
        }


        if (i != Int32.MaxValue)
            fontStack.Children.Add(panel);
    }

    /// <summary>
    /// The argument must be a row's toggle button, whose Tag is the action button whose Tag is the
    /// EntryGroup. Only single-entry groups are accepted, and any other count throws.
    /// </summary>
    public static GlyphSpec GetEntryOf(Button a_button)
    {
        Button button = FrameworkExtensions.CastOrThrow<Button>(a_button.Tag);
        EntryGroup font = FrameworkExtensions.CastOrThrow<EntryGroup>(button.Tag);

        if (font.GetCount() != 1)
            throw new Exception();

        return font.GetEntryAt(0);
    }

    private void ApplyToggle(Button a_button, ToggleMode a_which)
    {

        GlyphSpec font = GetEntryOf(FrameworkExtensions.CastOrThrow<Button>(a_button));

        // Toggle flips visibility, while Show and Hide force it. A mode outside these cases leaves
        // isVisible as it was but still re-applies the opacity below.
        switch (a_which)
        {
            case ToggleMode.Toggle:
                font.isVisible = !font.isVisible;
                break;
            case ToggleMode.Show:
                font.isVisible = true;
                break;
            case ToggleMode.Hide:
                font.isVisible = false;
                break;
        }

        Button button = FrameworkExtensions.CastOrThrow<Button>(a_button.Tag);
        // A hidden entry's action button is dimmed to 0.1 opacity rather than removed.
        button.Opacity = (font.isVisible) ? 1 : 0.1;
    }

    public void Reset()
    {
        // Each presenter below caches the source it last displayed in its Tag. A Tag starts out
        // null, so the first call builds every presenter whose source is non-null.
        summaryStack.Opacity = 1;

        string sourceLabel = document.GetCurrentShape().GetSourceLabel();

        // The (object) cast makes this a reference comparison, so a different shape instance
        // rebuilds the panel even if it is equal in value.
        if (shapeContentPresenter.Tag != (object)document.GetCurrentShape())
        {
            shapeContentPresenter.Tag = document.GetCurrentShape();
            // Passing false for a_isFirstPanel gives a 20-pixel thumbnail plus the title text with
            // the source label.
            shapeContentPresenter.Content = BuildEntryPanel(document.GetCurrentShape(), null, false, false, sourceLabel);
        }

        String angleLabel = FrameworkExtensions.ToLabel(document.GetAngleType());
        // Casting Tag to String selects the string != operator, so this compares text by value,
        // not by reference.
        if ((String)orientationContentPresenter.Tag != angleLabel)
        {
            orientationContentPresenter.Tag = angleLabel;
            ContentPresenter c = orientationContentPresenter;
            TextBlock t = new TextBlock();
            t.Text = angleLabel + StringTable.Get(-1126980649);
            t.FontSize = 12;
            t.VerticalAlignment = VerticalAlignment.Center;
            c.Content = t;
        }


        if (fontPresenter.Tag != (object)EntryRegistry.GetInstance().ActiveGroup)
        {
            fontPresenter.Tag = EntryRegistry.GetInstance().ActiveGroup;

            fontPresenter.Content = BuildLabelPanel(EntryRegistry.GetInstance().ActiveGroup, null);
        }

        if (themeContentPresenter.Tag != (object)document.GetPalette())
        {
            themeContentPresenter.Tag = document.GetPalette();
            themeContentPresenter.Content = CreateLayoutPanel(document.GetPalette(), true);
        }
    }

    /// <summary>
    /// This works on panels built by BuildEntryPanel: it needs exactly one Border found in the
    /// panel, holding the Pair2 of images in its Tag. forward shows the second image, which was
    /// rendered with true, and otherwise shows the first. Each missing piece throws.
    /// </summary>
    void SwitchPreview(StackPanel panel, bool forward)
    {
        if (panel == null)
            throw new Exception();

        Border child = FrameworkExtensions.FindSingle<Border>(panel);
        if (child == null)
            throw new Exception();

        if (!(child.Tag is Pair2<Image, Image>))
            throw new Exception();

        Pair2<Image, Image> imagePair = (Pair2<Image, Image>)(child.Tag);
        if (forward)
        {
            child.Child = imagePair.GetSecond();
        }
        else
        {
            child.Child = imagePair.GetFirst();
        }
    }


    StackPanel BuildEntryPanel(SvgPath a_font, string a_defaultText, bool a_isImage, bool a_isFirstPanel, string a_sourceLabel)
    {

        StackPanel panel = new StackPanel()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 2, 0, 2)
        };

        if (a_font != null)
        {
            // The first panel renders at 60×60 with no text, and other panels render at 20×20 next
            // to the text. Both renders are kept in the Border's Tag for SwitchPreview.
            int imageSizes = a_isFirstPanel ? 60 : 20;
            Image image = a_font.RenderImage(imageSizes, imageSizes, false);
            Image image2 = a_font.RenderImage(imageSizes, imageSizes, true);
            Border border = new Border();
            border.BorderThickness = new Thickness(1);
            border.BorderBrush = new SolidColorBrush(Colors.Black);
            Border childBorder = border;
            childBorder.Child = image;
            childBorder.Margin = new Thickness(3, 0, 3, 0);
            childBorder.Tag = new Pair2<Image, Image>(image, image2);
            panel.Children.Add(childBorder);
        }


        TextBlock containerText = null;
        // Text appears when there is no shape or for a panel that is not first. With a null shape,
        // a_defaultText must be non-null, or a_font.Title is read on null.
        if (a_font == null || !a_isFirstPanel)
        {
            string processedString = a_defaultText != null ? a_defaultText : a_font.Title;
            if (a_sourceLabel != null)
                processedString = processedString + StringTable.Get(-1126997448) + a_sourceLabel + StringTable.Get(-1126997455);


            TextBlock text = new TextBlock();
            text.Text = processedString;
            text.Style = (Style)Application.Current.Resources[StringTable.Get(-1127008002)];
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Padding = new Thickness(3, 0, 3, 0);
            containerText = text;



            containerText.Arrange(new Rect());
        }

        if (containerText != null)
        {
            // Image entries stack the text above a LoadingIndicator, the same arrangement
            // BuildLabelPanel uses for null groups.
            if (a_isImage)
            {

                StackPanel columns = new StackPanel();
                columns.Orientation = Orientation.Vertical;
                Panel colPanel = columns;
                colPanel.Children.Add(containerText);
                colPanel.Children.Add(new LoadingIndicator());

                panel.Children.Add(colPanel);
            }
            else
            {
                panel.Children.Add(containerText);
            }
        }

        return panel;

    }

    Button BuildEntryButton(SvgPath a_font, string a_defaultText, bool a_isImage, Action<SvgPath> a_handle)
    {
        Action<SvgPath> onclick = a_handle;
        Button button = new Button();
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.Style = (Style)Application.Current.Resources[a_font == null ? StringTable.Get(-1127008098) : StringTable.Get(-1126966247)];
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.Tag = a_font;


        button.SetValue(ToolTipService.ToolTipProperty, a_defaultText);

        StackPanel mouseOverContent = BuildEntryPanel(a_font, a_defaultText, a_isImage, true, null);

        button.Content = mouseOverContent;

        button.Click += (object _sender, RoutedEventArgs _args) =>
        {
            // As in BuildActionButton, the handler receives the sender's current Tag, and it is
            // null if that Tag is not an SvgPath.
            onclick(((_sender as Button).Tag as SvgPath));
        };
        if (a_font != null)
        {
            button.SetValue(ToolTipService.ToolTipProperty, a_font.Title);

            button.Margin = new Thickness(0);
        }
        return button;
    }

    public void LoadImageShape(Stream gifStream, String name, int? contrast, int? scale, bool completionPing, Action<bool, string> handleGif)
    {
        LoadContext context = new LoadContext();
        context.OnRestored = handleGif;
        context.Page = this;

        // When decoding fails, the callback gets false with a message and nothing on the page
        // changes.
        VisualKit.BitmapCanvas decoder = CloudWorkspace.LoadBitmapImage(gifStream);
        if (decoder == null)
        {
            if (handleGif != null)
                handleGif(false, StringTable.Get(-1126980638));

            return;
        }

        int[] histogram = new int[256];

        // Pixels are packed ARGB ints, unpacked from the low byte upward: blue, green, red, alpha.
        for (int i = decoder.GetWidth() * decoder.GetHeight() - 1; i >= 0; --i)
        {
            int pixel = decoder.Buffer.Pixels[i];
            int blue = pixel & 255;
            pixel >>= 8;
            int green = pixel & 255;
            pixel >>= 8;
            int red = pixel & 255;
            pixel >>= 8;
            int alpha = pixel & 255;

            // put on white, which also fixes any premultiplied alpha issues
            if (alpha < 255)
            {
                // Compositing over white gives channel = a·c + (1−a)·255. For example, alpha 128
                // with red 0 gives degree ≈ 0.502 and red = round(0.498·255) = 127. Alpha 0 gives
                // pure white, with luminance 255.
                double degree = ((double)alpha) / 255.0;
                double inverse = 1.0 - degree;
                red = Math.Max(0, Math.Min(255, (int)Math.Round(degree * red + inverse * 255)));
                green = Math.Max(0, Math.Min(255, (int)Math.Round(degree * green + inverse * 255)));
                blue = Math.Max(0, Math.Min(255, (int)Math.Round(degree * blue + inverse * 255)));
                pixel = unchecked((Int32)(((UInt32)0xFF) << 24) | (red << 16) | (green << 8) | blue);
                decoder.Buffer.Pixels[i] = pixel;
            }

            // The weights 30, 59 and 11 sum to 100, so luminance stays within 0–255 and indexes
            // the 256-bin histogram.
            int luminance = (30 * red + 59 * green + 11 * blue) / 100;
            ++histogram[luminance];
        }
        long count = 0;
        for (int i = 0; i < 256; ++i)
        {
            count += ((long)histogram[i]) * ((long)i);
        }
        // This is the mean luminance, clamped to 10–245. For example, an image half black and half
        // white gives 127. An image with zero pixels makes this integer division throw.
        int defaultContrast = (int)(count / (decoder.GetWidth() * decoder.GetHeight()));
        defaultContrast = Math.Max(10, Math.Min(defaultContrast, 245));

        // The viewer size comes from inkPresenter's grandparent, and both parents must be
        // FrameworkElements.
        FrameworkElement historyScrollViewer = FrameworkExtensions.CastOrThrow<FrameworkElement>(FrameworkExtensions.CastOrThrow<FrameworkElement>(inkPresenter.Parent).Parent);
        Size frameworkSize = new Size(historyScrollViewer.Width, historyScrollViewer.Height);

        VisualKit.BitmapCanvas resultDecoder = decoder;
        // The scale aims at about 100,000 pixels and is then capped so the image fits the viewer.
        // For example, 1000×400 (400,000 pixels) gives sqrt(0.25) = 0.5, or 500×200 if the viewer
        // is at least that large. Small images can be scaled up. Each side is floored and kept at
        // least 1.
        double scale_coefficient = Math.Sqrt(100000.0 / (decoder.GetWidth() * decoder.GetHeight()));
        scale_coefficient = Math.Min(scale_coefficient, Math.Min(frameworkSize.Width / decoder.GetWidth(), frameworkSize.Height / decoder.GetHeight()));
        Int32 finalX = Math.Max(1, (int)Math.Floor(decoder.GetWidth() * scale_coefficient));
        Int32 finalY = Math.Max(1, (int)Math.Floor(decoder.GetHeight() * scale_coefficient));
        decoder = new VisualKit.BitmapCanvas(finalX, finalY);


        double scaleX = (double)finalX / (double)resultDecoder.GetWidth();
        double scaleY = (double)finalY / (double)resultDecoder.GetHeight();
        // The original is drawn through a ScaleTransform into the new canvas. decoder now refers
        // to the scaled canvas, while resultDecoder still holds the original.
        decoder.Bitmap.Render(new Image() { Source = resultDecoder.Bitmap }, new ScaleTransform() { ScaleX = scaleX, ScaleY = scaleY });
        decoder.Invalidate();

        WriteableBitmap image = decoder.Bitmap;
        baseImage.Source = image;
        showOriginalImage.Source = image;

        // scale is a percent of the maximum blur of 20 and defaults to 10. contrast is a percent
        // of 255, so 50 gives 127, and it defaults to the mean luminance. ApplySliderValues is
        // queued on the UI thread to run after this method.
        context.BlurValue = scale.HasValue ? (int)(20 * (scale.Value / 100.0)) : 10;
        context.ThresholdValue = contrast.HasValue ? (int)(255 * (contrast.Value / 100.0)) : defaultContrast;
        SelectItem(addImageShapeMenu.GetBorder());
        ClientHelpers.BeginOnUiThread(new Action(context.ApplySliderValues));


        // The preview starts as a blank canvas of the scaled size with blurBorder rendered into
        // it, and the name is kept in its Tag.
        previewImage.Source = new VisualKit.BitmapCanvas(finalX, finalY).Bitmap;
        previewImage.Tag = name;
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(previewImage.Source).Render(blurBorder, null);
        FrameworkExtensions.CastOrThrow<WriteableBitmap>(previewImage.Source).Invalidate();

        // The commit image starts with every pixel at 0, which is transparent in ARGB.
        commitImage.Source = new VisualKit.BitmapCanvas(finalX, finalY).Bitmap;
        WriteableBitmap unscaledIn = FrameworkExtensions.CastOrThrow<WriteableBitmap>(commitImage.Source);
        for (int i = unscaledIn.Pixels.Length - 1; i >= 0; --i)
            unscaledIn.Pixels[i] = 0;
        unscaledIn.Invalidate();

        // The ink surface, its clip and inkBuffer all match the scaled size. Strokes, undo and
        // redo are cleared so no history refers to the previous image.
        inkPresenter.Width = decoder.GetWidth();
        inkPresenter.Height = decoder.GetHeight();
        inkPresenter.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, finalX, finalY) };
        inkBuffer = new VisualKit.BitmapCanvas(decoder.GetWidth(), decoder.GetHeight());

        inkPresenter.Strokes.Clear();
        undoStack.Clear();
        redoStack.Clear();

        // The preview's parent Grid must be a Grid and is sized to the scaled image.
        Grid uiParent = FrameworkExtensions.CastOrThrow<Grid>(previewImage.Parent);
        uiParent.Width = finalX;
        uiParent.Height = finalY;

        // Without completionPing, RestoreSliders is queued and handleGif is not called here; it is
        // kept in context.OnRestored. With completionPing, handleGif gets true and a message.
        if (!completionPing)
        {
            ClientHelpers.BeginOnUiThread(new Action(context.RestoreSliders));
            return;
        }

        if (handleGif != null)
            handleGif(true, StringTable.Get(-1126973008));
    }
}
