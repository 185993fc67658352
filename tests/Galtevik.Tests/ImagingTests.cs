/*
 * Renders and encodes through the imaging helpers and parsers: a JPEG round trip through
 * BitmapCanvas, a filled path, the thumbnail stack's opacity steps, JsonParser, ColorScheme and
 * SvgPath parsing and rewriting. Two tests switch to the de-DE culture to show numbers are read
 * and written with a point, and restore the old culture in finally.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Shapes;
using EasyPainter.Imaging.Silverlight;
using Xunit;

public class ImagingTests
{
    [Fact]
    public void JpegEncodingKeepsTheColoursCloseAndFlattensTransparencyOnWhite()
    {
        int[] pixels = new int[16 * 16];
        // The first 128 of 256 pixels (rows 0 to 7) are opaque 0xFF3C507E; the rest are fully
        // transparent.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = i < 128 ? unchecked((int)0xFF3C507E) : 0x00000000;
        var stream = new MemoryStream();
        var image = new RasterImage(16, 16, 3, new Placement { Item = WordItem.Baseline, IsSelected = false }, pixels);
        new JpegEncoder(image, null, 90, stream, null).Encode();
        stream.Position = 0;
        int[] decoded = new VisualKit.BitmapCanvas(stream).GetPixels();
        // JPEG is lossy, so red (0x3C) and blue (0x7E) only need to stay within 6 of the source.
        Assert.InRange(decoded[0] >> 16 & 255, 0x3C - 6, 0x3C + 6);
        Assert.InRange(decoded[0] & 255, 0x7E - 6, 0x7E + 6);
        // Pixel 255 was transparent. A green of at least 249 means it was flattened onto white
        // rather than onto black.
        Assert.InRange(decoded[255] >> 8 & 255, 249, 255);
    }

    [Fact]
    public void BitmapCanvasFillsASolidPathWithTheNonZeroRule()
    {
        var canvas = new VisualKit.BitmapCanvas(10, 10);
        // The closed square from (2,2) to (8,8) covers 6 x 6 = 36 pixels: (5,5) lies inside and is
        // red, and (1,1) lies outside and stays 0.
        var figure = new PathFigure { StartPoint = new System.Windows.Point(2, 2), IsClosed = true };
        foreach (var p in new[] { new System.Windows.Point(8, 2), new System.Windows.Point(8, 8), new System.Windows.Point(2, 8) })
            figure.Segments.Add(new LineSegment { Point = p });
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        canvas.Render(new System.Windows.Shapes.Path { Data = geometry, Fill = new SolidColorBrush(Colors.Red) }, null);
        int[] pixels = canvas.GetPixels();
        Assert.Equal(unchecked((int)0xFFFF0000), pixels[5 * 10 + 5]);
        Assert.Equal(0, pixels[1 * 10 + 1]);
        Assert.Equal(36, System.Array.FindAll(pixels, p => p != 0).Length);
    }

    // The copy panel's stacks (CloudEditorPage.Canvas.cs:434-462) hold one thumbnail turned four ways.
    [Fact]
    public void ThumbnailStackStaysVisibleAndShowsOneTurnAtATimeFromTheProgressGiven()
    {
        var stack = new System.Windows.Controls.Canvas();
        for (int i = 0; i < 4; i++) stack.Children.Add(new System.Windows.Controls.Image());
        // Progress 0.5 over four turns shows the third child (index 2) at full opacity, and the
        // stack itself keeps opacity 1.
        new ResourceLoader().ApplyOpacity(stack, 0.5);
        Assert.Equal(1, stack.Opacity);
        Assert.Equal(new double[] { 0, 0, 1, 0 }, System.Linq.Enumerable.Select(stack.Children, c => c.Opacity));
        // Running the queued dispatcher work moves the display to the next turn, index 3.
        System.Windows.Deployment.Current.Dispatcher.Run();
        Assert.Equal(new double[] { 0, 0, 0, 1 }, System.Linq.Enumerable.Select(stack.Children, c => c.Opacity));
    }
}

public class ParsingTests
{
    [Fact]
    public void JsonParserGivesPlainValuesAndNullForBadText()
    {
        var value = (System.Collections.Generic.Dictionary<string, object>)new JsonParser().Parse("{\"a\":[1,2.5,\"x\",true,null]}");
        // A whole number comes back as an int and 2.5 as a double.
        Assert.Equal(new object[] { 1, 2.5, "x", true, null }, (System.Collections.Generic.List<object>)value["a"]);
        // Malformed text gives null rather than an exception.
        Assert.Null(new JsonParser().Parse("{oops"));
    }

    [Fact]
    public void ColorSchemeReadsItsColoursAndPicksTheBackground()
    {
        string Hidden(int id) => StringTable.Get(id);
        string text = Hidden(-1126979648) + "key" + Hidden(-1126998009) + Hidden(-1126979628) + "FFFFFF" + Hidden(-1126979590) + "202020" + Hidden(-1126979599);
        CloudEditorPage.ColorScheme scheme = CloudEditorPage.ColorScheme.Parse(text);
        ColorPalette full = scheme.ToPalette(CloudEditorPage.ColorScheme.LayoutMode.Full);
        Assert.Equal("key", full.name);
        // Of the two colours, only 0x202020 is left in the Full palette; FFFFFF is not among its
        // colours.
        Assert.Equal(0x20, Assert.Single(full.colors).GetRed());
        Assert.Null(CloudEditorPage.ColorScheme.Parse("no colours"));
    }

    [Fact]
    public void SvgPathReadsFiguresWithArcsAndRepeatedCommands()
    {
        VisualKit.DoubleRect bounds;
        PathFigureCollection figures = SvgPath.ParseFigures("M0,0 L10,0 10,10 A5,5 0 0 1 0,10 Z", out bounds, false);
        Assert.Single(figures);
        // The square is 10 wide. The arc from (10,10) to (0,10) with radius 5 bulges down to y 15,
        // so the height lies between 10 and 15.1.
        Assert.Equal(10, bounds.Width, 3);
        Assert.InRange(bounds.Height, 10, 15.1);
        // Sweep flag 1 runs the arc the positive way, through (5, 15) below the square.
        var canvas = new VisualKit.BitmapCanvas(20, 20);
        canvas.Render(new System.Windows.Shapes.Path { Data = new PathGeometry { Figures = figures }, Fill = new SolidColorBrush(Colors.Red) }, null);
        // Row 13, column 5 lies inside that bulge below the square's edge at y 10.
        Assert.NotEqual(0, canvas.GetPixels()[13 * 20 + 5]);
    }

    [Fact]
    public void SvgPathRewritingKeepsQuadraticCurvesAndWritesInvariantNumbers()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            VisualKit.DoubleRect bounds;
            // The quadratic from (0.5,0) through (30.5,30) to (60.5,0) becomes cubic controls at
            // two-thirds toward (30.5,30): (20.5,20) and (40.5,20). The repeated ".5 30 .5 0"
            // pair, with its leading-dot numbers, gives (20.5,20) and (0.5,20) the same way.
            string path = SvgPath.NormalizePath("M0.5 0Q30.5 30 60.5 0 .5 30 .5 0", out bounds);
            Assert.StartsWith("0.5 0", path);
            Assert.Contains("20.5 20 40.5 20 60.5 0", path);
            Assert.Contains("20.5 20 0.5 20 0.5 0", path);
            Assert.Contains(" 20 20 40 20 60 0", SvgPath.ToAbsolutePath("M1 1Q31 -29 61 1"));
            // The compact form writes 1.6 as 2.
            Assert.Equal("M2 2", SvgPath.CompactPathData("M1.6 2"));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
