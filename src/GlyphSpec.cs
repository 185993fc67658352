using System;

public sealed partial class GlyphSpec
{
  public SourceKind kind;
  public string sourceName; 
  public byte[] data; 
  public VisualKit.FontSettings typeface; 
  public string label; 
  public bool isInline;

  public VectorFont font;
  public VectorFont fallbackFont;

  public bool isVisible = true;
  public bool isEnabled = true;

  public GlyphSpec
  (
    string sourceName, 
    byte[] data, 
    VisualKit.FontSettings typeface,
    bool isInline,
    VectorFont font
  )
  {
    this.sourceName = sourceName;
    this.data = data;

    this.isInline = isInline;

    if(font != null)
    {
      this.font = font;
      // A vector font needs a family name, since GetName returns it.
      if(this.font.GetFamilyName() == string.Empty || this.font.GetFamilyName() == null) 
        throw new Exception();
      kind = SourceKind.Vector;
    }
    else if(this.sourceName != null)
    {
      kind = SourceKind.File;
    }
    else if(this.data != null)
    {
      kind = SourceKind.Data;
    }
    else
    {
      // A family name holding '#' points at a font inside a file, as in file#Family; GetName keeps
      // only the part after the '#'.
      kind = (typeface.Family.ToString().Contains("#")) ? SourceKind.Embedded : SourceKind.Installed;
    }
    this.typeface = typeface;
    if(typeface == null && this.font == null)
    {
      throw new Exception(StringTable.Get(-1127020408));
    }
  }

  public bool IsReady()
  {
    return isVisible && isEnabled;
  }

  public bool HasFont()
  {
    return font != null;
  }

  public string GetName()
  {
    if(HasFont())
    {
      return font.GetFamilyName();
    }
    string str = typeface.Family.ToString();
    int i = str.IndexOf('#');
    if(i != -1)
    {
      str = str.Substring(i + 1);
    }
    return str;
  }

  public static Triple<double, int, int> MeasureInk(VisualKit.IDirtyRenderable c, int size, int step)
  {
    c.SetScale((float)size);
    int w = (int)Math.Ceiling(c.ActualWidth);
    int h = (int)Math.Ceiling(c.ActualHeight);
    if(step == 0)
    {
      step = Animator.ComputeStep(size);
    }
    VisualKit.IRenderable dc = c;
    // A margin of size pixels on every side leaves room for the dilation to spread ink without
    // clipping.
    int imageWidth = w + 2 * size;
    int imageHeight = h + 2 * size;
    var bitmap = new VisualKit.BitmapCanvas(imageWidth, imageHeight);
    dc.DrawTo(bitmap, new VisualKit.TransformBuilder().Translate((float)size, (float)size), true);
    var pixels = bitmap.GetPixels();
    // Dilation widens each inked pixel, so the count below measures ink plus spacing, not the bare
    // glyph area.
    ClientHelpers.DilateBitmask(pixels, imageWidth, imageHeight, step, step);
    bitmap.GetWidth();
    bitmap.GetHeight();
    var nCount = 0;
    var minX = int.MaxValue;
    var maxX = int.MinValue;
    var minY = int.MaxValue;
    var maxY = int.MinValue;
    for(int y = 0, j = 0; y < imageHeight; y++)
    {
      var containsValidPixel = false;
      for(int x = 0; x < imageWidth; x++, j++)
      {
        if(pixels[j] != 0)
        {
          nCount++;
          containsValidPixel = true;
          if(minX > x) minX = x;
          if(maxX < x) maxX = x;
        }
      }
      if(containsValidPixel)
      {
        if(minY > y) minY = y;
        if(maxY < y) maxY = y;
      }
    }
    // When no pixel is inked both extents stay inverted and the size reports as zero.
    int validW = (minX <= maxX) ? (maxX - minX + 1) : 0;
    int validH = (minY <= maxY) ? (maxY - minY + 1) : 0;
    // Ink is given as a count of pixels divided by size squared, so it is independent of the
    // chosen size.
    return new Triple<double, int, int>((double)nCount/(size * size), validW, validH);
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
