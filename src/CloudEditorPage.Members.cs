using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Printing;
using Galtevik.Visuals;

/// <summary>
/// The page members that the other parts call: the XAML handlers that MainPage forwards, the
/// loading of words and players, the script events, printing and the fit of the canvas.
/// </summary>
public sealed partial class CloudEditorPage : IEditorPage
{
    #region Script events
    /// <summary>
    /// Keeps a script function name given through MainPage.RegisterCallback; every later event is
    /// sent to it.
    /// </summary>
    public void AddScriptCallback(string function)
    {
        ScriptCallbacks.Add(function);
    }

    /// <summary>
    /// Calls each registered script function with the event name and its message, both as JSON
    /// strings.
    /// </summary>
    public void RaiseScriptEvent(string eventName, string message)
    {
        foreach (string function in ScriptCallbacks)
        {
            ClientHelpers.EvalScript(function + "(" + ClientHelpers.ToJsonString(eventName) + "," + ClientHelpers.ToJsonString(message) + ")");
        }
    }
    #endregion

    #region Loading
    internal void LoadButton_Click(object sender, RoutedEventArgs e)
    {
        SelectItem(loadMenu.GetBorder());
    }

    /// <summary>
    /// Reads the picked text file and makes its words the cloud's words.
    /// </summary>
    internal void LoadFileButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Filter = StringTable.Get(-1126970059);
        bool? picked = dialog.ShowDialog();
        if (picked != true || dialog.File == null)
        {
            return;
        }
        using (StreamReader reader = new StreamReader(ClientHelpers.ReadSelectedFile(dialog).GetSecond()))
        {
            LoadFromText(reader.ReadToEnd(), true);
        }
    }

    /// <summary>
    /// Fetches the page named in the address box on a background task (CommandState.FetchImage);
    /// its text then becomes the cloud's words.
    /// </summary>
    internal void LoadWebpageButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy() || FrameworkExtensions.IsBlank(webpageTextBox.Text.Trim()))
        {
            return;
        }
        CommandState command = new CommandState();
        command.Page = this;
        command.imageName = webpageTextBox.Text.Trim();
        new BackgroundTask(command.imageName, command.FetchImage, NoOpItemCallback, true).ProgressBar = progressBar;
    }

    /// <summary>
    /// Downloads the saved player named in the address box from the gallery on a background task
    /// (ImageLoadState.DownloadImage); OpenDownloadedPlayer then opens it.
    /// </summary>
    internal void LoadPlayerButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy() || FrameworkExtensions.IsBlank(webpageTextBox.Text.Trim()))
        {
            return;
        }
        ImageLoadState load = new ImageLoadState();
        load.Command = new CommandState();
        load.Command.Page = this;
        load.Command.imageName = load.ImageName = webpageTextBox.Text.Trim();
        new BackgroundTask(load.ImageName, load.DownloadImage, NoOpSelectionCallback, true).ProgressBar = progressBar;
    }

    internal void LoadEnterTextButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }
        LoadFromText(enterTextBox.Text, true);
    }

    internal void WebpageTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            LoadWebpageButton_Click(sender, null);
        }
    }

    /// <summary>
    /// Makes the text the cloud's words, on the UI thread (fetches call this from their worker).
    /// Text from a fetched page clears the address box once it is loaded; typed text and files
    /// (keepInput) leave the boxes as they are.
    /// </summary>
    public void LoadFromText(string text, bool keepInput)
    {
        Action<bool, string> done = keepInput ? new Action<bool, string>(NoOpStatusCallback) : ClearInputText;
        ClientHelpers.InvokeOnUiThreadAndWait(() => document.LoadWords(text, done));
    }

    /// <summary>
    /// The start-up text parameter: its words make the first cloud, once the generation that the
    /// start request queued before it has run.
    /// </summary>
    public void LoadStartText(string text)
    {
        ClientHelpers.BeginOnUiThread(() => LoadFromText(text, true));
    }

    /// <summary>
    /// Opens a downloaded player on the UI thread (StreamState.UploadStreamResource); the download
    /// worker waits until it is loaded.
    /// </summary>
    public void OpenDownloadedPlayer(Stream stream)
    {
        StreamState state = new StreamState();
        state.Owner = this;
        state.SourceStream = stream;
        ClientHelpers.InvokeOnUiThreadAndWait(new Action(state.UploadStreamResource));
    }
    #endregion

    #region Menus and locks
    internal void FontPickButton_Click(object sender, RoutedEventArgs e)
    {
        EntryRegistry.GetInstance();
        SelectItem(fontPopup.GetBorder());
    }

    internal void OptionButton_Click(object sender, RoutedEventArgs e)
    {
        SelectItem(optionsMenu.GetBorder());
    }

    /// <summary>
    /// Opens the save menu on its image tab, the way the licence button opens its own tab.
    /// </summary>
    internal void SaveAsImageButton_Click(object sender, RoutedEventArgs e)
    {
        OpenSaveMenuTab(StringTable.Get(-1126970533));
    }

    internal void FontLockButton_Click(object sender, RoutedEventArgs e)
    {
        ToggleFontLock(null);
    }

    /// <summary>
    /// Flips the font lock and swaps its icon, as ToggleThemeLock does for the theme.
    /// </summary>
    internal void ToggleFontLock(Action<bool, string> r0)
    {
        document.FontLocked = !document.FontLocked;
        fontLockImage.Source = document.FontLocked ? lockedIcon.Bitmap : (ImageSource)unlockedIcon;
        if (r0 != null)
        {
            r0(true, document.FontLocked ? StringTable.Get(-1126965406) : StringTable.Get(-1126965421));
        }
    }

    /// <summary>
    /// Applies another of the four orientations, picked at random, through SetAngle.
    /// </summary>
    internal void RespinOrientationButton_Click(object sender, RoutedEventArgs e)
    {
        int current = (int)document.GetAngleType();
        SetAngle((Galtevik.AngleType)((current + 1 + new Random().Next(3)) % 4), null);
    }

    /// <summary>
    /// Switches the words between dragging by hand (Edit) and hover highlighting (Browse).
    /// </summary>
    internal void LayoutEditButton_Click(object sender, RoutedEventArgs e)
    {
        if (document.IsBusy())
        {
            return;
        }
        SelectItem(null);
        document.Mode = document.GetLayoutMode() == LayoutMode.Edit ? LayoutMode.Browse : LayoutMode.Edit;
    }

    internal void ColourLoversSearchTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && !document.IsBusy())
        {
            RunSearch(ColourLoversSource.kKeyword);
        }
    }

    internal void ColourLoversManualTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ColourLoversManualAcceptButton_Click(sender, null);
        }
    }
    #endregion

    #region Saved player snippets
    /// <summary>
    /// The HTML object tag that embeds the saved player (the name box's file) at the given size.
    /// </summary>
    private string BuildObjectTag(string name, int width, int height)
    {
        return "<object data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"" + width + "\" height=\"" + height + "\"><param name=\"source\" value=\"" + HttpUtility.HtmlEncode(name) + StringTable.Get(-1126973225) + "\"/></object>";
    }

    /// <summary>
    /// A whole HTML page that holds only the embedded player.
    /// </summary>
    private string BuildPlayerPage(string name, int width, int height)
    {
        return "<html><body>" + BuildObjectTag(name, width, height) + "</body></html>";
    }
    #endregion

    #region Options
    /// <summary>
    /// The layout options, checked and committed as GetPrimaryFlags does the text options: the word
    /// count asks for new words, the layout settings for a new layout, the theme preference for a new
    /// theme, the font preference for a new font. The colour settings ask for nothing more: every
    /// layout picks the colours anew.
    /// </summary>
    private List<FilterFlag> GetSecondaryFlags()
    {
        List<FilterFlag> flags = new List<FilterFlag>();
        if (CommitChange(document.MaximumWordCount))
        {
            flags.Add(FilterFlag.Words);
        }
        if (CommitChange(document.Emphasis) | CommitChange(document.Tightness) | CommitChange(document.GetDejavu()) | CommitChange(document.GetScatter()) | CommitChange(document.GetHardBoundary()) | CommitChange(document.GetAllowReplication()))
        {
            flags.Add(FilterFlag.Layout);
        }
        document.GetColorVariation().Commit();
        document.GetBackgroundOpacity().Commit();
        document.GetUseSourceColor().Commit();
        document.GetUseCustomBackground().Commit();
        if (CommitChange(document.ThemePreference))
        {
            flags.Add(FilterFlag.Theme);
        }
        if (CommitChange(document.FontPreference))
        {
            flags.Add(FilterFlag.Font);
        }
        return flags;
    }

    /// <summary>
    /// True when the value changed since its last commit; it is committed either way.
    /// </summary>
    private static bool CommitChange<T>(ObservableValue<T> value) where T : IComparable
    {
        bool modified = value.IsModified();
        value.Commit();
        return modified;
    }

    /// <summary>
    /// Puts every option of the options menu back: to its initial value when enabled, else to its
    /// value at the last Accept, which drops the edits since then. Apply then asks for the new cloud.
    /// </summary>
    private void SetOptionsState(bool enabled)
    {
        document.ResetOptions(enabled);
    }
    #endregion

    #region View
    /// <summary>
    /// The main canvas takes the design's pixel size, and the zoom box fits it into the view and
    /// centres it.
    /// </summary>
    public void FitToView()
    {
        mainCanvas.Width = document.GetPixelWidth();
        mainCanvas.Height = document.GetPixelHeight();
        if (ZoomControl != null)
        {
            ZoomControl.Fit(RichZoom.FitMode.Reposition);
        }
    }

    internal void MainCanvasGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        FitToView();
    }

    /// <summary>
    /// Shows a 128-pixel thumbnail of the current cloud in the teaser button.
    /// </summary>
    public void RenderPreview()
    {
        ArraySlice pixels = CreatePreviewBitmap();
        FrameworkExtensions.CastOrThrow<Image>(zazzleTeaserButton.Content).Source = new VisualKit.BitmapCanvas(pixels.Items, pixels.Offset, pixels.Count).Bitmap;
    }

    /// <summary>
    /// The workspace's report on its design: a change by hand (modified) only refreshes the
    /// thumbnail; a finished layout is finished by PageInitializer once the work already queued on
    /// the dispatcher has run, and goes to the history when addToHistory is set.
    /// </summary>
    public void RefreshLayout(bool modified, bool addToHistory)
    {
        if (modified)
        {
            RenderPreview();
            return;
        }
        PageInitializer finish = new PageInitializer();
        finish.Page = this;
        finish.addToHistory = addToHistory;
        finish.OnFinished = new Action(finish.FinishLoading);
        ClientHelpers.BeginOnUiThread(new Action(finish.RunCallback));
    }

    /// <summary>
    /// A 256-pixel tile of diagonal stripes 8 pixels wide, half transparent: red for the interior
    /// of an image shape (true), grey for the exterior. The brush effect lays it over the image.
    /// </summary>
    private VisualKit.BitmapCanvas CreateTextureImage(bool interior)
    {
        VisualKit.BitmapCanvas texture = new VisualKit.BitmapCanvas(256, 256);
        int[] pixels = texture.Buffer.Pixels;
        int stripe = interior ? unchecked((int)0x80FF0000) : unchecked((int)0x80808080);
        for (int index = 0; index < pixels.Length; index++)
        {
            pixels[index] = (index % 256 + index / 256) / 8 % 2 == 0 ? stripe : 0;
        }
        texture.Invalidate();
        return texture;
    }

    /// <summary>
    /// Prints the design on one page: PrintContext lends the main canvas to the page and gives it
    /// back, with its transform and the backdrop opacity, when printing ends.
    /// </summary>
    public void PrintImage()
    {
        PrintContext context = new PrintContext();
        context.Owner = this;
        context.PrintRoot = FrameworkExtensions.CastOrThrow<Grid>(mainCanvas.Parent);
        context.PageTransform = mainCanvas.RenderTransform;
        context.RenderOrigin = mainCanvas.RenderTransformOrigin;
        if (document.GetBackdropElement() != null)
        {
            context.SavedOpacity = document.GetBackdropElement().Opacity;
        }
        PrintDocument printDocument = new PrintDocument();
        printDocument.PrintPage += context.LayoutPrintPage;
        printDocument.EndPrint += context.RestorePageAfterPrint;
        printDocument.Print(StringTable.Get(-1126970505));
    }
    #endregion

    // The closures that run on the UI thread for the background jobs.
    private sealed partial class ImageLoadState
    {
        internal sealed partial class ImageLoadContext
        {
            public void ShowProgress()
            {
                Loader.Page.progressBar.Value = Percent;
            }
        }
    }

    private sealed partial class CommandState
    {
        internal sealed partial class RemoteLoadContext
        {
            public void ShowProgress()
            {
                Owner.Page.progressBar.Value = Percent;
            }
        }
    }

    private sealed partial class SaveCloudRequest
    {
        internal sealed partial class SaveContext
        {
            /// <summary>
            /// The request is ready: its key goes to the page script (an event named like the
            /// licence tab), which uploads it under that key.
            /// </summary>
            public void SendRequestKey()
            {
                Owner.Page.RaiseScriptEvent(StringTable.Get(-1126970513), Request.requestId);
            }
        }
    }

    private sealed partial class ThemeBuildJob
    {
        internal sealed partial class XmlParseContext
        {
            /// <summary>
            /// The found palettes replace the listed rows, each drawn in the current mode.
            /// </summary>
            public void ShowPalettes()
            {
                Owner.Page.colourLoversResultStack.Children.Clear();
                foreach (ColorScheme scheme in ColorGroups)
                {
                    Owner.Page.colourLoversResultStack.Children.Add(Owner.Page.BuildPaletteRow(scheme));
                }
            }
        }
    }
}
