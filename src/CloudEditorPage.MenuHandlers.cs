/*
 * Builds and handles the editor page's side controls: a grid of shape buttons with action buttons,
 * a history panel of fixed-size cells, the skip-word menu, text settings, a font list and word
 * shapes. The history panel is a vertical stack of horizontal StackPanel rows. AddElement appends
 * cells and ReflowColumns redistributes them when the width changes. Both rely on the shared
 * counters columnCount, historyRowCount and cellCount staying consistent. Settings, skip-word and
 * shape handlers all end in document.Generate with a GenerationRequest and a set of FilterFlag
 * values that say what changed. Most of those handlers return early while document.IsBusy() is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Galtevik;

public sealed partial class CloudEditorPage : IEditorPage
{
    #region Dicts
    /// <summary>
    /// Build the action buttons that go with the shape grid
    /// </summary>
    public void CreateActionButtons()
    {
        // initialize our 4 columns
        for (int i = 0; i < 4; i++)
        {
            // Each column gets a 0.25 star width, so the four columns added to buttonGrid share
            // its width equally; AddShapeButton places buttons in them by index modulo 4.
            ColumnDefinition c = new ColumnDefinition();
            c.Width = new GridLength(0.25, GridUnitType.Star);
            buttonGrid.ColumnDefinitions.Add(c);
        }

        // The first three buttons stack in actionPanel with 5-unit margins; the remaining three go
        // into the first three columns of actionGrid and stretch to fill their cells.
        Button b = BuildEntryButton(null, StringTable.Get(-1126980864), true, new Action<SvgPath>(BrowseForImage));
        actionPanel.Children.Add(b);
        b.Margin = new Thickness(5);
        this.clearButton = BuildEntryButton(null, StringTable.Get(-1126980820), true, new Action<SvgPath>(ApplyTopTemplate));
        actionPanel.Children.Add(this.clearButton);
        // The button stored in clearButton starts disabled, and its content is dimmed to the same
        // 0.2 opacity that GaltevikMenu_MouseLeave uses.
        clearButton.IsEnabled = false;
        FrameworkExtensions.CastOrThrow<FrameworkElement>(clearButton.Content).Opacity = 0.2;
        clearButton.Margin = new Thickness(5);

        Button bottomButton = BuildEntryButton(null, StringTable.Get(-1126980807), true, new Action<SvgPath>(ApplyBottomTemplate));
        actionPanel.Children.Add(bottomButton);
        bottomButton.Margin = new Thickness(5);

        Button showHistoryButton = BuildEntryButton(null, StringTable.Get(-1126980795), false, new Action<SvgPath>(QueueDesignSave));
        this.actionGrid.Children.Add(showHistoryButton);
        showHistoryButton.SetValue(Grid.ColumnProperty, 0);
        showHistoryButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        showHistoryButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        showHistoryButton.Margin = new Thickness(5);
        Button twoHtmlButton = BuildEntryButton(null, StringTable.Get(-1126980759), false, new Action<SvgPath>(QueueDesignExport));
        this.actionGrid.Children.Add(twoHtmlButton);
        twoHtmlButton.SetValue(Grid.ColumnProperty, 1);
        twoHtmlButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        twoHtmlButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        twoHtmlButton.Margin = new Thickness(5);
        Button layoutButton = BuildEntryButton(null, StringTable.Get(-1126980979), false, new Action<SvgPath>(this.ToggleLayoutMode));
        this.actionGrid.Children.Add(layoutButton);
        layoutButton.SetValue(Grid.ColumnProperty, 2);
        layoutButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        layoutButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        layoutButton.Margin = new Thickness(5);
    }

    public void AddShapeButton(SvgPath shape)
    {
        // A null shape is rejected before any grid changes are made.
        if (shape == null)
        {
            throw new Exception(StringTable.Get(-1126980962));
        }

        // Make sure to always add from first row
        if (buttonGrid.Children.Count == 0)
        {
            // Action buttons and column definitions are created only while buttonGrid has no
            // children, so the first shape button triggers the setup.
            CreateActionButtons();
        }

        // Make our button for this shape
        Button b = BuildEntryButton(shape, null, false, new Action<SvgPath>(QueueDesignUpdate));

        // Do we need a new row?      
        int rows = buttonGrid.Children.Count;
        // The count is taken before the new button is added, so a row is added at 0, 4, 8 and so
        // on children; for example, the fifth button (count 4) opens the second row.
        if (rows % 4 == 0)
        {
            // next row
            buttonGrid.RowDefinitions.Add(new RowDefinition());
        }

        // With LatestShapeOnly set, all earlier buttons are removed, and the new button ends up
        // alone at row 0, column 0.
        if (document.LatestShapeOnly)
        {
            buttonGrid.Children.Clear();
        }

        // Add button
        buttonGrid.Children.Add(b);
        // The children are copied into an array so they can be sorted by CompareButtonsByOrder;
        // the comparer is created once and cached in buttonComparer.
        Button[] buttons = new Button[buttonGrid.Children.Count];
        int j = 0;
        foreach (UIElement u in buttonGrid.Children)
        {
            buttons[j++] = FrameworkExtensions.CastOrThrow<Button>(u);
        }
        if (buttonComparer == null)
        {
            buttonComparer = new Comparison<Button>(CompareButtonsByOrder);
        }
        Array.Sort<Button>(buttons, buttonComparer);

        for (j = 0; j < buttonGrid.Children.Count; j++)
        {
            // Sorted position j maps to row j/4 and column j%4; for example, the sixth button
            // (j=5) goes to row 1, column 1.
            buttons[j].SetValue(Grid.RowProperty, j / 4);
            buttons[j].SetValue(Grid.ColumnProperty, j % 4);
        }
    }

    public void MenuCloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        ToggleDetailPanel();
    }
    #endregion

    #region Skip Words Menu
    /// <summary>
    /// Size of a single cell
    /// </summary>
    private int GetCellSize()
    {
        // Cells are square, so this one value is used for both width and height.
        return PageHistory.DefaultSize();
    }

    /// <summary>
    /// Panel resize causing a refresh of our rows
    /// </summary>
    public void HistoryScrollViewer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // The interval counts the margin twice because cellMargin applies to both sides of a cell;
        // for example, a cell of 100 with a margin of 5 gives an interval of 110.
        ReflowColumns(e.NewSize.Width, GetCellSize() + 2 * this.cellMargin);
    }

    /// <summary>
    /// Refresh the panel if needed for a new layout
    /// </summary>
    /// <param name="initWidth">total width of the panel</param>
    /// <param name="interval">width of a single cell, including its margins</param>
    internal void ReflowColumns(double initWidth, int interval)
    {
        int oldPanelsPerRow = this.columnCount;
        // At least one column is always kept; for example, a width of 500 with an interval of 110
        // gives floor(4.54) = 4 columns. If the count is unchanged, nothing is rebuilt.
        this.columnCount = Math.Max(1, (int)Math.Floor(initWidth / interval));
        if (this.columnCount == oldPanelsPerRow)
        {
            return;
        }
        List<UIElement> elements = new List<UIElement>();
        List<StackPanel> oldStacks = new List<StackPanel>();
        // Every child of historyStack must be a StackPanel row; the rows are emptied and their
        // cells are collected in display order.
        foreach (UIElement u in historyStack.Children)
        {
            StackPanel s = u as StackPanel;
            if (s == null)
            {
                throw new Exception(StringTable.Get(-1126980939));
            }
            oldStacks.Add(s);
            foreach (UIElement i in s.Children)
            {
                elements.Add(i);
            }
            s.Children.Clear();
        }

        // cellCount tracks how many cells were added; if it disagrees with what the rows actually
        // hold, the layout is out of sync and reflow stops here.
        if (elements.Count != cellCount)
        {
            throw new Exception(StringTable.Get(-1126980888));
        }

        // This is a ceiling division; for example, 10 cells in 4 columns give (10 + 3) / 4 = 3
        // rows.
        historyRowCount = (elements.Count + this.columnCount - 1) / this.columnCount;

        // Adds or drops trailing rows so exactly historyRowCount rows remain; surviving rows are reused
        // in their order.
        int changes = (historyRowCount - oldStacks.Count);
        if (changes > 0)
        {
            for (int i = 0; i < changes; i++)
            {
                StackPanel s = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                oldStacks.Add(s);
                historyStack.Children.Add(s);
            }
        }
        else if (changes < 0)
        {
            // remove rows we do not need
            for (int i = 0; i < -changes; i++)
            {
                StackPanel s = oldStacks[oldStacks.Count - 1];
                oldStacks.RemoveAt(oldStacks.Count - 1);
                historyStack.Children.Remove(s);
            }
        }

        // k walks through the collected cells in their original order, filling each row with up to
        // columnCount cells, so only the last row can be partly filled.
        int k = 0;
        for (int i = 0; i < historyRowCount; i++)
        {
            StackPanel currS = oldStacks[i];
            for (int j = 0; j < this.columnCount && k < elements.Count; j++, k++)
            {
                UIElement element = elements[k];
                currS.Children.Add(element);
            }
        }
    }

    /// <summary>
    /// Add an element to the panel according to how we've laid out the rows
    /// </summary>
    /// <param name="element"></param>
    public void AddElement(FrameworkElement element)
    {
        // Every added element is also kept in items and given the square cell size and uniform
        // margin, which ReflowColumns assumes when it computes the interval.
        items.Add(element);
        element.Width = GetCellSize();
        element.Height = GetCellSize();
        element.Margin = new Thickness((double)this.cellMargin);

        // If this is the first row or the last row is full, make one
        StackPanel s;
        // A new row is needed when the existing rows are exactly full; for example, 2 rows of 4
        // columns holding 8 cells. With 0 rows and 0 cells this also creates the first row.
        if ((historyRowCount * this.columnCount) == cellCount)
        {
            historyRowCount++;
            s = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            historyStack.Children.Add(s);
        }

        // cellCount must rise by one for each element placed, since ReflowColumns checks it
        // against the real number of cells.
        cellCount++;

        // Add the element to the last row
        s = historyStack.Children[historyStack.Children.Count - 1] as StackPanel;
        if (s == null)
        {
            throw new Exception(StringTable.Get(-1126981089));
        }
        s.Children.Add(element);

        // Scrolls after the add is queued through ClientHelpers.BeginOnUiThread rather than at once.
        ClientHelpers.BeginOnUiThread(new Action(this.ScrollToBottom));
    }
    #endregion

    #region Our own mouse hot card thingy
    internal void GaltevikMenu_MouseEnter(object sender, MouseEventArgs e)
    {
        // Hovering raises the element to full opacity; leaving drops it back to 0.2.
        FrameworkExtensions.CastOrThrow<FrameworkElement>(sender).Opacity = 1;
    }

    internal void GaltevikMenu_MouseLeave(object sender, MouseEventArgs e)
    {
        FrameworkExtensions.CastOrThrow<FrameworkElement>(sender).Opacity = 0.2;
    }
    #endregion

    /// <summary>
    /// Skip Words Menu
    /// </summary>
    internal void SkipWordsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ListBox l = sender as ListBox;
        // Items other than SkipWordSelector, and the null that appears after the selection is
        // cleared below, are ignored.
        SkipWordSelector s = l.SelectedItem as SkipWordSelector;
        if (s == null)
        {
            return;
        }

        s.ToggleStatus();
        // Clearing the selection lets the same item be clicked again to toggle it back. The
        // resulting SelectionChanged event arrives with no selected item and returns early.
        l.SelectedItem = null;
    }

    /// <summary>
    /// Mark the selected button among its siblings
    /// </summary>
    internal static void HighlightSelectedButton(Button b)
    {
        // The button's parent must be a StackPanel whose children are all buttons. Only the given
        // button gets a border of 1; all of its siblings get 0.
        foreach (UIElement u in FrameworkExtensions.CastOrThrow<StackPanel>(b.Parent).Children)
        {
            Button ab = FrameworkExtensions.CastOrThrow<Button>(u);
            ab.BorderThickness = new Thickness(ab == b ? 1 : 0);
        }
    }

    /// <summary>
    /// Parse ratio into width and height.  
    /// </summary>
    private CloudSize ParseSizeSpec(string initText)
    {
        if (initText == null)
        {
            // A null spec gives a CloudSize with no text and zero width and height.
            return new CloudSize(null, 0, 0);
        }
        // The text must hold a colon with an integer on each side. Without a colon, IndexOf
        // returns -1 and Substring throws; non-numeric parts make int.Parse throw.
        int start = initText.IndexOf(':');
        int a = int.Parse(initText.Substring(0, start));
        int b = int.Parse(initText.Substring(start + 1));
        int windowWidth = 0;
        int windowHeight = 0;

        // The ratio is keyed by larger*100 + smaller, so 16:9 and 9:16 both give 1609. Only the
        // listed reduced ratios are accepted; for example, 2:4 gives 402 and reaches the default
        // case.
        int index = Math.Max(a, b) * 100 + Math.Min(a, b);
        switch (index)
        {
            case 101:
                // 1:1
                windowWidth = 700;
                windowHeight = 700;
                break;
            case 201:
                // 1:2
                windowWidth = 1000;
                windowHeight = 500;
                break;
            case 301:
                // 1:3
                windowWidth = 1200;
                windowHeight = 400;
                break;
            case 302:
                // 2:3
                windowWidth = 840;
                windowHeight = 560;
                break;
            case 401:
                // 1:4
                windowWidth = 1400;
                windowHeight = 350;
                break;
            case 502:
                // 2:5
                windowWidth = 1100;
                windowHeight = 440;
                break;
            case 503:
                // 3:5
                windowWidth = 900;
                windowHeight = 540;
                break;
            case 1609:
                // 9:16
                windowWidth = 924;
                windowHeight = 520;
                break;
            case 403:
                // 3:4
                windowWidth = 800;
                windowHeight = 600;
                break;
            default:
                throw new Exception(StringTable.Get(-1126981070));
        }

        // ratio: width, height
        int w = (a < b) ? windowHeight : windowWidth;
        int h = (a < b) ? windowWidth : windowHeight;

        return new CloudSize(initText, w, h);
    }
}


public sealed partial class CloudEditorPage
{
    /// <summary>
    /// Collect what has changed and request a new cloud
    /// </summary>
    internal void ApplyChanges()
    {
        // Primary and secondary flags are concatenated into one array, and Generate is called even
        // if both lists are empty.
        List<FilterFlag> flags = GetPrimaryFlags();
        List<FilterFlag> flags2 = GetSecondaryFlags();

        List<FilterFlag> combinedFlags = new List<FilterFlag>();
        foreach (var i in flags)
            combinedFlags.Add(i);
        foreach (var i in flags2)
            combinedFlags.Add(i);
        CloudWorkspace workspace = document;
        CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
        request.Text = document.SourceText;
        // No completion callback is passed, and the request carries only the current source text.
        workspace.Generate(request, null, combinedFlags.ToArray());
    }

    /// <summary>
    /// Find out if any of the text related settings changed, and commit them.
    /// </summary>
    /// <returns></returns>
    private List<FilterFlag> GetPrimaryFlags()
    {
        // All IsModified results are read before any Commit call below, and the returned flags are
        // based on those reads.
        bool punctuationsChanged = document.Punctuations.IsModified();
        bool numbersChanged = document.Numbers.IsModified();
        bool commonWordsChanged = document.RemoveCommonWords.IsModified();
        bool relatedWordsChanged = document.CombineRelatedWords.IsModified();
        bool identicalWordsChanged = document.CombineIdenticalWords.IsModified();
        bool nonLatinChanged = document.ApplyNonLatinHeuristics.IsModified();
        bool titleChanged = document.FrequencyModifier.IsModified();
        // This result is not used, so a change to DefaultLink alone never triggers a new cloud.
        document.DefaultLink.IsModified();
        bool frequencyChanged = document.NormalizeFrequency.IsModified();

        document.Punctuations.Commit();
        document.NormalizeFrequency.Commit();
        document.Numbers.Commit();
        document.RemoveCommonWords.Commit();
        document.CombineRelatedWords.Commit();
        document.CombineIdenticalWords.Commit();
        document.ApplyNonLatinHeuristics.Commit();
        document.FrequencyModifier.Commit();
        document.DefaultLink.Commit();

        // Any single changed setting adds both Text and Words, since wordsChanged always equals
        // changed.
        bool changed = punctuationsChanged || frequencyChanged || numbersChanged || commonWordsChanged || relatedWordsChanged || identicalWordsChanged || titleChanged || nonLatinChanged;
        bool wordsChanged = changed;

        List<FilterFlag> flags = new List<FilterFlag>();
        if (changed)
        {
            flags.Add(FilterFlag.Text);
        }
        if (wordsChanged)
        {
            flags.Add(FilterFlag.Words);
        }
        return flags;
    }

    internal void DisableOptions()
    {
        // Both wrappers route through SetOptionsState with the enabled value.
        SetOptionsState(false);
    }

    internal void EnableOptions()
    {
        SetOptionsState(true);
    }

    /// <summary>
    /// Redraw if a skipped word was not skipped before
    /// </summary>
    internal void SkipWordsMenuAcceptButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // When IsBusy holds, skip-word changes are ignored and no cloud is requested.
        if (document.IsBusy())
        {
            return;
        }

        // A null selector list means there are no skip-word entries to process, so nothing
        // happens.
        if (SkipWordSelector.SkipWordSelectors == null)
        {
            return;
        }

        // If no new word was skipped, make no alterations to the UI
        bool isSomeWordSkipped = false;
        foreach (SkipWordSelector s in SkipWordSelector.SkipWordSelectors)
        {
            if (s.Status == SkipWordSelector.EnumSkipStatus.Skipped)
            {
                // Keys are lower-cased, and normalized when CombineRelatedWords is set, before registering
                // so spelling variants count as one word.
                string s1 = s.Key.ToLower();
                // The choice to stem depends on CloudWorkspace.AppState.CombineRelatedWords, not
                // on the document's own CombineRelatedWords setting.
                string s2 = (bool)CloudWorkspace.AppState.CombineRelatedWords ? SyncGate.WordNormalizer.Stem(s1) : s1;
                // Only keys that TryRegister accepts set the flag, so accepting words that are
                // already registered does not request a new cloud.
                if (UniqueKeyRegistry.GetInstance().TryRegister(s2))
                {
                    isSomeWordSkipped = true;
                }
            }
        }

        // The selection is cleared whether or not a regeneration follows.
        SelectItem(null);
        if (isSomeWordSkipped)
        {
            // Alterations made
            CloudWorkspace workspace = document;
            CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
            request.Text = document.SourceText;
            // Only the Words flag is sent, because skipping words does not touch the text or shape
            // settings.
            workspace.Generate(request, null, new FilterFlag[] { FilterFlag.Words });
        }
    }

    /// <summary>
    /// Toggle back every skipped word
    /// </summary>
    internal void SkipWordsMenuResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Reset only toggles skipped entries back; it registers nothing, requests no cloud, and
        // leaves the current selection as it is.
        if (document.IsBusy())
        {
            return;
        }

        if (SkipWordSelector.SkipWordSelectors == null)
        {
            return;
        }

        foreach (SkipWordSelector s in SkipWordSelector.SkipWordSelectors)
        {
            if (s.Status == SkipWordSelector.EnumSkipStatus.Skipped)
            {
                s.ToggleStatus();
            }
        }
    }

    /// <summary>
    /// Reset skip word status
    /// </summary>
    internal void SkipWordsMenuCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }

        if (SkipWordSelector.SkipWordSelectors == null)
        {
            return;
        }

        // Apart from the final SelectItem(null), this does the same as the reset handler.
        foreach (SkipWordSelector s in SkipWordSelector.SkipWordSelectors)
        {
            if (s.Status == SkipWordSelector.EnumSkipStatus.Skipped)
            {
                s.ToggleStatus();
            }
        }
        SelectItem(null);
    }
}

public sealed partial class CloudEditorPage
{
    /// <summary>
    /// Add an entry for this font to the font list
    /// </summary>
    public void AddFontEntry(GlyphSpec viewFont)
    {
        // A spec whose HasFont() is true returns at once, so only entries without it are listed.
        if (viewFont.HasFont())
        {
            return;
        }

        // Entries are matched by GetName(), so a second spec with the same name is not added.
        foreach (ComboBoxItem u in fontCombo.Items)
        {
            if (FrameworkExtensions.CastOrThrow<GlyphSpec>(u.Tag).GetName() == viewFont.GetName())
            {
                return;
            }
        }
        {
            VisualKit.IRenderable f;
            double resultWidth;
            double resultHeight;
            if (viewFont.HasFont())
            {
                f = new VisualKit.PathIcon(viewFont.GetName(), viewFont.font, (VisualKit.ArgbColor)Colors.Black, 16f);
                resultWidth = f.ActualWidth;
                resultHeight = f.ActualHeight;
            }
            else
            {
                // The text block is measured with unbounded space so ActualWidth and ActualHeight
                // reflect the full rendered name at size 16.
                TextBlock textBlock = new TextBlock { FontSize = 16, Text = viewFont.GetName() };
                viewFont.typeface.ApplyTo(textBlock);
                textBlock.Measure(new Size(double.MaxValue, double.MaxValue));
                textBlock.Arrange(default(System.Windows.Rect));
                f = new VisualKit.ElementWrapper(textBlock, null);
                resultWidth = textBlock.ActualWidth;
                resultHeight = textBlock.ActualHeight;
            }

            // 40 extra units of width are added to the measured name.
            resultWidth += 40;

            ComboBoxItem c = new ComboBoxItem
            {
                Content = f.FrameworkElement,
                Tag = viewFont
            };

            // can get desired width, but visual element will take up its own width
            if (double.IsNaN(fontCombo.Width))
            {
                fontCombo.Width = resultWidth;
            }
            else
            {
                fontCombo.Width = Math.Max(fontCombo.Width, resultWidth);
            }

            // compare width with the visual as well
            fontCombo.Width = Math.Max(fontCombo.Width, c.ActualWidth);

            // Height follows the same rule as width: it is set from NaN and only grows afterwards.
            if (double.IsNaN(fontCombo.Height))
            {
                fontCombo.Height = resultHeight;
            }
            else
            {
                fontCombo.Height = Math.Max(fontCombo.Height, resultHeight);
            }

            // as above
            fontCombo.Height = Math.Max(fontCombo.Height, c.ActualHeight);

            fontCombo.Items.Add(c);
        }
    }

    /// <summary>
    /// Change fonts in UI
    /// </summary>
    internal void AddWordShapeFontComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // The sender must be a ComboBox whose selected item is a ComboBoxItem with a GlyphSpec in
        // its Tag; the typeface is then applied to the word text box.
        GlyphSpec f = FrameworkExtensions.CastOrThrow<GlyphSpec>(FrameworkExtensions.CastOrThrow<ComboBoxItem>(FrameworkExtensions.CastOrThrow<ComboBox>(sender).SelectedItem).Tag);
        f.typeface.ApplyTo(addWordShapeTextBox);
    }

    internal void AddWordShapeAcceptButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // No callback is passed, so nothing runs after the shape is generated.
        CreateWordShape(null);
    }

    /// <summary>
    /// Build a shape for this word
    /// </summary>
    internal void CreateWordShape(Action<bool, string> delegateAfterAdd)
    {
        // Close menu
        SelectItem(this.shapeMenu.GetBorder());

        // The menu is closed before the busy check, so it closes even when no shape is built.
        if (document.IsBusy())
        {
            return;
        }

        // User has not inputted any word
        if (addWordShapeTextBox.Text == null || addWordShapeTextBox.Text.Trim() == string.Empty)
        {
            return;
        }

        // Clean up on the shape word
        string Word = addWordShapeTextBox.Text;
        // Only carriage returns, newlines and tabs are trimmed here; spaces remain in Word, and
        // trailing whitespace is dropped later with TrimEnd when the shape text is built.
        Word = Word.Trim(new char[] { '\r', '\n', '\t' });

        // Custom Font Requested?
        ComboBoxItem Item = FrameworkExtensions.CastOrNull<ComboBoxItem>(fontCombo.SelectedItem);
        // A default font family is used unless the font combo has a selected item, whose GlyphSpec
        // typeface then replaces it.
        VisualKit.FontSettings Font = new VisualKit.FontSettings(new FontFamily(StringTable.Get(-1126969402)));
        if (Item != null)
        {
            Font = FrameworkExtensions.CastOrThrow<GlyphSpec>(Item.Tag).typeface;
        }
        // The label is built at size 400 in black, and its measured bounds become the shape's
        // bounds.
        VisualKit.TextLabel f = new VisualKit.TextLabel(Word, Font, FontWeights.Normal, 400, VisualKit.ArgbColor.Black, null);
        System.Windows.Rect r = ShapeCatalog.MeasureBounds(f);

        string wordContentInXml = StringTable.Get(-1126998009) + Regex.Replace(Word.TrimEnd(), StringTable.Get(-1126981015), StringTable.Get(-1126997491)) + StringTable.Get(-1126998009);
        SvgPath shape = SvgPath.Create(wordContentInXml, null, SvgPath.ShapeKind.Text, 1, f, null, (VisualKit.DoubleRect)r, false);

        ShapeCatalog.GetInstance().AddItem(shape);

        // IsBusy is tested again because the shape is stored in the catalog even when no cloud is
        // requested.
        if (!document.IsBusy())
        {
            CloudWorkspace workspace = document;
            CloudWorkspace.GenerationRequest request = new CloudWorkspace.GenerationRequest();
            request.Shape = shape;
            request.AspectRatio = shape.GetAspectRatio();
            // The request carries the new shape and its aspect ratio, flags Shape and Layout, and
            // passes delegateAfterAdd through to Generate.
            workspace.Generate(request, delegateAfterAdd, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Layout });
        }
    }

    public void AddImageShapeAcceptButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The first argument is true and no callback is passed.
        ApplyImageShape(true, null);
    }
}
