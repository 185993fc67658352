using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Xunit;

public class WorkspaceJobsTests : IDisposable
{
    const string Font = "<svg><font id='Box' horiz-adv-x='600'><font-face units-per-em='1000' ascent='800' descent='-200'/><missing-glyph d='M50 0H550V700H50Z'/></font></svg>";
    const string Text = "cloud cloud cloud cloud words words words shape shape font font vector page test";

    static bool Run(Action<Action<bool, string>> start)
    {
        bool? ok = null;
        start((success, status) => ok = success);
        Deployment.Current.Dispatcher.Run();
        return ok == true;
    }

    // The page's constructor stops at a hidden link after setting CloudEditorPage.Instance, which
    // the registries call back into; the font is added as CloudWorkspace.AddFont adds an SVG font.
    // Level words keep the spiral searches short.
    static CloudWorkspace Cloud(string text = Text)
    {
        if (CloudEditorPage.Instance == null)
        {
            var app = new Galtevik.App();
            app.RaiseStartup();
            Assert.Throws<UriFormatException>(() => ((Galtevik.MainPage)app.RootVisual).RaiseLoaded());
        }
        var registry = EntryRegistry.GetInstance();
        registry.TryAddEntry(new GlyphSpec(null, Encoding.UTF8.GetBytes(Font), null, false, new VectorFont(Font)));
        registry.SetActiveGroup(registry.FindSingleGroup("Box"));
        var document = new CloudWorkspace(new Grid(), new CloudSize("1:1", 700, 700), 1);
        document.ApplyAngle(Galtevik.AngleType.Horizontal, true);
        Assert.True(Run(done => document.Generate(text, done)));
        return document;
    }

    // The next test starts its own page, as StartTests does.
    public void Dispose() { CloudEditorPage.Instance = null; }

    // The cells that each placed word's runs (its ink and spacing) cover on the canvas.
    static (int X, int Y)[] Cells(CloudWorkspace d) => d.GetTiles().Where(a => a.Location.HasValue).SelectMany(a =>
    {
        var p = a.GetFirstPlacement();
        return p.GetRows().SelectMany(r => Enumerable.Range(r.Red, r.Blue).Select(x => ((int)a.Location.Value.X - p.GetOffsetX() + x, (int)a.Location.Value.Y - p.GetOffsetY() + r.Green)));
    }).ToArray();

    // Each finished layout takes a snapshot of the design (PageHistory.Open, from
    // PageInitializer.FinishLoading). The snapshot hands itself to the document, then updates the
    // licence panel, which the page binds after its stop, and throws there.
    static PageView Snapshot(CloudWorkspace d)
    {
        Assert.Throws<NullReferenceException>(() => PageHistory.Instance().Open(d));
        return d.GetPage();
    }

    // The snapshot saved into an empty app package, as the app export saves it.
    static StreamResourceInfo Saved(PageView view)
    {
        var package = new MemoryStream();
        Archive.CreateWithComment(package, "").Finish();
        var file = new MemoryStream();
        file.Write(package.ToArray());
        view.SaveArchive(file, true);
        return new StreamResourceInfo(new MemoryStream(file.ToArray()), null);
    }

    static (string Text, PointD? Place, int Colour)[] Words(CloudWorkspace d) => d.GetTiles().Select(a => (a.Text, a.Location, a.Color.ToArgbInt())).OrderBy(w => w.Text).ToArray();

    static bool InTheme(ColorPalette theme, Animator a) => theme.colors.Any(c => c.ToColor().ToArgbInt() == a.Color.ToArgbInt());

    [Fact]
    public void TextMakesACloudWhoseWordsLieOnTheCanvasWithoutOverlapping()
    {
        var d = Cloud();
        Assert.False(d.IsBusy());
        Assert.Equal(new[] { "cloud", "font", "page", "shape", "test", "vector", "words" }, d.GetTiles().Where(a => a.Location.HasValue).Select(a => a.Text).OrderBy(t => t));
        var cells = Cells(d);
        Assert.Equal(cells.Length, cells.Distinct().Count());
        Assert.True(cells.All(c => c.X >= 0 && c.Y >= 0 && c.X < 700 && c.Y < 700));
    }

    [Fact]
    public void CloudImageIsInkedOnlyWhereWordsAreAndItsPngReadsBack()
    {
        var d = Cloud();
        var image = d.RenderPixels(700, 700, true);
        int background = d.GetTint().ToArgbInt();
        var cells = Cells(d).ToHashSet();
        var inked = Enumerable.Range(0, image.Items.Length).Where(i => image.Items[i] != background).ToArray();
        Assert.InRange(inked.Length, cells.Count / 2, cells.Count);
        Assert.True(inked.All(i => cells.Contains((i % 700, i / 700))));
        var png = new MemoryStream();
        bool? saved = null;
        d.SavePng(image, png, ok => saved = ok, false);
        png.Position = 0;
        Assert.True(saved);
        Assert.Equal(image.Items, new VisualKit.BitmapCanvas(png).GetPixels());
    }

    [Fact]
    public void HtmlExportHasOneSpanPerPlacedWord()
    {
        var d = Cloud();
        string html = d.GetExporter().Export(new Pair2<int, int>(350, 350), false);
        Assert.Equal(d.GetTiles().Count(a => a.Location.HasValue), html.Split("<span").Length - 1);
        Assert.Contains(">cloud</span>", html);
    }

    // ShapeCatalog.AddItem needs the page's shape menu (bound after the constructor's stop), so
    // the shape goes straight into the request, as LoadShape hands on an image shape.
    [Fact]
    public void PathShapeLaysTheWordsOutInsideIt()
    {
        var d = Cloud();
        var shape = SvgPath.Create("V", null, SvgPath.ShapeKind.Path, 1, "M0 0L100 0L50 100Z", null, true);
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Shape = shape, AspectRatio = shape.GetAspectRatio() }, done, FilterFlag.Shape)));
        var grid = d.GetGrid();
        Assert.False(grid.InShape(0, d.GetPixelHeight() - 1));
        Assert.Equal(7, d.GetTiles().Count(a => a.Location.HasValue));
        Assert.True(Cells(d).All(c => grid.InShape(c.X, c.Y)));
    }

    // ShapeCatalog.AddItem puts a shape into the group of its kind and hands it to the page's shape
    // menu, whose first row needs the action panel that the constructor binds after its stop; the menu's
    // button shows the shape's preview (RenderImage) in the colour of its kind.
    [Fact]
    public void PathAndImageShapesJoinTheCustomAndImageGroupsAndShowTheirPreviews()
    {
        Cloud();
        var picture = new VisualKit.BitmapCanvas(80, 60);
        Array.Fill(picture.GetPixels(), unchecked((int)0xFF000000));
        var path = SvgPath.Create("V", null, SvgPath.ShapeKind.Path, 1, "M0 0L100 0L50 100Z", null, true);
        var image = SvgPath.Create("Picture", null, SvgPath.ShapeKind.kMask, 1, new VisualKit.ElementWrapper(new Image { Width = 80, Height = 60, Source = picture.Bitmap }, null), picture, new VisualKit.DoubleRect(0, 0, 80, 60), false);
        foreach (var (shape, kind, colour) in new[] { (path, SvgPath.ShapeKind.Custom, 0xFF7777FF), (image, SvgPath.ShapeKind.Image, 0xFFFFAAAA) })
        {
            Assert.Throws<NullReferenceException>(() => ShapeCatalog.GetInstance().AddItem(shape));
            Assert.Equal(kind, shape.Group.Kind);
            var preview = ((WriteableBitmap)shape.RenderImage(20, 20, false).Source).Pixels;
            Assert.Equal(unchecked((int)colour), preview[10 * 20 + 10]);
            Assert.Equal(-1, preview[0]);
        }
    }

    // Show shape redraws the page's preview, RenderPixels(128, 128, true): where no word lies, the
    // shape's colour shows a quarter strong over the background, which stays outside the shape.
    [Fact]
    public void ShownShapeLiesFaintlyBehindTheWordsOfThePreview()
    {
        var d = Cloud();
        VisualKit.ArgbColor back = d.GetTint(), shape = d.CurrentImage().GetSecond();
        int[] hidden = d.RenderPixels(128, 128, true).Items;
        d.SetShapeShown(true);
        int[] shown = d.RenderPixels(128, 128, true).Items;
        int Faint(byte over, byte under) => (over * 64 + under * 191) / 255;
        int faint = 255 << 24 | Faint(shape.Red, back.Red) << 16 | Faint(shape.Green, back.Green) << 8 | Faint(shape.Blue, back.Blue);
        Assert.Equal(new[] { back.ToArgbInt(), faint }.OrderBy(v => v), Enumerable.Range(0, hidden.Length).Where(i => hidden[i] == back.ToArgbInt()).Select(i => shown[i]).Distinct().OrderBy(v => v));
    }

    // The image-shape dialog hands the picked file to LoadImageShape, which reports data that is no
    // image as a failure.
    [Fact]
    public void PickedFileThatIsNoImageIsReportedAsAFailure()
    {
        Cloud();
        bool? ok = null;
        CloudEditorPage.Instance.LoadImageShape(new MemoryStream(Encoding.UTF8.GetBytes(Text)), "words.txt", null, null, true, (success, status) => ok = success);
        Assert.False(ok);
    }

    // The page hands the document its LayoutRoot (CloudEditorPage.Constructor.cs:479); printing and the zoom
    // box work on MainCanvas.
    [Fact]
    public void CloudStandsOnThePagesMainCanvas()
    {
        Cloud();
        var page = (Galtevik.MainPage)Application.Current.RootVisual;
        var d = new CloudWorkspace((Grid)page.FindName("LayoutRoot"), new CloudSize("1:1", 700, 700), 1);
        Assert.Same(page.FindName("MainCanvas"), d.GetItemCollection().Parent);
    }

    [Fact]
    public void PdfPageDrawsTheCloudsImageAtThePageSize()
    {
        var d = Cloud();
        var pdf = new MemoryStream();
        new SaveContext().WritePdf(new StreamWriter(pdf), new Pair2<int, int>(612, 792));
        byte[] bytes = pdf.ToArray();
        string text = Encoding.Latin1.GetString(bytes);
        Assert.Contains("612 0 0 792 0 0 cm /Im0 Do", text);
        int start = text.IndexOf("stream\n") + 7;
        var rgb = new MemoryStream();
        new ZLibStream(new MemoryStream(bytes, start, bytes.Length - start), CompressionMode.Decompress).CopyTo(rgb);
        Assert.Equal(d.RenderPixels(612, 792, true).Items.SelectMany(p => new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p }), rgb.ToArray());
    }

    // The preview card copies 60 x 60 pixels (CloudEditorPage.ToolbarHandlers.cs:893-894) from a wide cloud.
    [Fact]
    public void PreviewCardLayoutHasTheSizeItAsksFor()
    {
        var d = Cloud();
        d.ApplySizeSpec(new Triple<int, int, int>(800, 500, 96));
        var card = d.CreateLayout(new Pair2<int, int>(60, 60), false, AngleSetting.None, d.GetTint(), false, false).GetFirst();
        Assert.Equal((60, 60, 3600), (card.Offset, card.Count, card.Items.Length));
    }

    // A word that finds no place shrinks; the next layout starts from its own size again.
    [Fact]
    public void EachLayoutStartsFromTheWordsOwnSizes()
    {
        var d = Cloud();
        var square = d.GetCurrentShape();
        var sizes = d.GetTiles().Select(a => a.FontSize).ToArray();
        var small = SvgPath.Create("V", null, SvgPath.ShapeKind.Path, 1, "M0 0L100 0L50 100Z", null, true);
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Shape = small, AspectRatio = new CloudSize("1:1", 150, 150) }, done, FilterFlag.Shape)));
        Assert.True(d.GetTiles().Select(a => a.FontSize).Sum() < sizes.Sum());
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Shape = square, AspectRatio = new CloudSize("1:1", 700, 700) }, done, FilterFlag.Shape)));
        Assert.Equal(sizes, d.GetTiles().Select(a => a.FontSize));
    }

    [Fact]
    public void SkipListHoldsEachWordOnceWhenCopiesFillTheShape()
    {
        var d = Cloud();
        d.GetAllowReplication().SetValue(true);
        Assert.True(Run(done => d.Generate((CloudWorkspace.GenerationRequest)null, done, FilterFlag.Layout)));
        Assert.True(d.GetTiles().Length > 7);
        Assert.Equal(new[] { "cloud", "font", "page", "shape", "test", "vector", "words" }, d.GetSkipWords().Select(s => s.Key).OrderBy(t => t));
    }

    // Script commands A4 and A5, as the respin buttons call them.
    [Fact]
    public void ColourRespinRecoloursTheWordsInPlaceAndLayoutRespinMovesThem()
    {
        var d = Cloud();
        var before = Words(d);
        Assert.True(Run(done => d.Respin(CloudWorkspace.RespinMode.Color, null, done, FilterFlag.None)));
        var recoloured = Words(d);
        Assert.Equal(before.Select(w => (w.Text, w.Place)), recoloured.Select(w => (w.Text, w.Place)));
        Assert.NotEqual(before.Select(w => w.Colour), recoloured.Select(w => w.Colour));
        Assert.True(Run(done => d.Respin(CloudWorkspace.RespinMode.Layout, null, done, FilterFlag.Layout)));
        Assert.True(Words(d).Zip(before).Count(w => !w.First.Place.Equals(w.Second.Place)) > before.Length / 2);
    }

    // Script command A6 with the theme locked (A18).
    [Fact]
    public void RespinOfAllKeepsALockedTheme()
    {
        var d = Cloud();
        d.GetColorVariation().SetValue(0);
        var theme = d.GetPalette();
        d.ThemeLocked = true;
        Assert.True(Run(done => d.Respin(CloudWorkspace.RespinMode.All, null, done, FilterFlag.Theme, FilterFlag.Auto, FilterFlag.Words)));
        Assert.Same(theme, d.GetPalette());
        Assert.All(d.GetTiles(), a => Assert.True(InTheme(theme, a)));
    }

    // As CloudEditorPage.SetAngle applies the orientation and lays the words out again.
    [Fact]
    public void VerticalOrientationTurnsEveryPlacedWord()
    {
        var d = Cloud();
        d.ApplyAngle(Galtevik.AngleType.Vertical, true);
        Assert.True(Run(done => d.Generate((CloudWorkspace.GenerationRequest)null, done, FilterFlag.Angle)));
        var placed = d.GetTiles().Where(a => a.Location.HasValue).ToArray();
        Assert.NotEmpty(placed);
        Assert.All(placed, a => Assert.Equal(270, a.Rotation));
        Assert.All(placed, a => Assert.True(a.GetFirstPlacement().GetRows().Length > a.GetFirstPlacement().GetRows().Max(r => r.Blue)));
    }

    // Script command A24.
    [Fact]
    public void WeightedWordsAreSizedByWeightAndAWeightOfZeroIsLeftOut()
    {
        var d = Cloud();
        var weights = (System.Collections.Generic.Dictionary<string, object>)new JsonParser().Parse("{\"harbour\":9,\"lantern\":3,\"pebble\":0}");
        Assert.True(Run(done => d.LoadWords(weights, done)));
        var size = d.GetTiles().ToDictionary(a => a.Text, a => a.FontSize);
        Assert.Equal(new[] { "harbour", "lantern" }, size.Keys.OrderBy(t => t));
        Assert.True(size["harbour"] > 2 * size["lantern"]);
    }

    // The skip list as RefreshDataContext fills it; accepting registers the skipped words and asks
    // for the words anew, as SkipWordsMenuAcceptButton_Click does.
    [Fact]
    public void SkippedWordLeavesTheCloud()
    {
        var d = Cloud("amber amber amber basalt basalt cobalt");
        d.GetSkipWords().Single(s => s.Key == "basalt").ToggleStatus();
        foreach (var s in SkipWordSelector.SkipWordSelectors.Where(s => s.Status == SkipWordSelector.EnumSkipStatus.Skipped))
            UniqueKeyRegistry.GetInstance().TryRegister(s.Key.ToLower());
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Text = d.SourceText }, done, FilterFlag.Words)));
        Assert.Equal(new[] { "amber", "cobalt" }, d.GetTiles().Select(a => a.Text).OrderBy(t => t));
    }

    // Script commands A14 and A15.
    [Fact]
    public void ColourInversionPaintsTheShapeInTheThemeAndTheWordsInTheBackground()
    {
        var d = Cloud();
        int background = d.GetTint().ToArgbInt(), theme = d.GetPalette().colors[0].ToColor().ToArgbInt();
        int Share(int colour) => d.RenderPixels(700, 700, true).Items.Count(p => p == colour);
        d.SetColorInvert(true);
        Assert.All(d.GetTiles(), a => Assert.Equal(background, a.Color.ToArgbInt()));
        Assert.True(Share(theme) > 700 * 700 / 2);
        d.SetColorInvert(false);
        Assert.DoesNotContain(d.GetTiles(), a => a.Color.ToArgbInt() == background);
        Assert.True(Share(background) > 700 * 700 / 2);
    }

    // A theme button of the theme menu, then a palette imported as script command A35 imports it.
    [Fact]
    public void ChosenOrImportedThemeColoursEveryWord()
    {
        var d = Cloud();
        d.GetColorVariation().SetValue(0);
        string Hidden(int id) => StringTable.Get(id);
        var scheme = CloudEditorPage.ColorScheme.Parse(Hidden(-1126979648) + "harbour" + Hidden(-1126998009) + Hidden(-1126979628) + "101010" + Hidden(-1126979590) + "C03020" + Hidden(-1126979590) + "20C030" + Hidden(-1126979599));
        PaletteStore.GetInstance().Register(scheme.ToPalette(CloudEditorPage.ColorScheme.LayoutMode.Full));
        foreach (var theme in new[] { PaletteStore.GetInstance().Entries.First(p => p != d.GetPalette()), PaletteStore.GetInstance().FindEntry("harbour", false) })
        {
            Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Palette = theme, UsePalette = true }, done, FilterFlag.Theme)));
            Assert.Same(theme, d.GetPalette());
            Assert.All(d.GetTiles(), a => Assert.True(InTheme(theme, a)));
        }
    }

    // Fonts added as the font menu's "add font" button adds them, then chosen by name as script
    // command A3 and the font list's buttons choose a group.
    [Fact]
    public void EachAddedFontChosenByNameIsTheFontOfEveryWord()
    {
        var d = Cloud();
        string[] names = { "Slab", "Stencil" };
        foreach (string name in names)
        {
            OpenFileDialog.PickedFile = Path.GetTempFileName();
            File.WriteAllText(OpenFileDialog.PickedFile, Font.Replace("Box", name));
            d.OpenFontFiles();
            File.Delete(OpenFileDialog.PickedFile);
        }
        OpenFileDialog.PickedFile = null;
        foreach (string name in names)
        {
            var group = EntryRegistry.GetInstance().FindSingleGroup(name);
            Assert.True(Run(done => d.Respin(CloudWorkspace.RespinMode.Font, new CloudWorkspace.GenerationRequest { FontGroup = group }, done, FilterFlag.Font)));
            Assert.All(d.GetTiles(), a => Assert.Equal(name, a.FontEntry.GetName()));
        }
    }

    // As CreateWordShape makes a shape of a typed word, here in the vector font's text path (the
    // word shape's own font list holds installed fonts, whose text the stand-in does not draw).
    [Fact]
    public void WordShapeKeepsTheWordsInsideItsLetters()
    {
        var d = Cloud();
        var letters = new VisualKit.PathIcon("II", new VectorFont(Font), VisualKit.ArgbColor.Black, 400);
        var shape = SvgPath.Create("II", null, SvgPath.ShapeKind.Text, 1, letters, null, (VisualKit.DoubleRect)ShapeCatalog.MeasureBounds(letters), false);
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Shape = shape, AspectRatio = shape.GetAspectRatio() }, done, FilterFlag.Shape, FilterFlag.Layout)));
        var grid = d.GetGrid();
        Assert.False(grid.InShape(d.GetPixelWidth() / 2, d.GetPixelHeight() / 2));
        Assert.True(grid.InShape(d.GetPixelWidth() / 4, d.GetPixelHeight() / 2));
        Assert.NotEmpty(Cells(d));
        Assert.True(Cells(d).All(c => grid.InShape(c.X, c.Y)));
    }

    // The views that the export menu writes (ExportWriter), of the snapshot that each finished
    // layout takes (PageInitializer.FinishLoading).
    [Fact]
    public void TextSvgAndXmlExportsHoldEveryPlacedWord()
    {
        var d = Cloud();
        var view = Snapshot(d);
        var size = new Pair2<int, int>(350, 350);
        var placed = d.GetTiles().Where(a => a.Location.HasValue).Select(a => a.Text).OrderBy(t => t).ToArray();
        Assert.Equal(placed, view.ExportText(size).Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')[0]).OrderBy(t => t));
        Assert.Equal(placed, Regex.Matches(view.ExportSvg(size), ">([^<]*)</text>").Select(m => m.Groups[1].Value).OrderBy(t => t));
        Assert.Equal(placed, Regex.Matches(view.ExportXml(size), "<word text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).OrderBy(t => t));
    }

    // Saved as the app export saves it into the app package (WriteSignedStream; an empty package
    // here), opened as PageInitState.OnResourceRead opens a cloud file into a new page's document.
    // Its theme, background #102030 and words #FF8000, is not in the store of the page that opens it.
    [Fact]
    public void SavedCloudOpensWithTheSameWordsPlacesColoursAndThemeAndDataThatIsNoSavedCloudIsRefused()
    {
        var d = Cloud();
        var theme = new ColorPalette("Saved", PaletteStore.PaletteKind.Mixed, 0xFF102030, 0xFFFF8000);
        Assert.True(Run(done => d.Generate(new CloudWorkspace.GenerationRequest { Palette = theme, UsePalette = true }, done, FilterFlag.Theme)));
        var archive = Saved(Snapshot(d));
        Stream manifest = Application.GetResourceStream(archive, new Uri(StringTable.Get(-1127018559), UriKind.Relative)).Stream;
        byte[] bytes = new byte[manifest.Length];
        manifest.ReadExactly(bytes);
        var opened = new CloudWorkspace(new Grid(), new CloudSize("1:1", 700, 700), 2);
        Assert.True(Run(done => opened.LoadCloud(bytes, new VisualKit.StreamResourceHolder(archive), done)));
        Assert.Equal(Words(d), Words(opened));
        Assert.Equal(("Saved", "#FF102030", "FFFF8000"), (opened.GetPalette().name, opened.GetTint().ToHex8(), opened.GetPalette().colors[0].ToCode()));
        Assert.False(Run(done => opened.LoadCloud(new byte[40], null, done)));
        Assert.Equal(Words(d), Words(opened));
    }

    // The save writes the document's current snapshot (SaveArchive); the fonts it stores are that
    // snapshot's too, also when an older snapshot is asked to save.
    [Fact]
    public void SaveStoresTheFontsOfTheSnapshotItWrites()
    {
        var d = Cloud();
        var older = Snapshot(d);
        string slab = Font.Replace("Box", "Slab");
        EntryRegistry.GetInstance().TryAddEntry(new GlyphSpec(null, Encoding.UTF8.GetBytes(slab), null, false, new VectorFont(slab)));
        Assert.True(Run(done => d.Respin(CloudWorkspace.RespinMode.Font, new CloudWorkspace.GenerationRequest { FontGroup = EntryRegistry.GetInstance().FindSingleGroup("Slab") }, done, FilterFlag.Font)));
        string label = Snapshot(d).CollectResources()["Slab"].label;
        Assert.NotNull(Application.GetResourceStream(Saved(older), new Uri(StringTable.Get(-1127018750) + label, UriKind.Relative)));
    }

    // A snapshot of a design that has no words yet (PageView keeps no tiles) saves its settings.
    [Fact]
    public void SnapshotOfADesignWithoutWordsSaves()
    {
        Cloud();
        var d = new CloudWorkspace(new Grid(), new CloudSize("1:1", 700, 700), 2);
        d.SetPalette(new ColorPalette("Saved", PaletteStore.PaletteKind.Mixed, 0xFF102030, 0xFFFF8000));
        Assert.Throws<NullReferenceException>(() => new PageView(d));
        Assert.NotNull(Application.GetResourceStream(Saved(d.GetPage()), new Uri(StringTable.Get(-1127018559), UriKind.Relative)));
    }
}
