using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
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
