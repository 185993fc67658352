using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

public class FontFileParserTests
{
    const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

    // The five tables read before the name table are looked up by hidden tags. The StringTable
    // stand-in turns them into the ids' decimal text, which no font holds, so a well-formed font
    // (here DejaVu Sans, whose family name is "DejaVu Sans") stops at the first of them, after its
    // table directory has been read without a duplicated tag.
    [Fact]
    public void TrueTypeFontStopsAtTheFirstHiddenTableTag()
    {
        using (Stream font = File.OpenRead(DejaVuSans))
        {
            var e = Assert.Throws<KeyNotFoundException>(() => FontFileParser.ExtractFamilyName(font));
            Assert.Contains("'" + StringTable.Get(-1127020527) + "'", e.Message);
        }
    }

    // Text read as a table directory gives records past the end with the all-zero tag; the
    // second of them is a duplicated tag, which rejects the file with null. A stream just written
    // is read from its start all the same.
    [Fact]
    public void NonFontBytesGiveNoName()
    {
        byte[] text = Encoding.ASCII.GetBytes("This is not a font, only some text.");
        Assert.Null(FontFileParser.ExtractFamilyName(new MemoryStream(text)));
        var written = new MemoryStream();
        written.Write(text, 0, text.Length);
        Assert.Null(FontFileParser.ExtractFamilyName(written));
    }

    // An SVG font's numbers are read with a point for the decimals, whatever the user's culture.
    [Fact]
    public void SvgFontNumbersReadAlikeInACommaDecimalCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var font = new VectorFont("<svg><font id='Box' horiz-adv-x='600.5'><font-face units-per-em='1000' ascent='800.5'/></font></svg>");
            Assert.Equal(600.5, font.GetGlyphAdvance('x'));
            Assert.Equal(0.8005, font.GetScale());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // The family-name choice replaces a name in range with one outside it.
    [Fact]
    public void LatinNamesAreInRangeOtherScriptsAreNot()
    {
        Assert.True(ItemRange.IsInRange(true, "DejaVu Sans"));
        Assert.False(ItemRange.IsInRange(true, "Dé"));
        Assert.True(ItemRange.IsInRange(false, "Dé"));
        Assert.False(ItemRange.IsInRange(false, "\uFF2D\uFF33 \u30B4\u30B7\u30C3\u30AF"));
    }
}
