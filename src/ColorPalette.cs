/*
 * Builds a colour palette from packed 0xRRGGBB integers, where the first value becomes the
 * background and the rest become the foreground colours. It can pick one random colour or a pair
 * of distinct ones, order palettes by priority and then by name, and draw a swatch image with one
 * box per colour on the background. ColorCode holds the ARGB bytes, compares colours by them and
 * formats them as hex.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public sealed partial class ColorPalette
{
  public int priority;
  public string name;
  public ColorCode[] colors;
  public ColorCode background;
  public PaletteStore.PaletteKind kind;
  public ButtonHost host = new ButtonHost();

  public ColorPalette(string name, PaletteStore.PaletteKind kind, params uint[] colors)
  {
    if(colors == null || colors.Length < 1) throw new Exception(StringTable.Get(-1127018945));
    this.name = name;
    this.kind = kind;
    // One slot fewer than the input, because the first value is taken as the background and only
    // the remaining values fill this array.
    this.colors = new ColorCode[colors.Length - 1];
    for(int i = 0; i < colors.Length; i++)
    {
      uint original = colors[i];
      // Unpacks the low three bytes, blue lowest: 0xFF8000 gives b=0x00, g=0x80, r=0xFF. The top
      // byte is dropped, and alpha is always set to 255 below.
      byte b = (byte)(original & 0xFF);
      original >>= 8;
      byte g = (byte)(original & 0xFF);
      original >>= 8;
      byte r = (byte)(original & 0xFF);
      if(i == 0)
      {
        this.background.Set(255, r, g, b);
      }
      else
      {
        this.colors[i - 1].Set(255, r, g, b);
      }
    }
  }

  /// <summary>
  /// Higher priority sorts first (priority 5 returns -1 against priority 2), and equal priorities
  /// fall back to an ordinal name comparison.
  /// </summary>
  public int CompareTo(ColorPalette other)
  {
    if(priority < other.priority) return 1;
    if(priority > other.priority) return -1;
    return string.CompareOrdinal(name, other.name);
  }

  public ColorCode PickColor(Random r)
  {
    return colors[r.Next() % colors.Length];
  }

  public Pair2<ColorCode, ColorCode> PickPair(Random r)
  {
    // With a single colour no distinct second index exists, so the redraw loop below would never
    // end; both parts of the pair get that colour instead.
    if(colors.Length == 1) return new Pair2<ColorCode, ColorCode>(colors[0], colors[0]);
    int n1 = r.Next() % colors.Length;
    int n2 = n1;
    while(n1 == n2) n2 = r.Next() % colors.Length;
    return new Pair2<ColorCode, ColorCode>(colors[n1], colors[n2]);
  }

  public Image RenderDefaultSwatch()
  {
    return RenderSwatch(10, 10, 3, 3);
  }

  public Image RenderSwatch(int boxWidth, int boxHeight, int boxMargin, int margin)
  {
    int len = colors.Length;
    // Width is one margin plus a box and its margin per colour; with the defaults and 4 colours
    // that is (10+3)*4+3 = 55 by 10+2*3 = 16 pixels.
    var bitmap = new VisualKit.BitmapCanvas((boxWidth + boxMargin) * len + boxMargin, boxHeight + 2 * margin);
    int totalPixels = bitmap.GetWidth() * bitmap.GetHeight();
    int[] pixels = bitmap.GetPixels();
    // Packs the background as an opaque ARGB int in the pixel layout the canvas array uses; every
    // pixel is filled with it before the boxes are drawn over it.
    var backPixel = unchecked((int)0xFF000000) | (background.GetRed() << 16) | (background.GetGreen() << 8) | background.GetBlue();
    for(int i = 0; i < totalPixels; i++)
    {
      pixels[i] = backPixel;
    }
    for(int i = 0; i < len; i++)
    {
      var curPixel = unchecked((int)0xFF000000) | (colors[i].GetRed() << 16) | (colors[i].GetGreen() << 8) | colors[i].GetBlue();
      int x = boxMargin + (boxWidth + boxMargin) * i;
      int y = margin;
      for(int j = 0; j < boxHeight; j++)
      {
        // Row-major index: the start of row j+y plus the box's left edge x.
        int s = 0, pos = x + (j + y) * bitmap.GetWidth();
        while(s < boxWidth)
        {
          pixels[pos] = curPixel;
          s++;
          pos++;
        }
      }
    }
    bitmap.Invalidate();
    return new Image()
    {
      Width = bitmap.GetWidth(),
      Height = bitmap.GetHeight(),
      Source = bitmap.Bitmap,
      Margin = new Thickness(3.0, 0, 3.0, 0),
    };
  }

  public partial struct ColorCode
  {
    private byte alpha;
    private byte red;
    private byte green;
    private byte blue;
    private byte brightness;
    private double hue;
    private double saturation;
    private double lightness;

    public ColorCode(VisualKit.ArgbColor color)
    {
      this = default(ColorCode);
      Set(color.Alpha, color.Red, color.Green, color.Blue);
    }
    private static char[] hexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

    /// <summary>
    /// Equality compares only the four ARGB bytes, so the other fields have no effect on it.
    /// </summary>
    public static bool operator ==(ColorCode a, ColorCode b)
    {
      return a.GetAlpha() == b.GetAlpha() && a.GetRed() == b.GetRed() && a.GetGreen() == b.GetGreen() && a.GetBlue() == b.GetBlue();
    }
    public static bool operator !=(ColorCode a, ColorCode b)
    {
      return !(a == b);
    }
  }

  public sealed class ButtonHost
  {
    public Button actionButton;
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
      // Fills the digits from the last to the first, taking the lowest nibble each time, so alpha
      // ends up in the first two characters.
      for(int i = 7; i >= 0; i--, value >>= 4)
      {
        code[i] = hexDigits[value & 15];
      }
      return new string(code);
    }
  }
}
