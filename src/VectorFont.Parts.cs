using System.Windows.Media;

public sealed partial class VectorFont
{
  internal partial struct Glyph
  {
    /// <summary>
    /// The outline parsed from the glyph's path data on first use; null for a glyph without one,
    /// such as a space.
    /// </summary>
    internal PathFigureCollection GetFigures()
    {
      if(!figuresBuilt && pathData != null)
      {
        VisualKit.DoubleRect bounds;
        figures = SvgPath.ParseFigures(pathData, out bounds, false);
      }
      figuresBuilt = true;
      return figures;
    }
  }
}

public sealed partial class GlyphSpec
{
  /// <summary>
  /// Where a font comes from: a vector (SVG) font, a font file named by sourceName, font bytes
  /// without a name, a font inside a file ("file#Family"), or an installed font.
  /// </summary>
  public enum SourceKind
  {
    Vector,
    File,
    Data,
    Embedded,
    Installed
  }
}

public sealed partial class ColorPalette
{
  public partial struct ColorCode
  {
    public void Set(int alpha, byte red, byte green, byte blue)
    {
      this.alpha = (byte)alpha;
      this.red = red;
      this.green = green;
      this.blue = blue;
    }

    public int GetAlpha() { return alpha; }
    public int GetRed() { return red; }
    public int GetGreen() { return green; }
    public int GetBlue() { return blue; }

    public VisualKit.ArgbColor ToColor()
    {
      return new VisualKit.ArgbColor { Alpha = alpha, Red = red, Green = green, Blue = blue };
    }

    /// <summary>
    /// Eight hex digits, alpha first: opaque orange gives "FFFF8000".
    /// </summary>
    public string ToCode()
    {
      char[] code = new char[8];
      int value = ToColor().ToArgbInt();
      for(int i = 7; i >= 0; i--, value >>= 4)
      {
        code[i] = hexDigits[value & 15];
      }
      return new string(code);
    }
  }
}
