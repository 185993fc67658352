/*
 * Captures the editor's state as a snapshot, shows it as a clickable thumbnail, and can restore,
 * save or export it. The constructor reads every value from the IViewActions host and copies each
 * tile into a PageData. It then renders a scaled bitmap of the canvas and adds a bordered
 * thumbnail to the editor page; clicking it makes the host restore the snapshot. Render pushes the
 * stored values and rebuilt tiles back into the host. BuildManifest turns a snapshot into text,
 * Serialize scrambles that text into bytes, and SaveArchive stores those bytes with font data in
 * an archive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public sealed class PageView
{
    /// <summary>
    /// Source of every value the constructor reads and target of everything Render, the click
    /// handler and the exports call into.
    /// </summary>
    private IViewActions host;
    public ColorPalette Palette;
    public VisualKit.ArgbColor Tint;
    public byte Opacity;
    public int Dpi;
    public SvgPath Shape;
    public bool Selected;
    public Galtevik.AngleType Rotation;
    public Galtevik.AngleType Orientation;
    public CloudSize Frame;
    public string Caption;
    public Triple<double, double, double> Offsets;
    public DateTime Created;
    public UIElement Content;
    public EntryGroup FontGroup;
    /// <summary>
    /// Set outside the constructor. A SUCCESS state gives the thumbnail a red outline and makes
    /// Render show the second step.
    /// </summary>
    public SaveRequest State;
    public Border Outline;
    /// <summary>
    /// One PageData per host tile at construction. It is null when the host had no tiles, which
    /// makes Render return early and makes the other loops see no tiles.
    /// </summary>
    private PageData[] pages;
    public VisualKit.BitmapCanvas Surface;

    public PageView(IViewActions actions)
    {
        int num;
        Animator tile;
        PageData item;
        double widthRatio;
        double heightRatio;
        int thumbWidth;
        int thumbHeight;
        float scale;
        bool canvasAttached;
        int[] pixels;
        Image image;
        Image image2;
        Border border;
        // Created also dates the manifest entry that SaveArchive writes.
        this.Created = DateTime.Now;
        this.host = actions;
        this.Frame = new CloudSize(this.host.GetCloudSize());
        this.Palette = this.host.GetPalette();
        this.Tint = this.host.GetTint();
        this.Dpi = this.host.GetDpi();
        this.Opacity = (byte) this.host.GetBackgroundOpacity();
        this.Shape = this.host.GetCurrentShape();
        this.Selected = this.host.IsAlternateLayout();
        this.Rotation = this.host.GetAngleType();
        this.Orientation = this.host.GetOrientation();
        this.Caption = this.host.GetCaption();
        this.Content = null;
        this.FontGroup = EntryRegistry.GetInstance().ActiveGroup;
        if (this.host.GetTiles() == null)
        {
            // With no tiles, no thumbnail or border is built. Render then does nothing, and
            // CollectResources and BuildManifest find no tiles.
            this.pages = null;
        }
        else
        {
            this.pages = new PageData[this.host.GetTiles().Length];
            // Each Animator field is copied across. A tile without a Location gets offsets (0, 0),
            // which Render and Words later read as unplaced.
            for (num = 0; num < this.host.GetTiles().Length; num++)
            {
                tile = this.host.GetTiles()[num];
                item = new PageData {
                    Title = tile.Text,
                    Weight = tile.Weight,
                    Spans = tile.Frequency,
                    Anchor = tile.PixelBounds,
                    Align = tile.ColorOverride,
                    Note = tile.Description,
                    Tier = tile.TargetAngle,
                    Hint = tile.Tooltip,
                    Pinned = tile.IsSelected,
                    OffsetX = !tile.Location.HasValue ? 0 : tile.Location.Value.X,
                    OffsetY = !tile.Location.HasValue ? 0 : tile.Location.Value.Y,
                    Rank = tile.Rotation,
                    Accent = tile.Color,
                    Scale = tile.FontSize,
                    Resource = tile.FontEntry,
                    Label = tile.Label
                };
                this.pages[num] = item;
            }
            // The thumbnail keeps the canvas aspect and fits the 150-pixel box. Example: a 600 x
            // 300 canvas gives ratios 4 and 2, so the else branch makes it 150 x floor(300 / 4) =
            // 150 x 75, and scale 4 renders the canvas at a quarter size.
            widthRatio = ((double) this.host.GetPixelWidth()) / ((double) PageHistory.DefaultSize());
            heightRatio = ((double) this.host.GetPixelHeight()) / ((double) PageHistory.DefaultSize());
            if (widthRatio < heightRatio)
            {
                thumbHeight = PageHistory.DefaultSize();
                thumbWidth = (int) Math.Floor(((double) this.host.GetPixelWidth()) / heightRatio);
            }
            else
            {
                thumbWidth = PageHistory.DefaultSize();
                thumbHeight = (int) Math.Floor(((double) this.host.GetPixelHeight()) / widthRatio);
            }
            scale = (float) Math.Max(widthRatio, heightRatio);
            this.Surface = new VisualKit.BitmapCanvas(thumbWidth, thumbHeight);
            // A canvas that sits in the item collection is taken out for the render. Add
            // afterwards puts it back at the end of Children.
            canvasAttached = (this.host.GetCanvas() != null) && (this.host.GetCanvas().Parent != null);
            if (canvasAttached)
            {
                this.host.GetItemCollection().Children.Remove(this.host.GetCanvas());
            }
            pixels = this.Surface.GetPixels();
            // The whole bitmap is first filled with the tint as the background the canvas is drawn
            // over.
            ClientHelpers.FillRange<int>(pixels, 0, this.Surface.GetWidth() * this.Surface.GetHeight(), this.Tint.ToArgbInt());
            this.Surface.Invalidate();
            this.Surface.Render(this.host.GetCanvas(), new VisualKit.TransformBuilder().Scale(1f / scale, 1f / scale));
            if (canvasAttached)
            {
                this.host.GetItemCollection().Children.Add(this.host.GetCanvas());
            }
            image = new Image();
            image.Width = thumbWidth;
            image.Height = thumbHeight;
            image.Source = this.Surface.Bitmap;
            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;
            image2 = image;
            // Tag holds this snapshot so the click handler can recover it from the sender.
            border = new Border {
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(1.0),
                Child = image2,
                Tag = this
            };
            this.Outline = border;
            // Hovering gives a 5-pixel black outline, and MouseLeave below sets the resting look
            // again.
            this.Outline.MouseEnter += OnOutlineMouseEnter;
            this.Outline.MouseLeave += delegate (object sender, MouseEventArgs b) {
                // Leaving the border restores its idle look. A snapshot whose save request is in
                // Neon state keeps a thick red outline; all others return to a thin black one.
                bool saved = (this.State != null) && (this.State.State == SaveRequest.SaveState.SUCCESS);
                // Only a save request in SUCCESS gives 5 pixels in red. Every other case,
                // including a null State, gives 1 pixel in black, the look the border starts with.
                int thickness = saved ? 5 : 1;
                Color color = saved ? Colors.Red : Colors.Black;
                (sender as Border).BorderThickness = new Thickness((double) thickness);
                (sender as Border).BorderBrush = new SolidColorBrush(color);
            };
            // A click cancels pending host work before the snapshot in Tag is restored, then
            // resets the editor background to its defaults.
            this.Outline.MouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs b) {
                this.host.CancelPending();
                this.host.RestoreSnapshot(((Border) sender).Tag as PageView);
                CloudEditorPage.Instance.ApplyBackground(BackgroundSettings.Default);
            };
            CloudEditorPage.Instance.AddElement(this.Outline);
        }
        // This runs whether or not a thumbnail was built, so the new snapshot becomes the host's
        // page in both cases.
        this.host.SetPage(this);
        CloudEditorPage.Instance.ShowFirstStep();
    }

    private static void OnOutlineMouseEnter(object sender, MouseEventArgs e)
    {
        (sender as Border).BorderThickness = new Thickness(5.0);
        (sender as Border).BorderBrush = new SolidColorBrush(Colors.Black);
    }

    public void SaveArchive(Stream output, bool embedAll)
    {
        Archive file = Archive.Open(output, FileAccess.ReadWrite);
        MemoryStream stream = new MemoryStream();
        // The archive holds the host's current page, which need not be this one. When the host has
        // none, a new PageView is built, and its constructor also makes it the host's page and
        // adds its thumbnail to the editor.
        PageView view = this.host.GetPage();
        if (view == null)
        {
            view = new PageView(this.host);
        }
        new BinaryWriter(stream).Write(view.Serialize(embedAll));
        // Rewinds so that AddEntry reads the serialized bytes from the start.
        stream.Seek(0L, SeekOrigin.Begin);
        file.AddEntry(Archive.CompressionMethod.Deflate, StringTable.Get(-1127018559), stream, view.Created, null);
        stream.Close();
        Dictionary<string, GlyphSpec> resources = view.CollectResources();
        Dictionary<string, GlyphSpec>.Enumerator enumerator = resources.GetEnumerator();
        while (enumerator.MoveNext())
        {
            byte[] data;
            GlyphSpec spec = enumerator.Current.Value;
            // This must match the test in BuildManifest, so that every font the manifest lists by
            // label has an entry here. A spec that passes the test with null or empty data throws.
            if ((spec.kind == GlyphSpec.SourceKind.Data) || (embedAll && (spec.data != null)))
            {
                data = spec.data;
                if ((data == null) || (data.Length == 0))
                {
                    throw new Exception(StringTable.Get(-1127018513));
                }
                file.AddEntry(Archive.CompressionMethod.Deflate, StringTable.Get(-1127018750) + spec.label, new MemoryStream(data), DateTime.Now, null);
            }
        }
        file.Finish();
    }

    public byte[] Serialize(bool embedAll)
    {
        string manifest = this.BuildManifest(embedAll);
        // StreamWriter(Stream) writes UTF-8, which takes at most three bytes per UTF-16 char, so
        // this fixed buffer holds the whole text. Only the bytes up to Position are then copied
        // out.
        byte[] buffer = new byte[manifest.Length * 3];
        MemoryStream stream = new MemoryStream(buffer, true);
        StreamWriter writer = new StreamWriter(stream) {
            NewLine = StringTable.Get(-1127011719)
        };
        writer.Write(manifest);
        writer.Flush();
        byte[] encoded = new byte[stream.Position];
        Array.Copy(buffer, 0, encoded, 0, (int) stream.Position);
        writer.Close();
        int length = encoded.Length;
        // start picks where the data begins within the body. Example: length 8 gives (int)(64 *
        // 3.733) = 238, and 238 % 4 = 2, plus 8 / 4 = 2, so start = 4. A length below 2 makes
        // length / 2 zero, and the modulo throws DivideByZeroException.
        int start = Math.Abs((int) Math.Abs(length * length * 3.733) % (length / 2) + length / 4);
        byte[] result = new byte[length + 4];
        // A fixed 4-byte header comes before the scrambled body.
        result[0] = 0x54;
        result[1] = 0x56;
        result[2] = 0;
        result[3] = 1;
        int position = start;
        for (int i = 0; i < length; i++)
        {
            // Byte i is raised by i squared mod 256, wrapping at 256, and stored from start
            // onward. With length 8 and start 4, byte 0 lands unchanged in result[8], byte 3 lands
            // in result[11] raised by 9, and byte 4 wraps to result[4] raised by 16.
            int shift = (i * i) % 0x100;
            result[position + 4] = (byte) ((encoded[i] + shift) % 0x100);
            // The write position wraps to 0 at the data length, so each of the slots after the
            // header is filled exactly once.
            if ((position = position + 1) == length)
            {
                position = 0;
            }
        }
        return result;
    }

    /// <summary>
    /// Maps each distinct font name to the GlyphSpec of the first tile that uses it. A later tile
    /// whose spec has the same name is left out, so SaveArchive and BuildManifest see one entry per
    /// name.
    /// </summary>
    public Dictionary<string, GlyphSpec> CollectResources()
    {
        Dictionary<string, GlyphSpec> dictionary = new Dictionary<string, GlyphSpec>();
        foreach (PageData page in this.pages ?? new PageData[0])
        {
            GlyphSpec spec = page.Resource;
            if (!dictionary.ContainsKey(spec.GetName()))
            {
                dictionary.Add(spec.GetName(), spec);
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Builds the text manifest: orientation, shape, palette, background, frame, caption,
    /// attributes, resources, then one line per tile. The order here is the order of the output.
    /// </summary>
    public string BuildManifest(bool embedAll)
    {
        Dictionary<string, GlyphSpec> dictionary = this.CollectResources();
        // The palette line uses the palette's own background. The next line reads the host's live
        // background colour, and the attribute loop reads the host's live attributes, so neither
        // comes from this snapshot.
        VisualKit.ArgbColor background = this.Palette.background.ToColor();
        // Substring(1) drops the first character of the ToHex8 text; the tile colours below are
        // cut the same way.
        string path = background.ToHex8().Substring(1);
        ColorPalette.ColorCode data = new ColorPalette.ColorCode(this.host.GetBackgroundColor());
        string str2 = data.ToCode();
        string str3 = StringTable.Get(-1127011567);
        str3 = str3 + StringTable.Get(-1127018731);
        str3 = str3 + StringTable.Get(-1127018693) + FrameworkExtensions.ToLabel(this.Orientation) + StringTable.Get(-1127018682);
        str3 = str3 + StringTable.Get(-1127018657) + this.Shape.Name + StringTable.Get(-1127018682);
        str3 = str3 + StringTable.Get(-1127018646);
        str3 = str3 + this.Palette.name;
        str3 = str3 + StringTable.Get(-1127010547) + path;
        foreach (ColorPalette.ColorCode data2 in this.Palette.colors)
        {
            str3 = str3 + StringTable.Get(-1127010547) + data2.ToCode();
        }
        str3 = str3 + StringTable.Get(-1127018682);
        str3 = str3 + StringTable.Get(-1127018633) + str2 + StringTable.Get(-1127018682);
        str3 = str3 + StringTable.Get(-1127018849) + this.Frame.GetWidth() + StringTable.Get(-1127010547) + this.Frame.GetHeight() + StringTable.Get(-1127018841) + this.Frame.GetUnit() + StringTable.Get(-1127018682);
        str3 = str3 + StringTable.Get(-1127018817) + ClientHelpers.EncodeHtml(this.Caption) + StringTable.Get(-1127018682);
        foreach (Pair2<string, string> pair in this.host.GetAttributes())
        {
            str3 = str3 + StringTable.Get(-1127018803) + ClientHelpers.EncodeHtml(pair.GetFirst()) + StringTable.Get(-1127018788) + ClientHelpers.EncodeHtml(pair.GetSecond()) + StringTable.Get(-1127018682);
        }
        foreach (KeyValuePair<string, GlyphSpec> pair2 in dictionary)
        {
            GlyphSpec spec = pair2.Value;
            // A font whose bytes go into the archive is listed by label. Otherwise File kinds are
            // listed by source name and Installed or Embedded kinds by family name. Any other kind
            // writes nothing.
            if ((spec.kind == GlyphSpec.SourceKind.Data) || (embedAll && (spec.data != null)))
            {
                str3 = str3 + StringTable.Get(-1127018800) + spec.label + StringTable.Get(-1127018761);
            }
            else if (spec.kind == GlyphSpec.SourceKind.File)
            {
                str3 = str3 + StringTable.Get(-1127018995) + spec.sourceName + StringTable.Get(-1127018761);
            }
            else if (spec.kind == GlyphSpec.SourceKind.Installed)
            {
                str3 = str3 + StringTable.Get(-1127018995) + spec.typeface.Family.ToString() + StringTable.Get(-1127018761);
            }
            else if (spec.kind == GlyphSpec.SourceKind.Embedded)
            {
                str3 = str3 + StringTable.Get(-1127018995) + spec.typeface.Family.ToString() + StringTable.Get(-1127018761);
            }
        }
        foreach (PageData page in this.pages ?? new PageData[0])
        {
            // One line per tile, in pages order, with Note appended only when it is set. Tiles at
            // (0, 0) are written too.
            str3 = str3 + StringTable.Get(-1126998009) + page.Title + StringTable.Get(-1127018984) + page.OffsetX + StringTable.Get(-1127010547) + page.OffsetY + StringTable.Get(-1127010547) + page.Rank + StringTable.Get(-1127010547) + page.Scale + StringTable.Get(-1127010547) + page.Accent.ToHex8().Substring(1) + StringTable.Get(-1127010547) + page.Weight + StringTable.Get(-1127010547) + page.Resource.GetName();
            if (page.Note != null)
            {
                str3 = str3 + StringTable.Get(-1127018991) + page.Note;
            }
            str3 = str3 + StringTable.Get(-1127018682);
        }
        return (str3 + StringTable.Get(-1127011543));
    }

    /// <summary>
    /// Puts the snapshot back into the host in this order: page and step, options, background,
    /// palette, angles, font group, then the rebuilt tiles. Saved places are applied only after the
    /// new layout is set and validated.
    /// </summary>
    public void Render()
    {
        if (this.pages == null)
        {
            return;
        }
        IViewActions actions = this.host;
        if (actions.IsBusy())
        {
            return;
        }
        this.host.SetPage(this);
        if ((this.State != null) && (this.State.State == SaveRequest.SaveState.SUCCESS))
        {
            CloudEditorPage.Instance.ShowSecondStep();
        }
        else
        {
            CloudEditorPage.Instance.ShowFirstStep();
        }
        this.host.PrepareRestore();
        this.host.ApplyOptions(this.Frame, this.Shape, this.Selected, false);
        // The alpha is the host's current background opacity and the RGB is the stored tint. The
        // canvas brush is then built from the colour just committed.
        Color fromArgb = Color.FromArgb((byte) this.host.GetBackgroundOpacity(), this.Tint.Red, this.Tint.Green, this.Tint.Blue);
        this.host.CommitBackgroundColor((VisualKit.ArgbColor) fromArgb);
        this.host.GetCanvas().Background = new SolidColorBrush((Color) this.host.GetBackgroundColor());
        this.host.SetPalette(this.Palette);
        this.host.ApplyAngle(this.Rotation, false);
        this.host.ResetAngleType(this.Orientation);
        if (this.FontGroup != null)
        {
            EntryRegistry.GetInstance().SetActiveGroup(this.FontGroup);
        }
        Animator[] tiles = new Animator[this.pages.Length];
        int num = 0;
        foreach (PageData page in this.pages)
        {
            PointD? nullable = null;
            // Offsets of (0, 0) mean no place, so such a tile gets no SavedLocation. Location
            // starts null, Index counts from 1, and the int cast drops the fraction of Scale, so
            // 12.7 becomes 12.
            if ((page.OffsetX != 0) || (page.OffsetY != 0))
            {
                nullable = new PointD { X = page.OffsetX, Y = page.OffsetY };
            }
            Animator animator = new Animator {
                Rotation = page.Rank,
                Text = page.Title,
                Color = page.Accent,
                FontSize = (int) page.Scale,
                FontEntry = page.Resource,
                Location = null,
                SavedLocation = nullable,
                Index = num + 1,
                Weight = page.Weight,
                Frequency = page.Spans,
                PixelBounds = page.Anchor,
                ColorOverride = page.Align,
                Description = page.Note,
                TargetAngle = page.Tier,
                Tooltip = page.Hint,
                IsSelected = page.Pinned,
                Host = this.host,
                Label = page.Label
            };
            tiles[num++] = animator;
        }
        // The snapshot added to the tile history is taken after ClearTiles has run.
        this.host.ClearTiles();
        if (this.host.GetTileHistory() != null)
        {
            this.host.GetTileHistory().Add(this.host.GetTileSnapshot());
        }
        this.host.SetLayout(this.host.GetTilesFiltered(tiles, true));
        this.host.Validate();
        num = 0;
        // Places are set on every rebuilt Animator in tiles, not only on those GetTilesFiltered
        // kept, and only after SetLayout and Validate.
        while (num < this.pages.Length)
        {
            Animator animator2 = tiles[num];
            animator2.TrySetLocation(animator2.SavedLocation, true);
            num++;
        }
        // Arranging the grid, updating bounds, redrawing and setting flags happen once every tile
        // has its place.
        this.host.GetGrid().Arrange();
        this.host.GetGrid().UpdateBounds();
        this.host.Redraw();
        this.host.SetFlags(false, true);
    }

    /// <summary>The placed words as text, a line each: word, x, y, font size, angle, colour, font (tab-separated, fitted into size).</summary>
    public string ExportText(Pair2<int, int> size)
    {
        return this.Words(size, string.Empty, "{0}\t{1:0.#}\t{2:0.#}\t{3:0.#}\t{4}\t{5}\t{6}\n", string.Empty, false);
    }

    /// <summary>The exporter's HTML of the cloud, its div only; twoColor draws all words in the theme's first colour.</summary>
    public string ExportHtml(Pair2<int, int> size, bool twoColor)
    {
        return this.host.GetExporter().Export(size, twoColor);
    }

    /// <summary>The placed words as SVG (the licence panel's SVG button writes the same markup).</summary>
    public string ExportSvg(Pair2<int, int> size)
    {
        return this.Words(size, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\"><rect width=\"100%\" height=\"100%\" fill=\"{2}\"/>",
            "<text x=\"{1:0.#}\" y=\"{2:0.#}\" font-family=\"{6}\" font-size=\"{3:0.#}\" fill=\"{5}\" text-anchor=\"middle\" dominant-baseline=\"central\" transform=\"rotate({4} {1:0.#} {2:0.#})\">{0}</text>", "</svg>", true);
    }

    /// <summary>The placed words as XML: one word element each under a cloud element.</summary>
    public string ExportXml(Pair2<int, int> size)
    {
        return this.Words(size, "<cloud width=\"{0}\" height=\"{1}\" background=\"{2}\">", "<word text=\"{0}\" x=\"{1:0.#}\" y=\"{2:0.#}\" size=\"{3:0.#}\" angle=\"{4}\" color=\"{5}\" font=\"{6}\"/>", "</cloud>", true);
    }

    /// <summary>
    /// Fits the design into size as the exporter does. head gets width, height and tint; line gets
    /// each placed word's text, centre x and y, font size, angle, colour and font (a place of
    /// (0, 0) means none, as in Render); encode escapes the texts for markup.
    /// </summary>
    private string Words(Pair2<int, int> size, string head, string line, string tail, bool encode)
    {
        // s is the largest uniform scale that fits the frame into size. Example: an 800 x 600
        // frame fitted into 400 x 400 gives s = min(0.5, 0.667) = 0.5, so head gets 400 x 300, and
        // a tile at (200, 100) of size 30 comes out at (100, 50) with size 15. InvariantCulture
        // keeps a dot as the decimal mark in every locale.
        double s = Math.Min(size.GetFirst() / (double) this.Frame.GetWidth(), size.GetSecond() / (double) this.Frame.GetHeight());
        StringBuilder b = new StringBuilder().AppendFormat(CultureInfo.InvariantCulture, head, Math.Round(this.Frame.GetWidth() * s), Math.Round(this.Frame.GetHeight() * s), this.Tint.ToHex6());
        foreach (PageData page in this.pages ?? new PageData[0])
        {
            if ((page.OffsetX != 0) || (page.OffsetY != 0))
            {
                b.AppendFormat(CultureInfo.InvariantCulture, line, encode ? ClientHelpers.EncodeHtml(page.Title) : page.Title, page.OffsetX * s, page.OffsetY * s, page.Scale * s, page.Rank, page.Accent.ToHex6(), encode ? ClientHelpers.EncodeHtml(page.Resource.GetName()) : page.Resource.GetName());
            }
        }
        return b.Append(tail).ToString();
    }

    /// <summary>
    /// The licence step: the SVG of this design at its own size goes into the save request in
    /// State, whose FileName the licence panel's SVG button writes out; then done runs.
    /// </summary>
    public void PrepareLicenceSvg(Action done)
    {
        // A null State throws NullReferenceException here, and done is then never called.
        this.State.FileName = this.ExportSvg(new Pair2<int, int>(this.Frame.GetWidth(), this.Frame.GetHeight()));
        done();
    }

    /// <summary>
    /// Posts the cloud as the web publishing does (the player with this design, every font
    /// embedded when embed) and hands the server's answer to done as the link; null when the post
    /// fails or the answer is empty.
    /// </summary>
    public void PostShareLink(Action<string> done, Dictionary<string, string> headers, bool embed)
    {
        try
        {
            MemoryStream app = new MemoryStream();
            CloudEditorPage.Instance.WriteSignedStream(app, embed, false);
            Dictionary<string, object> data = new Dictionary<string, object> { { StringTable.Get(-1126965916), new FileContent { FileName = StringTable.Get(-1126965894), Data = app.ToArray() } } };
            // The answer reaches done through the delegate, with an empty answer turned into null.
            // Only exceptions raised while this method runs reach the catch.
            ImageUploader.PostWithHeaders(new Uri(StringTable.Get(-1126966004), UriKind.Absolute), data, headers, delegate (string link) { done(string.IsNullOrEmpty(link) ? null : link); });
        }
        catch (Exception)
        {
            done(null);
        }
    }

    /// <summary>
    /// A plain copy of one tile, filled from an Animator by the constructor and mapped back by
    /// Render. Title is Text, Rank is Rotation, Scale is FontSize, Accent is Color, Spans is
    /// Frequency, Anchor is PixelBounds, Align is ColorOverride, Note is Description, Tier is
    /// TargetAngle, Hint is Tooltip, Pinned is IsSelected and Resource is FontEntry. OffsetX and
    /// OffsetY come from Location.
    /// </summary>
    public sealed class PageData
    {
        public string Title;
        public int OffsetX;
        public int OffsetY;
        public int Rank;
        public int Weight;
        public int Spans;
        public Pair2<double, double>? Anchor;
        public VisualKit.ArgbColor? Align;
        public string Note;
        public int? Tier;
        public string Hint;
        public VisualKit.ArgbColor Accent;
        public double Scale;
        public GlyphSpec Resource;
        public string Label;
        public bool Pinned;
    }
}
