/*
 * Routes a named command and its argument string to the page's handlers, and reports each outcome
 * through a callback taking a success flag and a message string. Command names are compared for
 * equality against StringTable entries in one else-if chain, so the first match wins. Many
 * branches parse the argument as JSON into a string-keyed dictionary and pass it on to the
 * document workspace. Several wrap that work in try/catch and turn any exception into one shared
 * failure message. The render and upload branches finish asynchronously: they give a job a holder
 * carrying this page and the callback, and the job replies later.
 */
using System.Windows.Browser;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Reflection.Emit;
using System.Windows.Shapes;

public sealed partial class CloudEditorPage : IEditorPage
{

    /// <summary>
    /// Each branch either calls done itself or passes done on to a document or page method that
    /// receives it.
    /// </summary>
    public void DispatchCommand(string command, string argument, System.Action<bool, string> callback)
    {
        // A null callback is replaced with NoOpLogCallback, so every branch below can invoke done
        // without a null check.
        System.Action<bool, string> done = callback;
        if (done == null) done = NoOpLogCallback;
        // The holder pairs this page with the callback so that a job running after this method
        // returns can still reply; only the render and upload branches attach it.
        CallbackHolder holder = new CallbackHolder();
        holder.Page = this;
        holder.OnDone = done;
        // This guard runs before any command is matched, so while the host is unset, every
        // command, known or not, fails with the same message.
        if (IsHostUnset())
        {
            done(false, StringTable.Get(-1126969703));
            return;
        }

        if (command == StringTable.Get(-1126969668))
        {
            RespinTheme(done, argument);
        }
        else if (command == StringTable.Get(-1126969654))
        {
            RespinAuto(done);
        }
        else if (command == StringTable.Get(-1126969646))
        {
            RespinFont(done, argument);
        }
        else if (command == StringTable.Get(-1126969629))
        {
            RespinColor(done);
        }
        else if (command == StringTable.Get(-1126969615))
        {
            RespinLayout(done);
        }
        else if (command == StringTable.Get(-1126969828))
        {
            RespinAll(done);
        }
        else if (command == StringTable.Get(-1126969812))
        {
            // This branch has no try/catch, so an exception from parsing, casting or ApplySettings
            // leaves the method without reaching done.
            object parsed = new JsonParser().Parse(argument);
            System.Collections.Generic.Dictionary<string, object> settings = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
            document.ApplySettings(settings, done);
        }
        else if (command == StringTable.Get(-1126969796))
        {
            CollapsePanel(done);
        }
        else if (command == StringTable.Get(-1126969782))
        {
            ExpandPanel(done);
        }
        else if (command == StringTable.Get(-1126969768))
        {
            // GoBack's snapshot is restored into the document, and then the page background goes
            // back to Default.
            document.RestoreSnapshot(PageHistory.Instance().GoBack());
            Instance.ApplyBackground(BackgroundSettings.Default);
            Instance.ApplyBackground(BackgroundSettings.Default);
        }
        else if (command == StringTable.Get(-1126969754))
        {
            // GoForward mirrors the back branch: the snapshot is restored first, then the
            // background is reset.
            document.RestoreSnapshot(PageHistory.Instance().GoForward());
            Instance.ApplyBackground(BackgroundSettings.Default);
            Instance.ApplyBackground(BackgroundSettings.Default);
        }
        else if (command == StringTable.Get(-1126969740))
        {
            // Each entry's name is JSON-encoded, and a separator is added only once the
            // accumulator is non-empty. For entries a and b the result is opening + enc(a) +
            // separator + enc(b) + closing; an empty registry yields just opening + closing.
            string names = string.Empty;
            foreach (GlyphSpec glyph in EntryRegistry.GetInstance().Entries)
            {
                if (names != string.Empty) names += StringTable.Get(-1126997764);
                names += ClientHelpers.ToJsonString(glyph.GetName());
            }
            names = StringTable.Get(-1127011551) + names + StringTable.Get(-1127011492);
            done(true, names);
        }
        else if (command == StringTable.Get(-1126969983))
        {
            // Palette names are joined the same way as the entry names above, using the same
            // separator and wrapping strings.
            string paletteNames = string.Empty;
            foreach (ColorPalette palette in PaletteStore.GetInstance().Entries)
            {
                if (paletteNames != string.Empty) paletteNames += StringTable.Get(-1126997764);
                paletteNames += ClientHelpers.ToJsonString(palette.name);
            }
            paletteNames = StringTable.Get(-1127011551) + paletteNames + StringTable.Get(-1127011492);
            done(true, paletteNames);
        }
        else if (command == StringTable.Get(-1126969941))
        {
            // The invert flag is set on the document before RefreshBackgroundAndComplete, so the
            // refreshed background and the reply both follow the new setting.
            document.SetColorInvert(true);
            RefreshBackgroundAndComplete(done);
        }
        else if (command == StringTable.Get(-1126969935))
        {
            document.SetColorInvert(false);
            RefreshBackgroundAndComplete(done);
        }
        else if (command == StringTable.Get(-1126969897))
        {
            ShowOverlay(done);
        }
        else if (command == StringTable.Get(-1126969881))
        {
            HideOverlay(done);
        }
        else if (command == StringTable.Get(-1126969865))
        {
            ToggleThemeLock(done);
        }
        else if (command == StringTable.Get(-1126970105))
        {
            ToggleFontLock(done);
        }
        else if (command == StringTable.Get(-1126970090))
        {
            ToggleOrientationLock(done);
        }
        else if (command == StringTable.Get(-1126969719))
        {
            document.LoadWords(argument, done);
        }
        else if (command == StringTable.Get(-1126970080))
        {
            // The dialog uses a fixed filter and allows several files; success is reported once
            // ShowDialog returns, whatever its return value.
            System.Windows.Controls.OpenFileDialog dialog = new System.Windows.Controls.OpenFileDialog();
            dialog.Filter = StringTable.Get(-1126970059);
            dialog.Multiselect = true;
            dialog.ShowDialog();
            done(true, StringTable.Get(-1126970026));
        }
        else if (command == StringTable.Get(-1127020353))
        {
            document.Generate(argument, done);
        }
        else if (command == StringTable.Get(-1126969986))
        {
            object parsed = new JsonParser().Parse(argument);
            System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
            document.LoadWords(options, done);
        }
        else if (command == StringTable.Get(-1126970236))
        {
            object parsed = new JsonParser().Parse(argument);
            System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
            document.LoadShape(options, done);
        }
        else if (command == StringTable.Get(-1126970220))
        {
            // Any failure in parsing, casting or LoadSettings is caught and reported with the
            // shared failure message.
            try
            {
                object parsed = new JsonParser().Parse(argument);
                System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
                document.LoadSettings(options, null, done);
            }
            catch (System.Exception)
            {
                done(false, StringTable.Get(-1126970204));
            }
        }
        else if (command == StringTable.Get(-1126970165))
        {
            // The argument must be exactly two comma-separated integers, and the document must
            // validate. For example "800,600" exports at 800 by 600, while "800" or "800,600,1"
            // falls through to the failure reply.
            if (document.Validate() && argument != null)
            {
                string[] parts = argument.Split(',');
                int width, height;
                if (parts != null && parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height))
                {
                    string result = document.GetExporter().Export(new Pair2<int, int>(width, height), true);
                    done(true, result);
                    // Returning here keeps the failure reply below from also firing after a
                    // successful export.
                    return;
                }
            }
            done(false, StringTable.Get(-1126970149));
        }
        else if (command == StringTable.Get(-1126970144))
        {
            try
            {
                object parsed = new JsonParser().Parse(argument);
                System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
                // Options are read as strings and parsed with int.Parse; a missing key takes the
                // default. A non-string value becomes null through as, and int.Parse then throws
                // into the catch. The default 500 by 500 gives 250000 pixels, equal to the default
                // third value.
                int width = options.ContainsKey(StringTable.Get(-1127009690)) ? int.Parse(options[StringTable.Get(-1127009690)] as string) : 500;
                int height = options.ContainsKey(StringTable.Get(-1127009910)) ? int.Parse(options[StringTable.Get(-1127009910)] as string) : 500;
                int maxPixels = options.ContainsKey(StringTable.Get(-1127009896)) ? int.Parse(options[StringTable.Get(-1127009896)] as string) : 250000;
                // When the format key is absent, a fixed StringTable format is used.
                string format = options.ContainsKey(StringTable.Get(-1126970123)) ? options[StringTable.Get(-1126970123)] as string : StringTable.Get(-1126997613);
                string result = document.GetExporter().Export(document.ComputePoint(0d, 0d, 0d, (double)width, (double)height, (double)maxPixels), (string)null, format, false, true);
                done(true, result);
            }
            catch (System.Exception)
            {
                done(false, StringTable.Get(-1126970204));
            }
        }
        else if (command == StringTable.Get(-1126970366))
        {
            try
            {
                // The job keeps the holder so it can reach the page and the callback when Generate
                // runs later.
                ImageRenderJob job = new ImageRenderJob();
                job.Context = holder;
                // An empty argument is replaced by a fixed StringTable text before parsing, so
                // that case still yields an options dictionary.
                object parsed = new JsonParser().Parse(argument == string.Empty ? StringTable.Get(-1126970344) : argument);
                System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);
                // The defaults are 5000 by 5000, an area of 25000000, alongside a default third
                // value of 1000000. All three are passed to ComputePoint to size the job.
                int width = options.ContainsKey(StringTable.Get(-1126970351)) ? int.Parse(options[StringTable.Get(-1126970351)] as string) : 5000;
                int height = options.ContainsKey(StringTable.Get(-1126970336)) ? int.Parse(options[StringTable.Get(-1126970336)] as string) : 5000;
                int maxPixels = options.ContainsKey(StringTable.Get(-1126970320)) ? int.Parse(options[StringTable.Get(-1126970320)] as string) : 1000000;
                job.Size = document.ComputePoint(0d, 0d, 0d, (double)width, (double)height, (double)maxPixels);
                // On success this branch does not call done itself. The exporter is given the
                // job's Generate, and the job carries the holder.
                document.GetExporter().Export(new System.Action(job.Generate));
            }
            catch (System.Exception)
            {
                done(false, StringTable.Get(-1126970204));
            }
        }
        else if (command == StringTable.Get(-1126970301))
        {
            // A null argument skips the catalog lookup, and an unknown name also leaves shape
            // null; both cases fail with one message and return.
            SvgPath shape = argument == null ? null : ShapeCatalog.GetInstance().FindItem(argument);
            if (shape == null)
            {
                done(false, StringTable.Get(-1126970287));
                return;
            }
            // The request pairs the shape with its own aspect ratio, and the Shape and Aspect
            // flags are passed alongside it.
            document.Generate(
                new CloudWorkspace.GenerationRequest { Shape = shape, AspectRatio = shape.GetAspectRatio() },
                done, new FilterFlag[] { FilterFlag.Shape, FilterFlag.Aspect }
                );
        }
        else if (command == StringTable.Get(-1126970251))
        {
            document.Generate(argument);
        }
        else if (command == StringTable.Get(-1126968443))
        {
            // ComputePoint receives 100, 100, 10000 twice; 100 times 100 is 10000. The first slice
            // of the resulting layout supplies the pixels written as PNG.
            Pair2<int, int> size = document.ComputePoint(100d, 100d, 10000d, 100d, 100d, 10000d);
            ArraySlice pixels = document.CreateLayout(size, false, AngleSetting.Default, null, false, true).GetFirst();
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            PngWriter writer = new PngWriter(null);
            writer.WriteImage(pixels.Items, pixels.Offset, pixels.Count, stream);
            // The stream is rewound after writing; without the Seek, Read would start at the end
            // and return 0 bytes.
            stream.Flush();
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] bytes = new byte[stream.Length];
            // A short read, meaning fewer bytes than the stream length, is reported as failure
            // instead of encoding a partial image.
            if (stream.Read(bytes, 0, (int)stream.Length) != stream.Length)
            {
                done(false, StringTable.Get(-1126968425));
                return;
            }
            string encoded = System.Convert.ToBase64String(bytes);
            // Capacity allows one separator per 60 characters (1/60 is about 0.0167) plus 10
            // spare. For 120 base64 characters that is round(122 + 10) = 132.
            System.Text.StringBuilder wrapped = new System.Text.StringBuilder((int)System.Math.Round(encoded.Length * 1.0166666666666666 + 10));
            // The text is cut into 60-character chunks with a separator before every chunk but the
            // first. 130 characters give chunks of 60, 60 and 10 with two separators.
            for (int position = 0; position < encoded.Length; position += 60)
            {
                if (position != 0) wrapped.Append(StringTable.Get(-1127011719));
                wrapped.Append(encoded.Substring(position, System.Math.Min(60, encoded.Length - position)));
            }
            // The wrapped base64 is framed by fixed StringTable prefix and suffix strings before
            // it is returned.
            encoded = StringTable.Get(-1126968385) + wrapped.ToString() + StringTable.Get(-1126968361);
            done(true, encoded);
        }
        else if (command == StringTable.Get(-1126968321))
        {
            // The page's absolute URI is normalized by ColorFormatter.NormalizeAddress before the
            // document stores it.
            string pageUrl = ColorFormatter.NormalizeAddress(HtmlPage.Document.DocumentUri.AbsoluteUri);
            document.SetPageUrl(pageUrl);
        }
        else if (command == StringTable.Get(-1126968334)
                || command == StringTable.Get(-1126968571))
        {
            // Two command names share this handler. Every exception inside it, including the
            // deliberate throws below, becomes the shared failure message.
            try
            {
                object parsed = new JsonParser().Parse(argument);
                System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parsed);

                string kind = null;

                if (options.ContainsKey(StringTable.Get(-1127009772)))
                {
                    kind = options[StringTable.Get(-1127009772)] as string;
                }
                // A missing key or a non-string value leaves kind null, and IsBlank then rejects
                // it with its own message before any shape work starts.
                if (FrameworkExtensions.IsBlank(kind))
                {
                    done(false, StringTable.Get(-1126968557));
                    return;
                }

                // Two kinds build a path shape from the options; the second of them marks the path
                // as compound.
                if (kind == StringTable.Get(-1126968518)
                    || kind == StringTable.Get(-1127018567))
                {
                    string shapeName = null;
                    string pathData = null;
                    if (options.ContainsKey(StringTable.Get(-1127020444)))
                    {
                        shapeName = options[StringTable.Get(-1127020444)] as string;
                    }
                    if (options.ContainsKey(StringTable.Get(-1126968527)))
                    {
                        pathData = options[StringTable.Get(-1126968527)] as string;
                    }

                    // A missing or non-string name or path data is turned into an exception so the
                    // catch sends the failure reply.
                    if (FrameworkExtensions.IsBlank(shapeName) || FrameworkExtensions.IsBlank(kind) || FrameworkExtensions.IsBlank(pathData))
                        throw new System.Exception();

                    bool compound = kind == StringTable.Get(-1127018567);

                    VisualKit.DoubleRect bounds;
                    // ParseFigures also returns the path's bounds through the out parameter; those
                    // bounds are later given to SvgPath.Create.
                    PathFigureCollection figures = SvgPath.ParseFigures(pathData, out bounds, compound);
                    if (figures == null) throw new System.Exception();
                    PathGeometry newGeometry = new PathGeometry();
                    newGeometry.Figures = figures;
                    // With EvenOdd filling, regions covered by overlapping figures alternate
                    // between filled and empty, so inner contours appear as holes.
                    newGeometry.FillRule = FillRule.EvenOdd;
                    System.Windows.Shapes.Path newPath = new System.Windows.Shapes.Path();
                    newPath.Fill = new SolidColorBrush(Colors.Black);
                    newPath.Data = newGeometry;

                    // The black-filled path is wrapped as a Path-kind SvgPath under the given
                    // name, with scale 1 and the parsed bounds.
                    SvgPath customShape = SvgPath.Create(shapeName, null, SvgPath.ShapeKind.Path, 1d, new VisualKit.ElementWrapper(newPath, null), null, bounds, false);
                    if (customShape == null) throw new System.Exception();
                    // Once added to the catalog, the shape can be found by name through
                    // ShapeCatalog's FindItem, as in the shape-generation branch above.
                    ShapeCatalog.GetInstance().AddItem(customShape);
                    done(true, StringTable.Get(-1126973008));
                }

                else if (kind == StringTable.Get(-1126968508))
                {
                    // For this kind the whole options dictionary goes to LoadShape, which also
                    // receives done.
                    document.LoadShape(options, done);
                }

            }
            catch (System.Exception)
            {
                done(false, StringTable.Get(-1126970204));
            }
        }
        else if (command == StringTable.Get(-1126968488))
        {
            ColorPalette palette = null;
            // The palette is registered only when both the scheme parse and the full-layout
            // conversion succeed. If either returns null, palette stays null and the failure reply
            // is sent.
            ColorScheme scheme = ColorScheme.Parse(argument);
            if (scheme != null)
            {
                palette = scheme.ToPalette(ColorScheme.LayoutMode.Full);
                if (palette != null) PaletteStore.GetInstance().Register(palette);
            }
            if (palette != null)
            {
                done(true, StringTable.Get(-1126973008));
                return;
            }
            done(false, StringTable.Get(-1126968474));
            return;
        }
        else if (command == StringTable.Get(-1126968453))
        {
            // The background starts as Default, so a null, unknown or Default-matching argument
            // all end at Default. Matching ignores case because the argument is lowercased.
            BackgroundSettings background = BackgroundSettings.Default;
            string mode = argument == null ? string.Empty : argument.ToLower();
            if (mode == StringTable.Get(-1126968691)) background = BackgroundSettings.Light;
            else if (mode == StringTable.Get(-1126968704)) background = BackgroundSettings.Dark;
            else if (mode == StringTable.Get(-1126968681)) background = BackgroundSettings.Default;
            ApplyBackground(background);
            done(true, StringTable.Get(-1126973008));
        }
        else if (command == StringTable.Get(-1126968664))
        {
            // Only two lowercased values change the enabled state; any other value, including
            // null, leaves it as is and still reports success.
            string state = argument == null ? string.Empty : argument.ToLower();
            if (state == StringTable.Get(-1126968651))
                document.SetEnabled(true);
            else if (state == StringTable.Get(-1126968629))
                document.SetEnabled(false);
            done(true, StringTable.Get(-1126973008));
        }
        else if (command == StringTable.Get(-1126968640))
        {
            // An empty argument and any unmatched value both select Normal; only one value selects
            // Expanded.
            string view = argument == null ? string.Empty : argument.ToLower();
            if (view == string.Empty)
                document.SetViewMode(CloudWorkspace.ViewMode.Normal);
            else if (view == StringTable.Get(-1126968598))
                document.SetViewMode(CloudWorkspace.ViewMode.Expanded);
            else document.SetViewMode(CloudWorkspace.ViewMode.Normal);
        }
        else if (command == StringTable.Get(-1126968581))
        {
            FileUploadJob job = new FileUploadJob();
            job.Context = holder;
            JsonParser parser = new JsonParser();
            object parsed = parser.Parse(argument);
            // A null parse result or one that is not a string-keyed dictionary is rejected before
            // any field is read.
            if (parsed == null || !(parsed is System.Collections.Generic.Dictionary<string, object>))
            {
                done(false, StringTable.Get(-1126968828));
                return;
            }

            System.Collections.Generic.Dictionary<string, object> options = FrameworkExtensions.CastOrThrow<System.Collections.Generic.Dictionary<string, object>>(parser.Parse(argument));
            // Each field is looked up separately and is null when its key is absent, so presence
            // and type can be checked one by one below.
            object keyValue = options.ContainsKey(StringTable.Get(-1126968786)) ? options[StringTable.Get(-1126968786)] : null;
            object titleValue = options.ContainsKey(StringTable.Get(-1126968799)) ? options[StringTable.Get(-1126968799)] : null;
            object altTitleValue = options.ContainsKey(StringTable.Get(-1126968783)) ? options[StringTable.Get(-1126968783)] : null;
            object firstNumberValue = options.ContainsKey(StringTable.Get(-1126968767)) ? options[StringTable.Get(-1126968767)] : null;
            object firstTextValue = options.ContainsKey(StringTable.Get(-1126968750)) ? options[StringTable.Get(-1126968750)] : null;
            object secondNumberValue = options.ContainsKey(StringTable.Get(-1126968730)) ? options[StringTable.Get(-1126968730)] : null;
            object publicValue = options.ContainsKey(StringTable.Get(-1126968710)) ? options[StringTable.Get(-1126968710)] : null;
            object secondTextValue = options.ContainsKey(StringTable.Get(-1126968947)) ? options[StringTable.Get(-1126968947)] : null;

            // Every check only clears valid, so all problems are gathered before a single failure
            // reply. The key, the public flag and the first text are required strings.
            bool valid = true;
            string title = null;
            string altTitle = null;
            int secondNumber = 0;
            int firstNumber = 0;
            string secondText = null;
            string firstText = null;
            bool isPublic = false;

            if (publicValue == null || !(publicValue is string))
            {
                valid = false;
            }
            if (keyValue == null || !(keyValue is string))
            {
                valid = false;
            }
            if (firstTextValue == null || !(firstTextValue is string))
            {
                valid = false;
            }
            if (titleValue != null)
            {
                title = titleValue as string;
                if (title == null) valid = false;
            }
            if (altTitleValue != null)
            {
                altTitle = altTitleValue as string;
                if (altTitle == null) valid = false;
            }
            // Exactly one of title and altTitle must be given. Both missing or both present makes
            // the request invalid.
            if (title == null && altTitle == null)
            {
                valid = false;
            }
            else if (title != null && altTitle != null)
            {
                valid = false;
            }
            // Numbers may arrive as int or as numeric strings: "12" gives 12, "abc" marks the
            // request invalid, and an absent value stays 0.
            if (secondNumberValue != null)
            {
                if (secondNumberValue is int)
                {
                    secondNumber = (int)secondNumberValue;
                }
                else if (!int.TryParse(secondNumberValue as string, out secondNumber))
                {
                    valid = false;
                }
            }
            if (firstNumberValue != null)
            {
                if (firstNumberValue is int)
                {
                    firstNumber = (int)firstNumberValue;
                }
                else if (!int.TryParse(firstNumberValue as string, out firstNumber))
                {
                    valid = false;
                }
            }
            if (firstTextValue != null)
            {
                firstText = firstTextValue as string;
            }
            if (secondTextValue != null)
            {
                secondText = secondTextValue as string;
                if (secondText == null) valid = false;
            }
            if (publicValue != null)
            {
                // The request is public only when the string equals one fixed StringTable value;
                // any other string gives false.
                isPublic = (publicValue as string) == StringTable.Get(-1127009827);
            }

            if (!valid)
            {
                done(false, StringTable.Get(-1126968828));
                return;
            }

            // After validation exactly one of title and altTitle is non-null, so the ?? operator
            // selects whichever was supplied.
            string key = FrameworkExtensions.NotNull<object>(keyValue) as string,
                uploadTitle = FrameworkExtensions.NotNull<object>(title ?? altTitle) as string;

            // Upload needs a stored template under this key; an unknown key fails with a message
            // that places the key between two fixed strings.
            if (!templatesByName.ContainsKey(key))
            {
                done(false, StringTable.Get(-1126968932) + key + StringTable.Get(-1126968941));
                return;
            }

            // The stored template's SaveRequest is marked Uploading and given the chosen title and
            // visibility before the post is built.
            job.Request = FrameworkExtensions.NotNull<SaveRequest>(templatesByName[key]);
            job.Request.State = SaveRequest.SaveState.Uploading;
            job.Request.title = uploadTitle;
            job.Request.IsPublic = isPublic;

            byte[] imageBytes = FrameworkExtensions.NotNull<byte[]>(job.Request.ImageBytes);
            string uploadUrl = SaveRequest.DataUriPrefix + StringTable.Get(-1126968899);
            // The address is formed from SaveRequest.DataUriPrefix plus a fixed suffix and must
            // parse as an absolute URI.
            System.Uri uploadUri = new System.Uri(uploadUrl, UriKind.Absolute);
            // Form fields carry the title, the options as six-digit hex, the image bytes under a
            // fixed file name, both numbers as decimal strings and both texts. The second text may
            // be null when it was not supplied.
            var fields = new System.Collections.Generic.Dictionary<string, object>();
            fields.Add(StringTable.Get(-1126968866), uploadTitle);
            fields.Add(StringTable.Get(-1126968852), job.Request.Options.ToHex6());
            fields.Add(StringTable.Get(-1126968508), new FileContent { FileName = StringTable.Get(-1126968863), Data = imageBytes });
            fields.Add(StringTable.Get(-1126968767), firstNumber.ToString());
            fields.Add(StringTable.Get(-1126968730), secondNumber.ToString());
            fields.Add(StringTable.Get(-1126968750), firstText);
            fields.Add(StringTable.Get(-1126968947), secondText);
            // The response goes to the job's HandleResponse; done is not called here, and the job
            // holds the holder with the callback.
            ImageUploader.Post(
                uploadUri, fields, new System.Action<string>(job.HandleResponse)
                );
        }
        else if (command == string.Empty)
        {
            // An empty command name treats the argument as a navigation path, parses it and runs
            // the resulting stack with done.
            RunNavigationStack(ParseNavigationPath(argument), done);
        }
    }

}
