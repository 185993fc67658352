/*
 * Toolbar, menu and export handlers for the cloud editor page. They all steer a single `document`
 * workspace and two panel slots, left and right, tracked through GetLeftBorder/GetRightBorder.
 * SelectItem and SetDetailPanel are the only routes that open or close those slots, so nearly
 * every handler calls one of them before acting. Respin, angle and theme actions hand a callback
 * and filter flags to the workspace. Export paths build a byte stream through WriteSignedStream
 * and then save it to a file dialog, post it to a web endpoint, or render an image. The
 * double-click timer, cached blobs and upload results are fields shared across these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.IO;
using Galtevik;
using EasyPainter.Imaging.Silverlight;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// Each respin clears the open panel first, then passes the callback and the filter flags that
    /// say which choices change. All of them return without acting when document.IsBusy() is true.
    /// </summary>
    internal void RespinAuto(Action<bool, string> r0)
    {
        if (document.IsBusy())
        {
            return;
        }

        // Passing null closes whatever left panel is open, so the regenerated cloud is not covered
        // by a stale menu.
        SelectItem(null);
        // AutoMode is the only field set on the request; the callback, when given, goes straight
        // through to the workspace.
        document.Respin(CloudWorkspace.RespinMode.Auto, new CloudWorkspace.GenerationRequest { AutoMode = true }, r0, FilterFlag.Auto);
    }

    internal void RespinFontButton_Click(object sender, RoutedEventArgs e)
    {
        RespinFont(null, null);
    }

    internal void RespinFont(Action<bool, string> r0, string r1)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);

        // A null r1, as sent by the toolbar button, is passed to FindSingleGroup unchanged;
        // whatever group comes back becomes the request's FontGroup.
        EntryGroup r2 = EntryRegistry.GetInstance().FindSingleGroup(r1);
        document.Respin(CloudWorkspace.RespinMode.Font, new CloudWorkspace.GenerationRequest { FontGroup = r2 }, r0, FilterFlag.Font);
    }

    internal void RespinAllButton_Click(object sender, RoutedEventArgs e)
    {
        RespinAll(null);
    }

    internal void RespinAll(Action<bool, string> r0)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);
        // No request object is built here; the three flags mark theme, auto and word choices as
        // the ones this respin may change.
        document.Respin(CloudWorkspace.RespinMode.All, null, r0, FilterFlag.Theme, FilterFlag.Auto, FilterFlag.Words);
    }

    internal void RespinLayoutButton_Click(object sender, RoutedEventArgs e)
    {
        RespinLayout(null);
    }

    internal void RespinLayout(Action<bool, string> r0)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);
        document.Respin(CloudWorkspace.RespinMode.Layout, null, r0, FilterFlag.Layout);
    }

    internal void ShowShapeButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);
        // Flips the workspace flag and then redraws the preview, since the flag change alone does
        // not repaint.
        document.SetShapeShown(!document.IsShapeShown());
        RenderPreview();
    }

    /// <summary>
    /// BackgroundSettings acts as a tri-state: Show only opens, Hide only closes, and Toggle does
    /// whichever applies. The history viewer's Visibility is the single source of truth for the
    /// current state.
    /// </summary>
    public void ApplyBackground(BackgroundSettings r0)
    {
        if (historyScrollViewer.Visibility == Visibility.Collapsed)
        {
            // Hide while already collapsed is a no-op; Show and Toggle fall through to open the
            // view.
            if (r0 == BackgroundSettings.Hide)
            {
                return;
            }

            historyScrollViewer.Visibility = Visibility.Visible;
            historyScrollViewer.IsHitTestVisible = true;

            // A scroll that was requested while the viewer was collapsed runs now. UpdateLayout
            // first measures the newly visible content, and Double.MaxValue is clamped to the
            // largest offset, landing on the bottom entry.
            if (scrollPending)
            {
                scrollPending = false;
                historyScrollViewer.UpdateLayout();
                historyScrollViewer.ScrollToVerticalOffset(Double.MaxValue);
            }

            // While the history view is up the canvas stops taking hits, so clicks reach only the
            // history list.
            mainCanvas.IsHitTestVisible = false;
            showHistoryButton.Content = StringTable.Get(-1126965385);

            return;
        }

        // From here the view is visible; Show is a no-op, and Hide or Toggle collapse it and give
        // hit testing back to the canvas.
        if (r0 == BackgroundSettings.Show)
        {
            return;
        }

        historyScrollViewer.Visibility = Visibility.Collapsed;
        historyScrollViewer.IsHitTestVisible = false;
        mainCanvas.IsHitTestVisible = true;
        showHistoryButton.Content = StringTable.Get(-1126965604);
    }

    internal void ShowHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }

        // Two clicks less than 300 ms apart also flip mainMessageBorder. The background view toggles on
        // every click either way.
        bool vDoubleClick = (DateTime.Now.Subtract(lastUpdated)).TotalMilliseconds < 300;
        // lastUpdated is reset on every click, so three quick clicks count as two double clicks:
        // one for clicks 1 and 2, one for clicks 2 and 3.
        lastUpdated = DateTime.Now;

        if (vDoubleClick)
        {
            mainMessageBorder.Visibility = mainMessageBorder.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        ApplyBackground(BackgroundSettings.Toggle);

    }

    internal void RefreshDataContext()
    {
        if (document.IsBusy())
        {
            return;
        }

        // SelectItem toggles, so when the skip-words menu is already open this closes it; the list
        // is rebound either way.
        SelectItem(skipWordsMenu.GetBorder());
        wordList.DataContext = document.GetSkipWords();
    }

    internal void ChangeShapeButton_Click(object sender, RoutedEventArgs e)
    {
        ShapeCatalog.GetInstance();
        // Opens the shape menu, or closes it if it is already the open left panel.
        SelectItem(shapeMenu.GetBorder());
    }

    internal void RespinColorButton_Click(object sender, RoutedEventArgs e)
    {
        RespinColor(null);
    }

    internal void RespinColor(Action<bool, string> r0)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);
        // FilterFlag.None is passed, so no filter choice is flagged as changing for a color
        // respin.
        document.Respin(CloudWorkspace.RespinMode.Color, null, r0, FilterFlag.None);
    }

    internal void ThemePickButton_Click(object sender, RoutedEventArgs e)
    {
        PaletteStore.GetInstance();
        // Same toggle as the shape button, but for the theme menu.
        SelectItem(themeMenu.GetBorder());
    }

    internal void ThemeLockButton_Click(object sender, RoutedEventArgs e)
    {
        ToggleThemeLock(null);
    }

    /// <summary>
    /// Flips the lock and swaps the icon. The callback, if given, receives true and the message for
    /// the new state. This runs even when document.IsBusy() is true.
    /// </summary>
    internal void ToggleThemeLock(Action<bool, string> r0)
    {
        // Unlike the respin handlers, there is no busy check, so the lock can be flipped while
        // generation runs.
        document.ThemeLocked = !document.ThemeLocked;

        if (document.ThemeLocked)
        {
            themeLockImage.Source = lockedIcon.Bitmap;
        }
        else
        {
            themeLockImage.Source = unlockedIcon;
        }

        if (r0 != null)
        {
            r0(true, document.ThemeLocked ? StringTable.Get(-1126965406) : StringTable.Get(-1126965421));
        }
    }

    internal void RespinThemeButton_Click(object sender, RoutedEventArgs e)
    {
        RespinTheme(null, null);
    }

    internal void RespinTheme(Action<bool, string> r0, string r1)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);

        // The second argument to FindEntry is false; with a null r1 from the button, the lookup
        // result becomes the request's palette.
        ColorPalette r2 = PaletteStore.GetInstance().FindEntry(r1, false);
        document.Respin(CloudWorkspace.RespinMode.Theme, new CloudWorkspace.GenerationRequest { UsePalette = true, Palette = r2 }, r0, FilterFlag.Theme);
    }

    /// <summary>
    /// Hides the left panel without recording it as the middle border, unlike SelectItem, so
    /// ToggleDetailPanel still reopens the earlier remembered panel.
    /// </summary>
    internal void ClearSelection()
    {
        if (GetLeftBorder() != null)
        {
            GetLeftBorder().Visibility = Visibility.Collapsed;
            SetLeftBorder(null);
        }
    }

    public void RefreshBorderFocus(Border r0)
    {
        if (document.IsBusy())
        {
            return;
        }

        // The border name is compared with a fixed table string; only that one panel triggers
        // SyncAspectFields when it opens.
        if (r0.Name == StringTable.Get(-1126965592))
        {
            SyncAspectFields();
        }
    }

    public void TouchBorderName(Border r0)
    {
        string vName = r0.Name;
    }

    public void HandleShortcut(Key r1)
    {
        // Shortcuts act only when no panel is open on either side, so typing into an open menu
        // does not switch panels.
        if (GetLeftBorder() == null && GetRightBorder() == null)
        {
            switch (r1)
            {
                case Key.T:
                    SelectItem(themeMenu.GetBorder());
                    break;

                case Key.F:
                    SelectItem(fontPopup.GetBorder());
                    break;

                case Key.S:
                    SelectItem(shapeMenu.GetBorder());
                    break;

                case Key.O:
                    SelectItem(orientationMenu.GetBorder());
                    break;
            }
        }
    }

    public void ToggleDetailPanel()
    {
        // When the right panel is open it is closed. Otherwise the border last remembered through
        // SelectItem is reopened as the left panel.
        if (GetRightBorder() != null)
        {
            SetDetailPanel(null);
        }
        else
        {
            SelectItem(GetMiddleBorder());
        }
    }

    /// <summary>
    /// Shows r0 as the right-hand panel, hiding the previous one and its companion border first.
    /// Null only hides. When a left panel is open, it is closed first.
    /// </summary>
    public void SetDetailPanel(Border r0)
    {
        // Calling SelectItem with the border that is already open toggles it closed. It also makes
        // that border the remembered middle border.
        if (GetLeftBorder() != null)
        {
            SelectItem(GetLeftBorder());
        }

        if (GetRightBorder() != null)
        {
            TouchBorderName(GetRightBorder());
            GetRightBorder().Visibility = Visibility.Collapsed;
            FrameworkExtensions.CastOrThrow<CollapsibleMenu>(GetRightBorder().Tag);
            // The named companion border is hidden along with the old right panel and shown again
            // below for the new one.
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName(StringTable.Get(-1126963903))).Visibility = Visibility.Collapsed;
            SetRightBorder(null);
        }

        // The new panel is stored even when r0 is null; the null check below then skips the show
        // steps.
        SetRightBorder(r0);

        if (GetRightBorder() != null)
        {
            GetRightBorder().Visibility = Visibility.Visible;
            GetRightBorder().Opacity = 1;
            GetRightBorder().Margin = new Thickness(10, 0, 0, 0);
            GetRightBorder().VerticalAlignment = VerticalAlignment.Center;

            FrameworkExtensions.CastOrThrow<CollapsibleMenu>(GetRightBorder().Tag);
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName(StringTable.Get(-1126963903))).Visibility = Visibility.Visible;

            // Runs the same name-based refresh as the left panel, so the aspect fields are synced
            // when their panel opens on the right.
            RefreshBorderFocus(GetRightBorder());
        }
    }

    /// <summary>
    /// Opens r0 as the left panel with toggle behaviour. Example: with A open, SelectItem(A) closes
    /// A and stops; SelectItem(B) closes A and opens B; SelectItem(null) closes A. With nothing
    /// open, SelectItem(null) returns at once because null equals the empty slot.
    /// </summary>
    public void SelectItem(Border r0)
    {
        // Must be computed before the slot is cleared below; afterwards GetLeftBorder would always
        // be null.
        Boolean vNoNewClicked = r0 == GetLeftBorder();

        if (r0 != null)
        {
            // Any non-null r0 is remembered as the middle border, including one that is being
            // toggled closed; ToggleDetailPanel reopens it.
            SetMiddleBorder(r0);
        }

        if (GetLeftBorder() != null)
        {
            TouchBorderName(GetLeftBorder());
            GetLeftBorder().Visibility = Visibility.Collapsed;
            SetLeftBorder(null);
        }

        if (vNoNewClicked)
        {
            return;
        }

        SetLeftBorder(r0);

        if (GetLeftBorder() != null)
        {
            GetLeftBorder().Visibility = Visibility.Visible;
            GetLeftBorder().Opacity = 1;
            GetLeftBorder().Margin = new Thickness(10, 0, 0, 0);
            GetLeftBorder().VerticalAlignment = VerticalAlignment.Center;
            RefreshBorderFocus(GetLeftBorder());
        }
    }

    internal void OrientationMenuButton_Click(object sender, RoutedEventArgs e)
    {
        SelectItem(orientationMenu.GetBorder());
    }

    internal void OrientationLockButton_Click(object sender, RoutedEventArgs e)
    {
        ToggleOrientationLock(null);
    }

    internal void ToggleOrientationLock(Action<bool, string> r0)
    {
        document.OrientationLocked = !document.OrientationLocked;

        if (document.OrientationLocked)
        {
            orientationLockImage.Source = lockedIcon.Bitmap;
        }
        else
        {
            orientationLockImage.Source = unlockedIcon;
        }

        if (r0 != null)
        {
            r0(true, document.OrientationLocked ? StringTable.Get(-1126965406) : StringTable.Get(-1126965421));
        }
    }

    internal void OrientationButton_Click(object sender, RoutedEventArgs e)
    {
        // The sender is matched by reference against the four orientation buttons; any other
        // sender does nothing.
        if (sender == anyButton)
        {
            SetAngle(Galtevik.AngleType.Any, null);
            return;
        }

        if (sender == horizontalButton)
        {
            SetAngle(Galtevik.AngleType.Horizontal, null);
            return;
        }

        if (sender == verticalButton)
        {
            SetAngle(Galtevik.AngleType.Vertical, null);
            return;
        }

        if (sender == orthogonalButton)
        {
            SetAngle(Galtevik.AngleType.Orthogonal, null);
            return;
        }
    }

    internal void SetAngle(Galtevik.AngleType r0, Action<bool, string> r1)
    {
        if (document.IsBusy())
        {
            return;
        }

        // The angle is written to the workspace first, so the Generate call below sees it;
        // FilterFlag.Angle marks angle as the changed choice.
        document.ApplyAngle(r0, true);
        document.Generate(null, r1, FilterFlag.Angle);
    }

    internal void SaveAsAppMenuButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }

        SelectItem(null);

        // The button's Tag is compared with a table string to pick the flag that is later passed
        // to SaveArchive as r1.
        Boolean vXap = (string)(sender as FrameworkElement).Tag == StringTable.Get(-1126965573);
        // Loads the cached resource bytes up front. Unlike the calls inside the try block, an
        // exception here reaches the caller.
        LoadPrimaryBlob();

        if (document.GetPage() == null)
            return;

        try
        {
            var vDialog = new SaveFileDialog { DefaultExt = StringTable.Get(-1126973225), Filter = StringTable.Get(-1126965558) };

            Boolean? vResult = vDialog.ShowDialog();

            // A null result or false means the dialog was dismissed, and nothing is written.
            if (!vResult.HasValue || !vResult.Value)
                return;

            Stream vFileStream = vDialog.OpenFile();

            // r2 is true, so the primary blob is used as the payload.
            WriteSignedStream(vFileStream, vXap, true);

            vFileStream.Close();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reads the embedded resource into sourceBytes once; later calls reuse the cached array.
    /// </summary>
    private void LoadPrimaryBlob()
    {
        if (sourceBytes == null)
        {
            System.IO.Stream vResourceStream = System.Windows.Application.GetResourceStream(new Uri(StringTable.Get(-1126965548), UriKind.Relative)).Stream;

            if (vResourceStream == null)
                throw new Exception(StringTable.Get(-1126965509));

            sourceBytes = new Byte[vResourceStream.Length];
            // A short read, where fewer bytes come back than Length, raises an exception rather
            // than keeping a partial buffer.
            if (vResourceStream.Read(sourceBytes, 0, (Int32)vResourceStream.Length) != vResourceStream.Length)
                throw new Exception(StringTable.Get(-1126965714));
        }
    }

    /// <summary>
    /// Same caching as LoadPrimaryBlob, for a second resource held in exportBytes; the two caches
    /// are independent.
    /// </summary>
    private void LoadSecondaryBlob()
    {
        if (exportBytes == null)
        {
            System.IO.Stream vResourceStream = System.Windows.Application.GetResourceStream(new Uri(StringTable.Get(-1126965691), UriKind.Relative)).Stream;

            if (vResourceStream == null)
                throw new Exception(StringTable.Get(-1126965509));

            exportBytes = new Byte[vResourceStream.Length];
            if (vResourceStream.Read(exportBytes, 0, (Int32)vResourceStream.Length) != vResourceStream.Length)
                throw new Exception(StringTable.Get(-1126965714));
        }
    }

    /// <summary>
    /// r2 chooses the payload: true writes the primary blob, false the secondary. r1 goes through
    /// to SaveArchive unchanged. r0 is closed before this method returns, so callers must not write
    /// to it afterwards.
    /// </summary>
    public void WriteSignedStream(Stream r0, Boolean r1, Boolean r2)
    {
        Byte[] vWriteFile;

        if (r2)
        {
            LoadPrimaryBlob();
            vWriteFile = sourceBytes;
        }
        else
        {
            LoadSecondaryBlob();
            vWriteFile = exportBytes;
        }

        // Writes a prefix of Min(100, |d|) bytes, where d is the random value minus the seed. The
        // index counts down and each byte is (i*i) % 256. Example: a difference of 3 gives i = 2,
        // 1, 0, so the bytes are 4, 1, 0. A difference of 0 starts i at -1 and writes nothing. At
        // most 100 bytes are ever written.
        for (Int64 vI = Math.Min(100L, Math.Abs(new Random((Int32)CloudWorkspace.RandomSeedBase).Next() - ColorFormatter.GetSeed())) - 1; vI >= 0; vI--)
            r0.WriteByte((Byte)((vI * vI) % 256));

        r0.Write(vWriteFile, 0, vWriteFile.Length);

        // Rewinds to offset 0 so SaveArchive starts from the beginning of the prefix and payload
        // written above; the stream has to support seeking.
        r0.Seek(0, SeekOrigin.Begin);

        PageView vPage = document.GetPage();
        if (vPage == null)
            throw new Exception();

        vPage.SaveArchive(r0, r1); r0.Close();
    }

    /// <summary>
    /// Any edit to the web-save fields clears the status text and dims the four result boxes to
    /// 0.2, so links from an earlier upload no longer look current.
    /// </summary>
    internal void SaveToWebTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        saveToWebMessage.Text = String.Empty;
        thumbnailUrlBox.Opacity = 0.2;
        completeUrlBox.Opacity = 0.2;
        playerOnlyUrlBox.Opacity = 0.2;
        iframeBox.Opacity = 0.2;
    }

    internal void SaveToWebSubmitButton_Click(object sender, RoutedEventArgs e)
    {
        SaveToWeb();
    }

    /// <summary>
    /// Validates the page resources, renders a 200x200 JPEG thumbnail, builds the payload stream,
    /// hashes every input into a key, and then either reuses a cached result or posts everything to
    /// the upload endpoint.
    /// </summary>
    internal void SaveToWeb()
    {
        CollectedResult vResult = new CollectedResult();
        vResult.Page = this;

        Int32 vCount = 0;
        Boolean vHasDataResource = false;
        Boolean vHasInlineResource = false;

        foreach (KeyValuePair<String, GlyphSpec> vItem in document.GetPage().CollectResources())
        {
            vCount++;

            if (vItem.Value.kind == GlyphSpec.SourceKind.Data)
                vHasDataResource = true;

            if (vItem.Value.isInline)
                vHasInlineResource = true;
        }

        // Any data-sourced or inline resource stops the upload before the count check is reached.
        if (vHasDataResource || vHasInlineResource)
        {
            saveToWebMessage.Text = StringTable.Get(-1126965653);
            return;
        }

        // More than 3 resources is rejected; exactly 3 is allowed.
        if (vCount > 3)
        {
            saveToWebMessage.Text = StringTable.Get(-1126965868);
            return;
        }

        ArraySlice vInputImage = document.RenderPixels(200, 200, true);

        Byte[] vChannelImageContainer = new Byte[1000000];
        // A MemoryStream over a fixed array cannot grow, so an encoded image larger than 1,000,000
        // bytes throws during encoding instead of reallocating.
        MemoryStream vImageFileStream = new MemoryStream(vChannelImageContainer);

        // The packed image is declared with 3 channels. Offset and Count of the rendered slice are
        // passed as its first two arguments.
        RasterImage vPackedImage = new RasterImage(vInputImage.Offset, vInputImage.Count, 3, new Placement { Item = WordItem.Baseline, IsSelected = true }, vInputImage.Items);

        // Quality 80, matching the JPEG quality used for image and license exports.
        JpegEncoder vEncoder = new JpegEncoder(vPackedImage, null, 80, vImageFileStream, null);

        vEncoder.Encode();
        vImageFileStream.Flush();

        // Position after encoding is the number of bytes written; only that prefix of the buffer
        // is copied out below.
        Int32 vImageFileCount = (Int32)vImageFileStream.Position;
        vImageFileStream.Close();

        if (vImageFileCount > vChannelImageContainer.Length)
            throw new Exception();

        Byte[] vImageFile = new Byte[vImageFileCount];
        Array.Copy(vChannelImageContainer, vImageFile, vImageFileCount);

        // Xap
        var vXapStream = new MemoryStream();
        // false/false picks the secondary blob as payload and passes false through to SaveArchive.
        WriteSignedStream(vXapStream, false, false);
        vXapStream.Flush();
        Byte[] vXap = vXapStream.ToArray();

        saveToWebMessage.Text = StringTable.Get(-1126965820);

        String vTitle = VisualKit.Sanitize(saveToWebTitleBox.Text);
        String vDescription = VisualKit.Sanitize(saveToWebNameBox.Text);
        String vKeywords = VisualKit.Sanitize(saveToWebCommentBox.Text);

        // Each text field is cut to 140 characters after sanitizing, so the hash and the posted
        // values see the same truncated text.
        if (vTitle.Length > 140)
            vTitle = vTitle.Substring(0, 140);
        if (vDescription.Length > 140)
            vDescription = vDescription.Substring(0, 140);
        if (vKeywords.Length > 140)
            vKeywords = vKeywords.Substring(0, 140);

        // Cached and fresh results both report through UpdateFieldPreviews.
        vResult.OnResult = new Action<String>(UpdateFieldPreviews);

        Boolean vShowUrl = saveToWebPrivateBox.IsChecked.Value;

        // calculate hash code
        vResult.Key = 0;
        vResult.Key = ClientHelpers.ComputeHashText(vTitle, vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashText(vDescription, vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashText(vKeywords, vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashText(vShowUrl ? StringTable.Get(-1127008949) : StringTable.Get(-1127014419), vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashText(document.GetSettings().ToString(), vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashText(document.GetPage().ToString(), vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashBytes(vImageFile, vResult.Key);
        vResult.Key = ClientHelpers.ComputeHashBytes(vXap, vResult.Key);

        // A key already in uploadedResults reuses the stored result instead of uploading again.
        if (uploadedResults.ContainsKey(vResult.Key))
        {
            vResult.OnResult(uploadedResults[vResult.Key]);
            saveToWebMessage.Text = StringTable.Get(-1126965808);

            return;
        }

        // The status message set above is cleared before posting; the key, not this text, decides
        // between cached and fresh results.
        saveToWebMessage.Text = String.Empty;

        Uri vUri = new Uri(StringTable.Get(-1126966004), UriKind.Absolute);
        Dictionary<String, Object> vPostData = new Dictionary<String, Object>
        {
            { StringTable.Get(-1126971512), vTitle },
            { StringTable.Get(-1126965980), vDescription },
            { StringTable.Get(-1126965957), vKeywords },
            { StringTable.Get(-1126965939), vShowUrl ? StringTable.Get(-1127008949) : StringTable.Get(-1127014419) },
            { StringTable.Get(-1126965921), document.GetSettings().ToString() },
            { StringTable.Get(-1126965933), document.GetPage().ToString() },
            { StringTable.Get(-1126965916), new FileContent { FileName = StringTable.Get(-1126965894), Data = vXap } },
            { StringTable.Get(-1126968508), new FileContent { FileName = StringTable.Get(-1127015102), Data = vImageFile } },
        };

        // The response reaches vResult.AddResult, a separate object from the page, and the key it
        // holds is fixed at this point.
        ImageUploader.Post(vUri, vPostData, new Action<String>(vResult.AddResult));
    }

    internal void SaveAsImageMenuButton_Click(object sender, RoutedEventArgs e)
    {
        // The request is created before the busy check, so an early return simply drops it.
        RenderRequest vRequest = new RenderRequest();
        vRequest.Page = this;

        if (document.IsBusy())
        {
            return;
        }

        if (document.GetPage() == null)
            return;

        String vName = (sender as Button).Tag as String;
        // The Tag's first character is a mode prefix and the rest is the size. If the rest
        // contains the table separator string, the text before and after it becomes width and
        // height; for example 800, separator, 600 gives 800 by 600. Otherwise it is a single
        // number.
        String vPrefix = vName.Substring(0, 1);
        vName = vName.Substring(1);

        Int32 vIndex = vName.ToLower().IndexOf(StringTable.Get(-1127018841));
        vRequest.Randomize = vPrefix == StringTable.Get(-1126966136);
        Boolean vPngMode = vPrefix == StringTable.Get(-1126966144) || vPrefix == StringTable.Get(-1126966120);
        vRequest.HasAngle = vPrefix == StringTable.Get(-1126966120);
        vRequest.useSize = vIndex != -1;

        if (vIndex != -1)
        {
            vRequest.Width = Int32.Parse(vName.Substring(0, vIndex));
            vRequest.Height = Int32.Parse(vName.Substring(vIndex + 1));
        }
        else
        {
            Int32 vSize = Int32.Parse(vName);
            // The single number is scaled by 1024 before being handed to ComputePoint, together
            // with Int32.MaxValue bounds. For example, a size of 2 passes 2048.
            Pair2<Int32, Int32> vDensity = document.ComputePoint(0, 0, 0, Int32.MaxValue, Int32.MaxValue, vSize * 1024);
            vRequest.Width = vDensity.GetFirst();
            vRequest.Height = vDensity.GetSecond();
        }

        ItemFactory vGetStream = new ItemFactory(vRequest.BuildResult);
        Action<Boolean> vDone = new Action<Boolean>(LogWhenEnabled);
        // The Randomize prefix is checked first and always takes the JPEG path at quality 80; the
        // two other prefixes take the PNG path.
        if (vRequest.Randomize)
        {
            document.SaveJpeg(80, vGetStream, vDone);
            return;
        }

        if (vPngMode)
        {
            document.SavePng(vGetStream, vDone);
            return;
        }

        // Any other prefix reaches this throw, after both the size parsing and the factory have
        // already been set up.
        throw new Exception(StringTable.Get(-1126966128));
    }

    #region ----LayoutCompleted panel ----
    /// <summary>
    /// Disabled controls are shown at 0.2 opacity with hit testing off. In this step only the back
    /// button is usable and the version text is hidden.
    /// </summary>
    public void ShowFirstStep()
    {
        historyBackButton.Opacity = 1;
        versionText.Opacity = 0;

        historyForwardButton.Opacity = 0.2;
        helpButton.Opacity = 0.2;
        closeButton.Opacity = 0.2;

        historyBackButton.IsHitTestVisible = true;
        historyForwardButton.IsHitTestVisible = false;
        helpButton.IsHitTestVisible = false;
        closeButton.IsHitTestVisible = false;
    }

    /// <summary>
    /// The reverse of ShowFirstStep. The help button appears only when the page state is public;
    /// otherwise it is fully hidden, not dimmed.
    /// </summary>
    public void ShowSecondStep()
    {
        historyBackButton.Opacity = 0;
        versionText.Opacity = 1;
        historyForwardButton.Opacity = 1;
        closeButton.Opacity = 1;

        historyBackButton.IsHitTestVisible = false;
        historyForwardButton.IsHitTestVisible = true;
        closeButton.IsHitTestVisible = true;

        // This reads State without a null check, so it relies on a page with state already
        // existing when this step is shown.
        if (document.GetPage().State.IsPublic)
        {
            helpButton.Opacity = 1;
            helpButton.IsHitTestVisible = true;
        }
        else
        {
            helpButton.Opacity = 0;
            helpButton.IsHitTestVisible = false;
        }
    }
    #endregion

    #region ---- License panel ----
    internal void TopLicenseMenuButton_Click(object sender, RoutedEventArgs e)
    {
        OpenSaveMenuTab(StringTable.Get(-1126970513));
    }

    private void OpenSaveMenuTab(string tab)
    {
        // When the save menu is already open on another tab, the first call closes it and the
        // second reopens it, so the tab switch below lands on a freshly shown panel. When it is
        // already on this tab, the single call in the else branch closes it.
        if (GetLeftBorder() == saveMenu.GetBorder() && FrameworkExtensions.NotNull(saveMenu.GetTabStrip()).SelectedTag != tab)
        {
            SelectItem(saveMenu.GetBorder());
            SelectItem(saveMenu.GetBorder());
        }
        else
        {
            SelectItem(saveMenu.GetBorder());
        }

        // The tab is chosen after the panel is in its final shown or hidden state, so the tab
        // strip is updated even when the panel ended up closed.
        FrameworkExtensions.NotNull(saveMenu.GetTabStrip()).Select(tab);
    }

    /// <summary>
    /// Builds a save request whose upload chain is wired up before any work starts. The preview
    /// bitmap and a JPEG at quality 80 are written into the request's own MemoryStream, and
    /// SaveJpeg then hands control to UploadStream.
    /// </summary>
    internal void LicenseMenuButton_Click(object sender, RoutedEventArgs e)
    {
        SaveCloudRequest vRequest = new SaveCloudRequest();
        vRequest.Page = this;

        ItemFactory vPreview = new ItemFactory(CreatePreviewBitmap);
        vRequest.BytesProvider = new ItemFactory(CreateRenderedPage);
        vRequest.previewBytes = null;
        vRequest.dataStream = new MemoryStream();
        // OnUploaded is set before SaveJpeg runs, so it is already in place whenever the request
        // calls it after uploading.
        vRequest.OnUploaded = new Action<Boolean>(vRequest.CreateSaveRequest);

        document.SaveJpeg(80, vPreview(), vRequest.dataStream, new Action<Boolean>(vRequest.UploadStream), false);
    }

    public void LicenseImageSvgButton_Click(object sender, RoutedEventArgs e)
    {
        SaveFileDialog vDialog = new SaveFileDialog { DefaultExt = StringTable.Get(-1126966073), Filter = StringTable.Get(-1126966054) };

        Nullable<Boolean> vResult = vDialog.ShowDialog();

        if (!vResult.HasValue || !vResult.Value)
            return;

        Stream vFileStream = vDialog.OpenFile();
        StreamWriter vWriter = new StreamWriter(vFileStream);
        vWriter.NewLine = StringTable.Get(-1127011719);

        // Only State.FileName is written as text, using the NewLine value set just above; the
        // writer's Close also closes the dialog stream.
        vWriter.Write(document.GetPage().State.FileName);
        vWriter.Close();
    }

    public void LicenseImageReceiptButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.GetPage() == null || document.GetPage().State == null)
            return;

        SaveRequest vData = document.GetPage().State;
        // The address is DataUriPrefix, then a fixed table string, then the state's ResultKey,
        // opened through the browser window's Navigate with a table-supplied target.
        String vUri = String.Concat(SaveRequest.DataUriPrefix, StringTable.Get(-1126966044), vData.ResultKey);

        HtmlPage.Window.Navigate(new Uri(vUri, UriKind.Absolute), StringTable.Get(-1127015241));
    }
    #endregion

    #region License Image panel
    public void ShowPreviewCard(String r0)
    {
        // Renders a fresh 60x60 layout from the shared app state with its current tint and wraps
        // its pixels in a bitmap of the same size.
        ArraySlice vBitmap = CloudWorkspace.AppState.CreateLayout(new Pair2<Int32, Int32>(60, 60), false, AngleSetting.None, CloudWorkspace.AppState.GetTint(), false, false).GetFirst();
        VisualKit.BitmapCanvas vCanvas = new VisualKit.BitmapCanvas(vBitmap.Items, 60, 60);
        previewImage.Source = vCanvas.Bitmap;
        footerText.Text = r0;

        // SetDetailPanel already closes any left panel, so the SelectItem(null) after it normally
        // finds nothing open and returns at once.
        SetDetailPanel(previewPanel.GetBorder());
        SelectItem(null);
    }

    #region License Panel > Tip Text

    public void ShowNotesPanel()
    {
        // Same pattern as ShowPreviewCard: fill the panel's content, show it on the right, and
        // make sure no left panel stays open.
        footerBorder.Child = CreateProductCard(StringTable.Get(-1127015088));
        SetDetailPanel(sidePanel.GetBorder());
        SelectItem(null);
    }

    public void ShowInfoPanel()
    {
        sideBorder.Child = CreateProductCard(StringTable.Get(-1127015070));
        SetDetailPanel(toolbarPanel.GetBorder());
        SelectItem(null);
    }
    #endregion
    #endregion

    #region Theme panel
    /// <summary>
    /// Builds a horizontal row of a palette swatch, rendered with arguments 10, 10, 3, 3, followed
    /// by the palette's name, or a table label when r0 is null.
    /// </summary>
    public StackPanel CreateLayoutPanel(ColorPalette r0, Boolean r1)
    {
        var vResult = new StackPanel();
        vResult.Orientation = Orientation.Horizontal;
        vResult.HorizontalAlignment = HorizontalAlignment.Left;

        Image vSwatch = r0.RenderSwatch(10, 10, 3, 3);
        vResult.Children.Add(vSwatch);

        vResult.Children.Add(new TextBlock
        {
            Text = r0 == null ? StringTable.Get(-1126966260) : r0.name,
            Style = (Style)Application.Current.Resources[StringTable.Get(-1127008002)],
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(3, 0, 3, 0)
        });

        // The swatch image is kept in the panel's Tag, so code holding the panel can reach the
        // image without searching its children.
        vResult.Tag = vSwatch;

        return vResult;
    }

    /// <summary>
    /// Adds one theme button per palette. Palette buttons regenerate the cloud with that palette
    /// when clicked, and a null palette adds the single button that opens the palette search menu.
    /// </summary>
    public void ApplyLayout(ColorPalette r0)
    {
        if (r0 != null)
        {
            ClientHelpers.IsDarkColor((Color)r0.background.ToColor());
        }

        Button vButton = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Style = (Style)Application.Current.Resources[r0 == null ? StringTable.Get(-1127008098) : StringTable.Get(-1126966247)], HorizontalContentAlignment = HorizontalAlignment.Left, Tag = r0, Visibility = Visibility.Visible };

        // A null palette produces a single button that opens the palette editor and focuses the
        // name box. It is added to themeAddButtonGrid rather than to the sorted list.
        if (r0 == null)
        {
            vButton.Content = StringTable.Get(-1126966260);

            vButton.Click += (n, m) =>
                {
                    if (document.IsBusy())
                    {
                        return;
                    }

                    SelectItem(colourLoversMenu.GetBorder());
                    colourLoversSearchBox.SelectAll();
                    colourLoversSearchBox.Focus();
                };

            themeAddButtonGrid.Children.Add(vButton);
            vButton.Margin = new Thickness(5);

            return;
        }

        vButton.Content = CreateLayoutPanel(r0, true);
        vButton.Click += (s, b) =>
            {
                if (document.IsBusy())
                {
                    return;
                }

                ColorPalette vFilter = (s as Button).Tag as ColorPalette;
                // The palette is read back from the clicked button's Tag rather than captured, so
                // the handler uses whatever palette the button currently carries.
                document.Generate(new CloudWorkspace.GenerationRequest { Palette = vFilter, UsePalette = true }, null, FilterFlag.Theme);
            };

        // The palette keeps a reference to its own button, linking palette and list entry both
        // ways.
        r0.host.actionButton = vButton;

        // Inserts the button before the first existing palette that does not sort before r0,
        // keeping themeStack ordered. Int32.MaxValue marks that an insert happened; otherwise the
        // button is appended at the end. Every child must be a Button tagged with a ColorPalette,
        // or the cast throws.
        var vInsertIndex = 0;
        // Example: children tagged P1 < P3 and an r0 of P2. P1 sorts before P2, so the index moves
        // to 1; P2 <= P3 inserts at 1. With an empty stack, the loop does not run and the button
        // is appended.
        foreach (UIElement vChild in themeStack.Children)
        {
            FrameworkExtensions.CastOrThrow<Button>(vChild);
            if (r0.CompareTo(FrameworkExtensions.CastOrThrow<ColorPalette>(FrameworkExtensions.CastOrThrow<Button>(vChild).Tag)) <= 0)
            {
                themeStack.Children.Insert(vInsertIndex, vButton);
                vInsertIndex = Int32.MaxValue;
                break;
            }

            vInsertIndex++;
        }

        if (vInsertIndex != Int32.MaxValue)
            themeStack.Children.Add(vButton);
    }

    #endregion
}
