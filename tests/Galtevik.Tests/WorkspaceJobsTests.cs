using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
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
    static CloudWorkspace Cloud()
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
        Assert.True(Run(done => document.Generate(Text, done)));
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

    [Fact]
    public void TextMakesACloudWhoseWordsLieOnTheCanvasWithoutOverlapping()
    {
        var d = Cloud();
        Assert.False(d.IsReady());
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

    // The image-shape dialog hands the picked file to SaveImage, which reports data that is no
    // image as a failure.
    [Fact]
    public void PickedFileThatIsNoImageIsReportedAsAFailure()
    {
        Cloud();
        bool? ok = null;
        CloudEditorPage.Instance.SaveImage(new MemoryStream(Encoding.UTF8.GetBytes(Text)), "words.txt", null, null, true, (success, status) => ok = success);
        Assert.False(ok);
    }

    // The page hands the document its LayoutRoot (CloudEditorPage.2.cs:479); printing and the zoom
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
        new SaveContext().ow(new StreamWriter(pdf), new Pair2<int, int>(612, 792));
        byte[] bytes = pdf.ToArray();
        string text = Encoding.Latin1.GetString(bytes);
        Assert.Contains("612 0 0 792 0 0 cm /Im0 Do", text);
        int start = text.IndexOf("stream\n") + 7;
        var rgb = new MemoryStream();
        new ZLibStream(new MemoryStream(bytes, start, bytes.Length - start), CompressionMode.Decompress).CopyTo(rgb);
        Assert.Equal(d.RenderPixels(612, 792, true).Items.SelectMany(p => new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p }), rgb.ToArray());
    }

    // What PageView.Serialize (whose view needs the page) wrote for the one-word cloud "cloud" in
    // the theme "Saved", background #102030 and words #FF8000, which the store does not hold.
    const string SavedCloud = "VFYAAfxfyCuRAnHjW8lBwTy1Obk0uT3KVeN3AZUpxV37ljDRcRrBaxvBcSncjUH6vnIt8rV7RwnVqXZJFubBmnZYMBL84cGwkYJxY1tJQUE6OTIuNTpCT11qeIGUsvMVM1ZkTnWawvAUQniq3A1Df7zuMXK2AECK1CZ0yBZuxhZ10jKY9FrALpgIcN5VykLANLIwtjjAQcxW3nECljDAWvSWNNiKL9ZyKsGEJtGKQfu7cTHxuX1HCtGicUMb6cGZeVU3IzMhvaqVg3dhVVFGQTYuMTI2QEBKVWZ0hC0yNTtHSVVidYebpsHa9hgwUnygw+oRQnGj2wlBgbr6M4nzO3nTE1+08lBmwRp22DCS/F/IK5ECceNbyUHBOrY3rjW6QtBU4nUKlzC9WvWTN9F1IcZxFr5xItaQQPq8dzT316qGPgiecUIW8MCadFY0GArvwamWgXNhUUpBOzsxMTE5PUdfaneGiZSpwNb1EjJYdJrI7xxDbaLVC0d5tfk2dLcPVp/qN4bXKmbBGnbYMJI=";

    [Fact]
    public void SavedCloudKeepsAThemeThatIsNotInTheStoreAndDataThatIsNoSavedCloudIsRefused()
    {
        var d = Cloud();
        Assert.True(Run(done => d.LoadTheme(Convert.FromBase64String(SavedCloud), null, done)));
        Assert.Equal("Saved", d.GetPalette().name);
        Assert.Equal("#FF102030", d.GetTint().ToHex8());
        Assert.Equal("FFFF8000", d.GetPalette().colors[0].ToCode());
        Assert.False(Run(done => d.LoadTheme(new byte[40], null, done)));
        Assert.Equal(new[] { "cloud" }, d.GetTiles().Where(a => a.Location.HasValue).Select(a => a.Text));
        Assert.Equal("Saved", d.GetPalette().name);
    }

    // The preview card copies 60 x 60 pixels (CloudEditorPage.4.cs:888-889) from a wide cloud.
    [Fact]
    public void PreviewCardLayoutHasTheSizeItAsksFor()
    {
        var d = Cloud();
        d.GetScaleMode(new Triple<int, int, int>(800, 500, 96));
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
        d.IsShapeStored().SetValue(true);
        Assert.True(Run(done => d.Generate((CloudWorkspace.GenerationRequest)null, done, FilterFlag.Layout)));
        Assert.True(d.GetTiles().Length > 7);
        Assert.Equal(new[] { "cloud", "font", "page", "shape", "test", "vector", "words" }, d.GetSkipWords().Select(s => s.Key).OrderBy(t => t));
    }
}
