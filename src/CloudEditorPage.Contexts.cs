/*
 * Nested state classes of CloudEditorPage that carry what asynchronous or event-driven steps need:
 * each holds a page reference plus the values for one operation and exposes the method handed to a
 * fetcher, background task, event or UI-thread invoke. Downloads of images, text and palettes go
 * through ImageFetcher, with progress wrapped in a fresh context object and passed to
 * ClientHelpers.InvokeOnUiThreadAndWait. A save first registers a SaveRequest in the page's
 * templatesByName and on its page view, and FileUploadJob later sets that request's outcome from
 * the server reply. LinkProvider pairs a global local-message receiver with a sender, so a share
 * link reaches whichever receiver name arrives as a message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Messaging;
using System.Windows.Resources;
using System.Xml;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// Links this page to another local-messaging endpoint: it listens under a random name and
    /// sends the latest queued message to a receiver whose name it learns from the first message it
    /// gets.
    /// </summary>
    public sealed class LinkProvider
    {
        /// <summary>
        /// Raw text of the most recent incoming message; SendPendingMessage filters it down to the
        /// target receiver name.
        /// </summary>
        private string receivedMessage;
        /// <summary>
        /// Only the latest queued message is kept; a newer QueueMessage call overwrites one that
        /// was not yet sent.
        /// </summary>
        private string outgoingMessage;
        private string receiverName;

        public LinkProvider(bool openChannel)
        {
            // The receiver name is a new GUID string with one table-defined substring removed,
            // lowercased, so it is made only of characters that SendPendingMessage's filter keeps.
            SetReceiverName(Guid.NewGuid().ToString().Replace(StringTable.Get(-1126997110), string.Empty).ToLower());
            // Global scope with AnyDomain lets a sender from any domain reach this receiver by
            // name; Listen must follow the handler hookup so no message is missed.
            LocalMessageReceiver receiver = new LocalMessageReceiver(GetReceiverName(), ReceiverNameScope.Global, LocalMessageReceiver.AnyDomain);
            receiver.MessageReceived += OnMessageReceived;
            receiver.Listen();
            if (openChannel)
            {
                // Navigates the browser to the channel URI, which carries the receiver name, in a
                // table-defined target window.
                HtmlPage.Window.Navigate(GetChannelUri(), StringTable.Get(-1127015241));
            }
        }

        public string GetReceiverName()
        {
            return receiverName;
        }

        private void SetReceiverName(string name)
        {
            receiverName = name;
        }

        public Uri GetChannelUri()
        {
            // The receiver name is appended to a fixed prefix, so the page opened at this URI can
            // read which receiver to answer.
            return new Uri(StringTable.Get(-1126972918) + GetReceiverName(), UriKind.RelativeOrAbsolute);
        }

        private void SendPendingMessage()
        {
            // Sends only when both a target and a message exist, so the call order does not
            // matter: whichever of QueueMessage and OnMessageReceived comes second triggers the
            // send. Neither field is cleared, so later calls send again.
            if (receivedMessage != null && outgoingMessage != null)
            {
                string target = string.Empty;
                // Keeps only ASCII digits and lowercase letters of the received text; for example
                // "Ab3-x" yields "b3x", since the uppercase A and the dash are dropped.
                foreach (char c in receivedMessage)
                {
                    if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z'))
                    {
                        target += c;
                    }
                }
                // A message with no usable characters produces no send.
                if (target == string.Empty)
                {
                    return;
                }
                // A new sender is built per send, aimed at the filtered name within a
                // table-defined receiver domain.
                LocalMessageSender sender = new LocalMessageSender(target, StringTable.Get(-1127007889));
                sender.SendAsync(outgoingMessage);
            }
        }

        public void QueueMessage(string message)
        {
            // Stores the message, then tries to send it at once; if no target name has arrived
            // yet, it goes out when one does.
            outgoingMessage = message;
            SendPendingMessage();
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Records the sender's message as the target name and sends any message already
            // queued.
            receivedMessage = e.Message;
            SendPendingMessage();
        }
    }

    private sealed partial class ImageLoadState
    {
        public CommandState Command;
        public string ImageName;
        public string FileFormat;

        /// <summary>
        /// Background-task entry point: builds the URL as prefix, ImageName, suffix and starts an
        /// ImageFetcher whose resulting stream goes to the page's OpenDownloadedPlayer, reporting
        /// progress through ReportProgress.
        /// </summary>
        public void DownloadImage(BackgroundTask task, DoWorkEventArgs e)
        {
            new ImageFetcher(new Uri(StringTable.Get(-1126973255) + ImageName + StringTable.Get(-1126973225), UriKind.Absolute), new Action<Stream>(Command.Page.OpenDownloadedPlayer), 0, new Action<int>(ReportProgress));
        }

        public void ReportProgress(int percent)
        {
            // A new context per call captures this percent together with both owners, so each UI
            // update carries its own value rather than reading a shared field.
            ImageLoadContext context = new ImageLoadContext();
            context.Owner = this;
            context.Loader = Command;
            context.Percent = percent;
            ClientHelpers.InvokeOnUiThreadAndWait(new Action(context.ShowProgress));
        }

        internal sealed partial class ImageLoadContext
        {
            public ImageLoadState Owner;
            public CommandState Loader;
            public int Percent;
        }
    }

    /// <summary>
    /// Carries one string for the page's status text so that ApplyText can be passed as a
    /// parameterless action.
    /// </summary>
    private sealed class ItemContext
    {
        public string text;
        public CloudEditorPage Page;

        public void ApplyText()
        {
            Page.statusText.Text = text;
        }
    }

    private sealed class PageInitState
    {
        public string fileName;
        public string StatusMessage;
        public bool isDefault;
        public string shapeName;
        public string fontName;
        public string paletteName;
        public Galtevik.AngleType? AngleType;
        public CloudEditorPage Page;

        /// <summary>
        /// Completion handler for an open-read download. A transport error throws out of the
        /// handler rather than showing a notice. Otherwise the result is read as a resource
        /// archive: one table-named entry is tried, then a second. If neither exists, entry.Stream
        /// throws inside the try and the notice naming fileName is shown. The same notice covers
        /// any failure in reading or in LoadCloud.
        /// </summary>
        public void OnResourceRead(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw new Exception(StringTable.Get(-1126972870));
            }
            try
            {
                // A null content type is passed, and the archive is kept so it can be handed to
                // LoadCloud below together with the entry bytes.
                StreamResourceInfo archive = new StreamResourceInfo(e.Result, null);
                StreamResourceInfo entry = Application.GetResourceStream(archive, new Uri(StringTable.Get(-1127018559), UriKind.Relative));
                if (entry == null)
                {
                    entry = Application.GetResourceStream(archive, new Uri(StringTable.Get(-1126972847), UriKind.Relative));
                }
                Stream data = entry.Stream;
                // The buffer is sized from the stream length, and Read is looped because one call
                // may return fewer bytes; if the stream ends early, the remaining bytes stay zero.
                byte[] bytes = new byte[data.Length];
                int offset = 0;
                while (offset < bytes.Length)
                {
                    int read = data.Read(bytes, offset, bytes.Length - offset);
                    if (read <= 0)
                    {
                        break;
                    }
                    offset += read;
                }
                // The archive goes along wrapped in a StreamResourceHolder, so the document can
                // reach the archive and not just the extracted bytes.
                Page.document.LoadCloud(bytes, new VisualKit.StreamResourceHolder(archive), null);
            }
            catch (Exception)
            {
                Page.ShowNotice(StringTable.Get(-1126972801) + fileName + StringTable.Get(-1126998009));
            }
        }

        public void FinishUpdate()
        {
            // An empty cloud is loaded only for the default case when the workspace has not loaded
            // yet; the status report runs in every case.
            if (isDefault && !CloudWorkspace.Loaded)
            {
                Page.document.LoadCloud((byte[])null, null, null);
            }
            Page.document.ReportStatus();
        }
    }

    private sealed partial class CommandState
    {
        public CloudEditorPage Page;
        public string imageName;

        /// <summary>
        /// Background-task entry point. The name is matched against three prefixes
        /// case-insensitively, and if none match the first prefix is put in front of the name as
        /// given, not the lowercased copy. The fetched text is loaded through ApplyLoadedContent,
        /// with progress sent through ReportProgress.
        /// </summary>
        public void FetchImage(BackgroundTask task, DoWorkEventArgs e)
        {
            string lowered = imageName.ToLower();
            if (!lowered.StartsWith(StringTable.Get(-1126973100)) && !lowered.StartsWith(StringTable.Get(-1126973082)) && !lowered.StartsWith(StringTable.Get(-1126973063)))
            {
                imageName = StringTable.Get(-1126973100) + imageName;
            }
            Page.ShowMessage(StringTable.Get(-1126973151) + imageName + StringTable.Get(-1126973302), true);
            // The name is passed through ClientHelpers.EncodeUrl before it goes into the URL.
            string encoded = ClientHelpers.EncodeUrl(imageName);
            new ImageFetcher(new Uri(StringTable.Get(-1126973311) + encoded, UriKind.Absolute), new Action<string>(ApplyLoadedContent), 0, new Action<int>(ReportProgress));
        }

        private void ApplyLoadedContent(string content)
        {
            Page.LoadFromText(content, false);
        }

        public void ReportProgress(int percent)
        {
            // Same pattern as the image loader: a per-call context holds the percent and is run
            // through InvokeOnUiThreadAndWait.
            RemoteLoadContext context = new RemoteLoadContext();
            context.Owner = this;
            context.Percent = percent;
            ClientHelpers.InvokeOnUiThreadAndWait(new Action(context.ShowProgress));
        }

        internal sealed partial class RemoteLoadContext
        {
            public CommandState Owner;
            public int Percent;
        }
    }

    private sealed class CloudGenerationRequest
    {
        public PageInitState Request;
        public bool isSubmitted;

        /// <summary>
        /// One-shot generation: once isSubmitted is set, further calls return at once. When a font
        /// name is given but not found in the registry, the method returns before setting the flag,
        /// so a later call can try again. Shape, angle, font group and palette go into one request,
        /// followed by the start text.
        /// </summary>
        public void SubmitRequest(string result)
        {
            if (isSubmitted)
            {
                return;
            }
            GlyphSpec glyph = null;
            if (Request.fontName != null)
            {
                // This lookup only decides whether to go on; the request itself uses
                // FindSingleGroup on the same name below.
                glyph = EntryRegistry.GetInstance().FindByName(Request.fontName);
                if (glyph == null)
                {
                    return;
                }
            }
            isSubmitted = true;
            CloudWorkspace.GenerationRequest generation = new CloudWorkspace.GenerationRequest();
            generation.Shape = ShapeCatalog.GetInstance().FindItem(Request.shapeName);
            generation.AngleType = Request.AngleType;
            generation.FontGroup = Request.fontName != null ? EntryRegistry.GetInstance().FindSingleGroup(Request.fontName) : null;
            generation.Palette = Request.paletteName != null ? PaletteStore.GetInstance().FindEntry(Request.paletteName, false) : null;
            // These four flags are passed to Generate with the request.
            FilterFlag[] flags = new FilterFlag[] { FilterFlag.Shape, FilterFlag.Angle, FilterFlag.Font, FilterFlag.Theme };
            Request.Page.document.Generate(generation, null, flags);
            Request.Page.LoadStartText(Request.StatusMessage);
        }
    }

    private sealed class CollectedResult
    {
        public Action<string> OnResult;
        public uint Key;
        public CloudEditorPage Page;

        /// <summary>
        /// Ignores null and empty results. OnResult runs before the result is stored under Key, so
        /// if the callback throws, nothing is recorded.
        /// </summary>
        public void AddResult(string result)
        {
            if (result != null && result != string.Empty)
            {
                OnResult(result);
                Page.uploadedResults.Add(Key, result);
            }
        }
    }

    private sealed class RenderRequest
    {
        public bool Randomize;
        public bool HasAngle;
        public bool useSize;
        public int Width;
        public int Height;
        public CloudEditorPage Page;

        /// <summary>
        /// With useSize the document renders raw pixels at Width by Height, honouring Randomize.
        /// Otherwise it builds a layout of that size, with the default angle only when HasAngle is
        /// set, and returns its first element. Randomize is not used on that path.
        /// </summary>
        public ArraySlice BuildResult()
        {
            if (useSize)
            {
                return Page.document.RenderPixels(Width, Height, Randomize);
            }
            AngleSetting? angle = null;
            if (HasAngle)
            {
                angle = AngleSetting.Default;
            }
            return Page.document.CreateLayout(new Pair2<int, int>(Width, Height), false, angle, null, false, true).GetFirst();
        }
    }

    private sealed class HistoryRestorer
    {
        public CloudEditorPage Page;
        public Stack<Pair2<string, string>> PendingItems;
        public Action<bool, string> OnComplete;

        /// <summary>
        /// On success, control goes back to RunNavigationStack with the same stack and callback, so
        /// the page walks the pending items one completion at a time. On failure the chain stops
        /// and the optional callback gets false and the message.
        /// </summary>
        public void OnCompleted(bool success, string message)
        {
            if (success)
            {
                Page.RunNavigationStack(PendingItems, OnComplete);
                return;
            }
            if (OnComplete != null)
            {
                OnComplete(false, message);
            }
        }
    }

    private sealed partial class SaveCloudRequest
    {
        public ItemFactory BytesProvider;
        public byte[] previewBytes;
        public MemoryStream dataStream;
        public Action<bool> OnUploaded;
        public CloudEditorPage Page;

        /// <summary>
        /// Runs after the image is encoded; on failure it returns before anything is registered. A
        /// fresh GUID-based id, redrawn until templatesByName lacks it, keys a new SaveRequest
        /// holding the stream bytes, preview bytes, tint colour and current page view. The request
        /// is stored in the map and as the page's State before the licence step starts, and that
        /// step continues in the context's SendRequestKey.
        /// </summary>
        public void CreateSaveRequest(bool success)
        {
            SaveContext context = new SaveContext();
            context.Owner = this;
            if (!success)
            {
                return;
            }
            string id;
            do
            {
                id = Guid.NewGuid().ToString().Replace(StringTable.Get(-1126997110), string.Empty).ToLower();
            }
            while (Page.templatesByName.ContainsKey(id));
            byte[] imageBytes = dataStream.ToArray();
            SaveRequest request = new SaveRequest();
            request.requestId = id;
            request.title = string.Empty;
            request.ImageBytes = imageBytes;
            request.ThumbnailBytes = previewBytes;
            request.State = SaveRequest.SaveState.NOT_ATTEMPTED;
            request.Options = new VisualKit.ArgbColor(Page.document.GetTintArgb());
            request.PageView = FrameworkExtensions.NotNull<PageView>(Page.document.GetPage());
            context.Request = request;
            Page.templatesByName.Add(id, context.Request);
            Page.document.GetPage().State = context.Request;
            Page.document.GetPage().PrepareLicenceSvg(new Action(context.SendRequestKey));
        }

        /// <summary>
        /// Order matters: the stream's current contents are copied out as the preview first, then
        /// the stream is rewound and the JPEG at quality 80 is written into the same stream,
        /// finishing in OnUploaded.
        /// </summary>
        public void UploadStream(bool success)
        {
            previewBytes = dataStream.ToArray();
            dataStream.Seek(0L, SeekOrigin.Begin);
            Page.document.SaveJpeg(80, BytesProvider(), dataStream, OnUploaded, false);
        }

        internal sealed partial class SaveContext
        {
            public SaveCloudRequest Owner;
            public SaveRequest Request;
        }
    }

    private sealed class ScriptCallback
    {
        public string callbackArgument;
        public ScriptObject Callback;

        /// <summary>
        /// Calls the script function with a table-defined status word chosen by success, then the
        /// message and the stored argument; with no callback set it does nothing.
        /// </summary>
        public void InvokeCallback(bool success, string message)
        {
            if (Callback != null)
            {
                Callback.InvokeSelf(success ? StringTable.Get(-1127009827) : StringTable.Get(-1127009094), message, callbackArgument);
            }
        }
    }

    private sealed class ButtonContext
    {
        public CloudEditorPage Page;
        public ToggleMode Mode;

        /// <summary>
        /// Toggle mode flips each row's button. Any other mode runs two passes. The first looks for
        /// any hidden entry. The second shows every row if one was hidden, otherwise hides every
        /// row. For example, three rows with one hidden all become shown, and three visible rows
        /// all become hidden. Each row must be a StackPanel whose first child is a Button, or the
        /// casts throw.
        /// </summary>
        public void UpdateButtonStates(object sender, RoutedEventArgs e)
        {
            bool anyHidden = false;
            foreach (UIElement row in Page.fontStack.Children)
            {
                Button button = FrameworkExtensions.CastOrThrow<Button>(FrameworkExtensions.CastOrThrow<StackPanel>(row).Children[0]);
                if (Mode == ToggleMode.Toggle)
                {
                    Page.ApplyToggle(button, ToggleMode.Toggle);
                }
                else
                {
                    GlyphSpec layer = GetEntryOf(button);
                    if (!layer.isVisible)
                    {
                        anyHidden = true;
                    }
                }
            }
            if (Mode != ToggleMode.Toggle)
            {
                foreach (UIElement row in Page.fontStack.Children)
                {
                    Button button = FrameworkExtensions.CastOrThrow<Button>(FrameworkExtensions.CastOrThrow<StackPanel>(row).Children[0]);
                    if (anyHidden)
                    {
                        Page.ApplyToggle(button, ToggleMode.Show);
                    }
                    else
                    {
                        Page.ApplyToggle(button, ToggleMode.Hide);
                    }
                }
            }
        }
    }

    private sealed class CallbackHolder
    {
        public CloudEditorPage Page;
        public Action<bool, string> OnDone;
    }

    private sealed class FileUploadJob
    {
        public CallbackHolder Context;
        public SaveRequest Request;

        /// <summary>
        /// Handles the upload reply. An empty reply, or a JSON object lacking either table-named
        /// key or with a status value other than the expected one, marks the request ERROR and
        /// reports false; the second case includes the raw reply. On success it stores the returned
        /// key, marks SUCCESS, outlines the page view in red at thickness 5, moves the page to its
        /// second step and reports true with the key.
        /// </summary>
        public void HandleResponse(string response)
        {
            if (response == null || response == string.Empty)
            {
                Request.State = SaveRequest.SaveState.ERROR;
                Context.OnDone(false, StringTable.Get(-1126973055));
                return;
            }
            // The parser's output must be a string-keyed dictionary; any other JSON shape makes
            // CastOrThrow throw rather than report an error.
            Dictionary<string, object> values = FrameworkExtensions.CastOrThrow<Dictionary<string, object>>(new JsonParser().Parse(response));
            if (!values.ContainsKey(StringTable.Get(-1126973011)) || !values.ContainsKey(StringTable.Get(-1126972994)) || values[StringTable.Get(-1126973011)].ToString() != StringTable.Get(-1126973008))
            {
                Request.State = SaveRequest.SaveState.ERROR;
                Context.OnDone(false, StringTable.Get(-1126972991) + response);
                return;
            }
            string key = values[StringTable.Get(-1126972994)].ToString();
            Request.ResultKey = key;
            Request.State = SaveRequest.SaveState.SUCCESS;
            FrameworkExtensions.NotNull<PageView>(Request.PageView).Outline.BorderBrush = new SolidColorBrush(Colors.Red);
            FrameworkExtensions.NotNull<PageView>(Request.PageView).Outline.BorderThickness = new Thickness(5.0);
            Context.Page.ShowSecondStep();
            Context.OnDone(true, key);
        }
    }

    private sealed class LoadContext
    {
        public int BlurValue;
        public int ThresholdValue;
        public CloudEditorPage Page;
        public Action<bool, string> OnRestored;

        /// <summary>
        /// Copies the stored blur and threshold values onto the page's two sliders.
        /// </summary>
        public void ApplySliderValues()
        {
            Page.blurSlider.Value = BlurValue;
            Page.thresholdSlider.Value = ThresholdValue;
        }

        public void RestoreSliders()
        {
            // Reapplies the image shape with false and forwards its outcome through
            // OnRestoreCompleted.
            Page.ApplyImageShape(false, new Action<bool, string>(OnRestoreCompleted));
        }

        /// <summary>
        /// Passes the restore result on.
        /// </summary>
        public void OnRestoreCompleted(bool success, string message)
        {
            if (OnRestored != null)
            {
                OnRestored(success, message);
            }
        }
    }

    private sealed class ImageRenderJob
    {
        public CallbackHolder Context;
        public Pair2<int, int> Size;

        /// <summary>
        /// Exports the current page as SVG at Size and always reports success, passing the markup
        /// as the message.
        /// </summary>
        public void Generate()
        {
            string markup = Context.Page.document.GetPage().ExportSvg(new Pair2<int, int>(Size.GetFirst(), Size.GetSecond()));
            Context.OnDone(true, markup);
        }
    }

    private sealed class AnimationState
    {
        public Storyboard storyboard;
        public Action OnCompleted;

        /// <summary>
        /// The storyboard is stopped before the optional completion action runs.
        /// </summary>
        public void OnStoryboardCompleted(object sender, EventArgs e)
        {
            storyboard.Stop();
            if (OnCompleted != null)
            {
                OnCompleted();
            }
        }
    }

    private sealed partial class ThemeBuildJob
    {
        public string SourceUrl;
        public CloudEditorPage Page;

        /// <summary>
        /// Background-task entry point: fetches the palette XML from SourceUrl with 20 as the
        /// fetcher's third argument and no progress callback.
        /// </summary>
        public void LoadPalette(BackgroundTask task, DoWorkEventArgs e)
        {
            Uri source = new Uri(SourceUrl, UriKind.Absolute);
            new ImageFetcher(source, new Action<string>(ParsePalette), 20, null);
        }

        /// <summary>
        /// A null download shows a notice and stops. Otherwise the XML is streamed with a stack of
        /// lowercased open element names. Each group element starts a new ColorScheme and pushes
        /// the previous one to the list, and text is routed by the innermost open element. The
        /// finished list is passed to ShowPalettes through InvokeOnUiThreadAndWait.
        /// </summary>
        private void ParsePalette(string xml)
        {
            if (xml == null)
            {
                Page.ShowNotice(StringTable.Get(-1126973376));
                return;
            }
            XmlParseContext context = new XmlParseContext();
            context.Owner = this;
            Stack<string> openElements = new Stack<string>();
            context.ColorGroups = new List<ColorScheme>();
            ColorScheme scheme = null;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string elementName = reader.Name.ToLower();
                            openElements.Push(elementName);
                            if (elementName == StringTable.Get(-1126973322))
                            {
                                if (scheme != null)
                                {
                                    context.ColorGroups.Add(scheme);
                                }
                                scheme = new ColorScheme();
                            }
                            break;
                        case XmlNodeType.EndElement:
                            openElements.Pop();
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            if (openElements.Count > 0)
                            {
                                string current = openElements.Peek();
                                if (current == StringTable.Get(-1126971512))
                                {
                                    scheme.SourceNote = reader.Value;
                                }
                                else if (current == StringTable.Get(-1126971492))
                                {
                                    scheme.SourceName = reader.Value;
                                }
                                else if (current == StringTable.Get(-1126971473))
                                {
                                    scheme.SourceTitle = reader.Value;
                                }
                                else if (current == StringTable.Get(-1126971483))
                                {
                                    // int.Parse throws FormatException on non-numeric text, and
                                    // nothing here catches it.
                                    scheme.BestScore = int.Parse(reader.Value);
                                }
                                else if (current == StringTable.Get(-1126971464))
                                {
                                    // A six-character value is read as three hex pairs, each pair
                                    // as high*16 + low, so digit values 15 and 15 give 255. A
                                    // value of any other length yields pure red, 255,0,0.
                                    string hex = reader.Value.ToLower();
                                    byte red = 255;
                                    byte green = 0;
                                    byte blue = 0;
                                    if (hex.Length == 6)
                                    {
                                        red = (byte)((Page.HexDigitValue(hex[0]) << 4) + Page.HexDigitValue(hex[1]));
                                        green = (byte)((Page.HexDigitValue(hex[2]) << 4) + Page.HexDigitValue(hex[3]));
                                        blue = (byte)((Page.HexDigitValue(hex[4]) << 4) + Page.HexDigitValue(hex[5]));
                                    }
                                    // Packs the colour as 0xRRGGBB with no alpha; for example red
                                    // 0, green 255, blue 128 gives 0x00FF80.
                                    uint color = (uint)red << 16 | (uint)green << 8 | blue;
                                    scheme.Samples.Add(color);
                                }
                            }
                            break;
                    }
                }
            }
            // The last scheme has no following group element to push it, so it is added here.
            if (scheme != null)
            {
                context.ColorGroups.Add(scheme);
            }
            ClientHelpers.InvokeOnUiThreadAndWait(new Action(context.ShowPalettes));
        }

        internal sealed partial class XmlParseContext
        {
            public ThemeBuildJob Owner;
            public List<ColorScheme> ColorGroups;
        }
    }

    private sealed class PageInitializer
    {
        public Action OnFinished;
        public CloudEditorPage Page;
        public bool addToHistory;

        /// <summary>
        /// Finishes a page load: makes the backdrop opaque, renders the preview, fits the view,
        /// resets the shared instance, records the document in history only when addToHistory is
        /// set, then raises a table-named script event.
        /// </summary>
        public void FinishLoading()
        {
            Page.document.GetBackdropElement().Opacity = 1.0;
            Page.document.GetBackdropElement().Opacity = 1.0;
            Page.RenderPreview();
            Page.FitToView();
            CloudEditorPage.Instance.Reset();
            if (addToHistory)
            {
                PageHistory.Instance().Open(Page.document);
            }
            CloudEditorPage.Instance.RaiseScriptEvent(StringTable.Get(-1126972949), StringTable.Get(-1126972934));
        }

        public void RunCallback()
        {
            OnFinished();
        }
    }

    private sealed class MessageDisplay
    {
        public CloudEditorPage Page;
        public string Title;

        /// <summary>
        /// Sets the popup text, then reapplies the filter for the popup's selected tab.
        /// </summary>
        public void ApplyTitle()
        {
            Page.popupMessageText.Text = Title;
            Page.HandleFilterChanged(Page.popupMessageMenu.GetSelectedTab());
        }
    }

    private sealed class NoticeDisplay
    {
        public CloudEditorPage Page;
        public string message;
        public bool isError;

        /// <summary>
        /// The fade is stopped first so a running fade does not carry over the new message. Errors
        /// stay at 0.8 opacity with no fade, while other messages start the fade again. The message
        /// is also raised as a script event in both cases.
        /// </summary>
        public void ShowStatus()
        {
            Page.messageText.Text = message;
            Page.EnsurePulseStoryboard(isError);
            Page.fadeStoryboard.Stop();
            if (isError)
            {
                Page.messageBorder.Opacity = 0.8;
            }
            else
            {
                Page.fadeStoryboard.Begin();
            }
            Page.RaiseScriptEvent(StringTable.Get(-1126971442), message);
        }
    }

    private sealed class ExportContext
    {
        public int Width;
        public int Height;
        public CloudEditorPage Page;
    }

    private sealed class ExportWriter
    {
        public ExportContext Size;
        public Stream Output;
        public StreamWriter writer;
        public bool ExportAsText;
        public bool ExportAsSvg;
        public bool ExportAsXml;
        public bool ExportAsPdf;
        public bool ExportAsHtml;

        /// <summary>
        /// Only the first set flag is used, in the order text, SVG, XML, PDF, HTML. The PDF branch
        /// uses a fixed 612 by 792 size, 8.5 by 11 inches at 72 points per inch, instead of Width
        /// and Height. The writer and then the output stream are closed even when no flag is set.
        /// </summary>
        public void WriteExport()
        {
            if (ExportAsText)
            {
                writer.Write(Size.Page.document.GetPage().ExportText(new Pair2<int, int>(Size.Width, Size.Height)));
            }
            else if (ExportAsSvg)
            {
                writer.Write(Size.Page.document.GetPage().ExportSvg(new Pair2<int, int>(Size.Width, Size.Height)));
            }
            else if (ExportAsXml)
            {
                writer.Write(Size.Page.document.GetPage().ExportXml(new Pair2<int, int>(Size.Width, Size.Height)));
            }
            else if (ExportAsPdf)
            {
                SaveContext document = new SaveContext();
                document.WritePdf(writer, new Pair2<int, int>(612, 792));
            }
            else if (ExportAsHtml)
            {
                writer.Write(Size.Page.document.GetPage().ExportHtml(new Pair2<int, int>(Size.Width, Size.Height), false));
            }
            writer.Close();
            Output.Close();
        }
    }

    private sealed class LinkPanelUpdater
    {
        public bool isBusy;
        public TextBlock StatusText;
        public LinkProvider MessageChannel;
        public LinkProvider SecondaryChannel;
        public HyperlinkButton ShareLink;
        public HyperlinkButton EmbedLink;
        public CloudEditorPage Page;

        /// <summary>
        /// Ignores clicks while a request is pending or after a link has been stored in the
        /// button's Tag, so one link is created at most once. The status text shows a red pending
        /// message until OnShareLinkCreated runs.
        /// </summary>
        public void OnShareClicked(object sender, RoutedEventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            if (ShareLink.Tag != null)
            {
                return;
            }
            isBusy = true;
            StatusText.Text = StringTable.Get(-1126971456);
            StatusText.Foreground = new SolidColorBrush(Colors.Red);
            Page.document.GetPage().PostShareLink(new Action<string>(OnShareLinkCreated), null, false);
        }

        /// <summary>
        /// Same guards as the share click, but checks the Tag of the button passed in and asks for
        /// the embed variant, true, finishing in OnEmbedLinkCreated.
        /// </summary>
        public void RequestShareLink(HyperlinkButton link)
        {
            if (isBusy)
            {
                return;
            }
            if (link.Tag != null)
            {
                return;
            }
            isBusy = true;
            StatusText.Text = StringTable.Get(-1126971456);
            StatusText.Foreground = new SolidColorBrush(Colors.Red);
            Page.document.GetPage().PostShareLink(new Action<string>(OnEmbedLinkCreated), null, true);
        }

        /// <summary>
        /// A null link leaves the Tag empty so the button can retry. Otherwise the generated link
        /// becomes the Tag and target and is queued on the message channel. Busy and status are
        /// reset in both cases.
        /// </summary>
        public void OnShareLinkCreated(string link)
        {
            if (link != null)
            {
                ShareLink.Tag = Page.GenerateCloud(link, Colors.White);
                ShareLink.NavigateUri = new Uri(Page.GenerateCloud(link, Colors.White));
                MessageChannel.QueueMessage(Page.GenerateCloud(link, Colors.White));
            }
            isBusy = false;
            StatusText.Text = string.Empty;
            StatusText.Foreground = new SolidColorBrush(Colors.Green);
        }

        /// <summary>
        /// Same as the share handler, but fills EmbedLink and queues on the secondary channel.
        /// </summary>
        public void OnEmbedLinkCreated(string link)
        {
            if (link != null)
            {
                EmbedLink.Tag = Page.GenerateCloud(link, Colors.White);
                EmbedLink.NavigateUri = new Uri(Page.GenerateCloud(link, Colors.White));
                SecondaryChannel.QueueMessage(Page.GenerateCloud(link, Colors.White));
            }
            isBusy = false;
            StatusText.Text = string.Empty;
            StatusText.Foreground = new SolidColorBrush(Colors.Green);
        }
    }

    private sealed class ExportSaver
    {
        public Stream Stream;

        /// <summary>
        /// Closes the stream whatever the flag says.
        /// </summary>
        public void CloseStreamOnSuccess(bool success)
        {
            Stream.Close();
        }

        public void CloseStreamOnError(bool success)
        {
            Stream.Close();
        }
    }

    private sealed class LinkButtonClickHandler
    {
        public LinkPanelUpdater Owner;
        public Action<HyperlinkButton> OnClick;

        public void HandleClick(object sender, RoutedEventArgs e)
        {
            // Hands the embed button to the configured action, normally a request for the embed
            // link.
            OnClick(Owner.EmbedLink);
        }
    }

    private sealed class CardContext
    {
        public string TextSuffix;
        public string CounterSuffix;
        public bool isSubmitting;
        public string ResultPrefix;
        public Button SubmitButton;
        public TextBox InputBox;
        public TextBlock PreviewText;
        public TextBlock CharacterCount;
        public Action OnTextChanged;
        public CloudEditorPage Page;
        public string ProductName;

        /// <summary>
        /// Skipped while a submission is running. The preview is the trimmed input plus
        /// CounterSuffix, limited to 140 characters, and the remaining count may go negative. For
        /// example, 120 characters plus a 25-character suffix gives 145, so -5 is shown in red and
        /// submit is disabled. The untrimmed input is kept in the box's Tag.
        /// </summary>
        public void UpdatePreview()
        {
            if (isSubmitting)
            {
                return;
            }
            string original = InputBox.Text;
            string preview = InputBox.Text.Trim() + CounterSuffix;
            bool tooLong = preview.Length > 140;
            CharacterCount.Text = StringTable.Get(-1126971393) + (140 - preview.Length).ToString() + StringTable.Get(-1126971401);
            CharacterCount.Foreground = new SolidColorBrush(tooLong ? Colors.Red : Colors.Black);
            SubmitButton.IsEnabled = !isSubmitting && !tooLong;
            PreviewText.Text = preview;
            InputBox.Tag = original;
        }

        public void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            OnTextChanged();
        }

        /// <summary>
        /// Does nothing while the document is busy or when either canvas side is under 10. The
        /// longer side is scaled to 1000 and the shorter side in proportion, so 400 by 300 becomes
        /// 1000 by 750 and 300 by 400 becomes 750 by 1000. After the upload starts, the input is
        /// locked with a red pending message.
        /// </summary>
        public void OnSubmitClicked(object sender, RoutedEventArgs e)
        {
            if (Page.document.IsBusy())
            {
                return;
            }
            if (Page.document.GetCanvasSize().Width < 10.0 || Page.document.GetCanvasSize().Height < 10.0)
            {
                return;
            }
            double width = 1000.0;
            double height = 1000.0;
            if (Page.document.GetCanvasSize().Width < Page.document.GetCanvasSize().Height)
            {
                width *= Page.document.GetCanvasSize().Width / Page.document.GetCanvasSize().Height;
            }
            else
            {
                height *= Page.document.GetCanvasSize().Height / Page.document.GetCanvasSize().Width;
            }
            int pixelWidth = (int)Math.Round(width);
            int pixelHeight = (int)Math.Round(height);
            ImageUploader.NavigateAndListen(ProductName, InputBox.Text.Trim() + TextSuffix, pixelWidth, pixelHeight, new Action(OnUploadComplete), null);
            isSubmitting = true;
            InputBox.Text = StringTable.Get(-1126971646);
            InputBox.Foreground = new SolidColorBrush(Colors.Red);
            InputBox.IsHitTestVisible = false;
            SubmitButton.IsEnabled = false;
        }

        /// <summary>
        /// Shows the finished message with ResultPrefix, then clears the detail panel after 3000
        /// ms.
        /// </summary>
        public void OnUploadComplete()
        {
            InputBox.Text = StringTable.Get(-1126971561) + ResultPrefix + StringTable.Get(-1126973302);
            ClientHelpers.StartTimer(3000, new Action(ClearStatus));
        }

        private void ClearStatus()
        {
            Page.SetDetailPanel((Border)null);
        }
    }

    private sealed class ActionContext
    {
        public CloudEditorPage Page;
        public Action OnComplete;
    }

    private sealed class ShapeSelectedHandler
    {
        public Action<EntryGroup> OnSelected;
    }

    private sealed class ImageReadyHandler
    {
        public Action<SvgPath> OnReady;
    }
}
