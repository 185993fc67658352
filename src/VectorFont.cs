/*
 * Loads an SVG font document into a table of glyphs and metrics, then lays out text as one filled
 * Path. The constructor streams the XML and tracks a slash-joined path of lowercased element names
 * to pick out the font, font-face, missing-glyph and glyph elements. When a character is absent,
 * lookups fall back to the missing-glyph entry, and a missing advance falls back to the font's
 * default advance. CreateTextPath measures every line first, then places each glyph's parsed
 * figures with each line centered, flipping y from font units to screen units. The measured size
 * and em size are stored in the Path's Tag, where GetScaledSize reads them.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Browser;
using Path = System.Windows.Shapes.Path;

public sealed partial class VectorFont
{
  /// <summary>
  /// Set only at the end of a successful constructor run; GetGlyphAdvance, GetGlyphPath and
  /// GetFontSize dereference it without a null check.
  /// </summary>
  private FontData fontData;
  /// <summary>
  /// Shared by all instances: the delegate to AddPoint is created on the first CreateTextPath call
  /// and reused afterwards.
  /// </summary>
  private static PointCombiner addPointCache;

  public VectorFont(string svgDoc) //Ctor
  {
    XmlReaderSettings settings = new XmlReaderSettings();
    settings.DtdProcessing = DtdProcessing.Ignore;
    XmlReader reader = XmlReader.Create(new StringReader(svgDoc), settings);
    try
    {
      // Mirrors the open elements so that, when one closes, elementName can be restored to the
      // parent's name, which the next namePath trim needs.
      var elementHierarchy = new Stack<string>();
      string elementName = null, namePath = null;
      int depth = 0, glyphCount = 0;
      FontData svgFile = new FontData();
      while(reader.Read())
      {
        switch(reader.NodeType)
        {
          case XmlNodeType.Element:
            elementName = reader.Name.ToLower();
            elementHierarchy.Push(elementName);
            depth++;
            // Entering svg, then font, then glyph yields "svg", "svg/font", "svg/font/glyph"; only
            // elements at exactly these paths are matched, so a glyph nested inside another
            // element is ignored.
            namePath = (depth == 1) ? elementName : namePath + '/' + elementName;
            if(namePath == "svg/font")
            {
              // This attribute is required: if it is absent, double.Parse receives null and
              // throws, and construction fails.
              var defaultAdvX = double.Parse(reader.GetAttribute("horiz-adv-x"), CultureInfo.InvariantCulture);
              svgFile.defaultAdvance = defaultAdvX;
              svgFile.familyName = reader.GetAttribute("id");
            }
            else if(namePath == "svg/font/font-face")
            {
              var unitsPerEm = double.Parse(reader.GetAttribute("units-per-em"), CultureInfo.InvariantCulture);
              var ascent = reader.GetAttribute("ascent"); //nullable
              var descent = reader.GetAttribute("descent"); //nullable
              svgFile.metrics.emSize = unitsPerEm;
              svgFile.metrics.displayName = reader.GetAttribute("font-family");
              svgFile.metrics.tag = reader.GetAttribute(StringTable.Get(-1127006292));
              // Optional attributes stay null here; layout later treats a null ascent or descent
              // as 0 through GetValueOrDefault.
              svgFile.metrics.ascent = (ascent == null) ? null : (double?)double.Parse(ascent, CultureInfo.InvariantCulture);
              svgFile.metrics.descent = (descent == null) ? null : (double?)double.Parse(descent, CultureInfo.InvariantCulture);
              svgFile.metrics.stretch = reader.GetAttribute("font-stretch");
            }
            else if(namePath == "svg/font/missing-glyph")
            {
              var advX = reader.GetAttribute("horiz-adv-x"); //nullable
              svgFile.defaultGlyph.advance = (advX == null) ? null : (double?)double.Parse(advX, CultureInfo.InvariantCulture);
              svgFile.defaultGlyph.pathData = reader.GetAttribute("d");
            }
            else if(namePath == "svg/font/glyph")
            {
              var strGlyph = reader.GetAttribute("unicode");
              if(strGlyph != null)
              {
                // Only the first character of the unicode attribute is used as the key, so a
                // multi-character sequence is stored under its first character.
                char glyph = strGlyph[0];
                var advX = reader.GetAttribute("horiz-adv-x"); //nullable
                var data = new Glyph()
                {
                  character = glyph,
                  name = reader.GetAttribute(StringTable.Get(-1127006438)),
                  advance = (advX == null) ? null : (double?)double.Parse(advX, CultureInfo.InvariantCulture),
                  pathData = reader.GetAttribute("d"),
                };
                // For a repeated character the first glyph wins and later ones are dropped.
                if(!svgFile.glyphs.ContainsKey(glyph))
                {
                  svgFile.glyphs.Add(glyph, data);
                  glyphCount++;
                }
              }
            }
            // A self-closing element produces no EndElement node, so the path is unwound here;
            // without this, namePath would keep growing past sibling elements.
            if(reader.IsEmptyElement)
            {
              elementHierarchy.Pop();
              depth--;
              // Drops the name plus its slash: "svg/font/glyph" less "glyph" and "/" gives
              // "svg/font".
              namePath = (depth == 0) ? null : namePath.Substring(0, namePath.Length - elementName.Length - 1);
              elementName = (depth == 0) ? null : elementHierarchy.Peek();
            }
            break;

          case XmlNodeType.EndElement:
            elementHierarchy.Pop();
            depth--;
            namePath = (depth == 0) ? null : namePath.Substring(0, namePath.Length - elementName.Length - 1);
            elementName = (depth == 0) ? null : elementHierarchy.Peek();
            break;

          case XmlNodeType.Attribute:
          case XmlNodeType.Text:
            break;
        }
      }
      // Assigned only after the whole document has been read; a parse exception propagates and the
      // reader is still disposed in finally.
      this.fontData = svgFile;
    }
    finally
    {
      if(reader != null) ((IDisposable)reader).Dispose();
    }
  }

  public string GetFamilyName()
  { 
    // Prefers the font-face font-family and falls back to the font element's id.
    if(fontData == null) return null;
    if(fontData.metrics.displayName != null)
      return fontData.metrics.displayName;
    return fontData.familyName;
  }

  public double GetScale()
  {
    // Ascent as a fraction of the em: ascent 800 with units-per-em 1000 gives 0.8. A missing
    // ascent yields 0, and a zero em returns 0 instead of dividing.
    if(fontData == null) return 0;
    double ascent = fontData.metrics.ascent.GetValueOrDefault();
    double unitsPerEm = fontData.metrics.emSize;
    if(unitsPerEm == 0) return 0;
    return ascent / unitsPerEm;
  }

  public double GetGlyphAdvance(char c)
  {
    // Characters not in the table use the missing-glyph entry; a null advance there falls back to
    // the font-level horiz-adv-x.
    Glyph data = (fontData.glyphs.ContainsKey(c)) ? fontData.glyphs[c] : fontData.defaultGlyph;
    return data.advance.GetValueOrDefault(fontData.defaultAdvance);
  }

  public string GetGlyphPath(char c)
  {
    Glyph data = (fontData.glyphs.ContainsKey(c)) ? fontData.glyphs[c] : fontData.defaultGlyph;
    return data.pathData;
  }

  public double GetFontSize()
  {
    return fontData.metrics.emSize;
  }

  /// <summary>
  /// Returns the path, its size in font units and the em size, which callers need to scale it to a
  /// point size.
  /// </summary>
  public Triple<Path, VisualKit.DoubleSize, double> CreateTextPath(string text, Color color)
  {
    if(fontData == null) throw new Exception();
    var pathFigures = new PathFigureCollection();

    double ascent = fontData.metrics.ascent.GetValueOrDefault();
    double descent = fontData.metrics.descent.GetValueOrDefault();
    // With ascent 800 and a negative descent of -200, each line steps down by 1000 units.
    double lineHeight = ascent - descent;
    // The first baseline sits ascent units below the top, so ascenders start at y = 0.
    VisualKit.DoublePoint origin = new VisualKit.DoublePoint(0, ascent);

    if(addPointCache == null)
    {
      addPointCache = AddPoint;
    }
    PointCombiner cachedAddPoint = addPointCache;

    double overallWidth = 0;
    double currWidth = 0;
    // A text with n characters has at most n newlines, so at most n + 1 lines.
    double[] lineWidths = new double[text.Length + 1];
    int line = 0;
    // This first pass only measures; nothing is drawn until every line width is known.
    foreach(char c in text)
    {
      if(c == '\n')
      {
        lineWidths[line++] = currWidth;
        currWidth = 0;
        origin.Y += lineHeight;
      }
      else
      {
        Glyph data = (fontData.glyphs.ContainsKey(c)) ? fontData.glyphs[c] : fontData.defaultGlyph;
        double advX = data.advance.GetValueOrDefault(fontData.defaultAdvance);
        currWidth += advX;
        if(overallWidth < currWidth) overallWidth = currWidth;
      }
    }
    lineWidths[line++] = currWidth;
    // Height runs from the top to the last baseline, plus the space below it: two lines with
    // ascent 800 and descent -200 put the last baseline at 1800 and the height at 2000.
    VisualKit.DoubleSize rect = new VisualKit.DoubleSize(overallWidth, origin.Y - descent);
    origin = new VisualKit.DoublePoint(0, ascent);
    line = 0;
    // Centers each line within the widest one: a 500-unit line inside 1000 units starts at x =
    // 250.
    origin.X = (overallWidth - lineWidths[line++]) / 2;
    foreach(char c in text)
    {
      if(c == '\n')
      {
        origin.X = (overallWidth - lineWidths[line++]) / 2;
        origin.Y += lineHeight;
      }
      else
      {
        Glyph data = (fontData.glyphs.ContainsKey(c)) ? fontData.glyphs[c] : fontData.defaultGlyph;
        double advX = data.advance.GetValueOrDefault(fontData.defaultAdvance);
        // Null for a glyph without path data, such as a space; such a glyph only advances the pen.
        PathFigureCollection glyphFigures = data.GetFigures();
        if(glyphFigures != null)
        {
          foreach(PathFigure figure in glyphFigures)
          {
            PathFigure pathFigure = new PathFigure()
            {
              IsClosed = figure.IsClosed,
              IsFilled = figure.IsFilled,
              StartPoint = cachedAddPoint(figure.StartPoint, (Point)origin),
              Segments = new PathSegmentCollection(),
            };
            pathFigures.Add(pathFigure);
            foreach(PathSegment segment in figure.Segments)
            {
              // Each segment is copied with its points moved by the origin; arc size, rotation and
              // sweep stay in font units because they are relative values.
              if(segment is ArcSegment)
              {
                var ar = FrameworkExtensions.CastOrThrow<ArcSegment>(segment);
                pathFigure.Segments.Add(new ArcSegment()
                {
                  IsLargeArc = ar.IsLargeArc,
                  Point = cachedAddPoint(ar.Point, (Point)origin),
                  RotationAngle = ar.RotationAngle,
                  Size = ar.Size,
                  SweepDirection = ar.SweepDirection,
                });
              }
              else if(segment is LineSegment)
              {
                var ls = FrameworkExtensions.CastOrThrow<LineSegment>(segment);
                pathFigure.Segments.Add(new LineSegment()
                {
                  Point = cachedAddPoint(ls.Point, (Point)origin),
                });
              }
              else if(segment is BezierSegment)
              {
                var bs = FrameworkExtensions.CastOrThrow<BezierSegment>(segment);
                pathFigure.Segments.Add(new BezierSegment()
                {
                  Point1 = cachedAddPoint(bs.Point1, (Point)origin),
                  Point2 = cachedAddPoint(bs.Point2, (Point)origin),
                  Point3 = cachedAddPoint(bs.Point3, (Point)origin),
                });
              }
              else if(segment is QuadraticBezierSegment)
              {
                var qbs = FrameworkExtensions.CastOrThrow<QuadraticBezierSegment>(segment);
                pathFigure.Segments.Add(new QuadraticBezierSegment()
                {
                  Point1 = cachedAddPoint(qbs.Point1, (Point)origin),
                  Point2 = cachedAddPoint(qbs.Point2, (Point)origin),
                });
              }
              else
              {
                // Segment types other than arcs, lines and cubic or quadratic Béziers abort the
                // whole layout.
                throw new Exception();
              }
            }
          }
        }
        origin.X += advX;
      }
    }
    // The Tag pairs the font-unit size with the em size so that GetScaledSize can work from the
    // element alone.
    Path path = new Path()
    {
      Fill = new SolidColorBrush(color),
      Data = new PathGeometry()
      {
        Figures = pathFigures,
        FillRule = FillRule.Nonzero,
      },
      Tag = new Pair2<Size, double>((Size)rect, fontData.metrics.emSize),
    };
    path.RenderTransform = new ScaleTransform()
    {
      ScaleX = 1,
      ScaleY = 1,
      CenterX = 0,
      CenterY = 0,
    };
    return new Triple<Path, VisualKit.DoubleSize, double>(path, rect, fontData.metrics.emSize);
  }

  private static void setSvgTextColor(FrameworkElement elem, VisualKit.ArgbColor color)
  {
    // Expects a Canvas whose first child is the Path built by CreateTextPath; any other shape
    // fails the casts.
    var path = FrameworkExtensions.CastOrThrow<Path>(FrameworkExtensions.CastOrThrow<Canvas>(elem).Children[0]);
    path.Fill = new SolidColorBrush((Color)color);
  }

  public static Size GetScaledSize(VisualKit.ElementWrapper textInfo, float size)
  {
    var elem = FrameworkExtensions.CastOrThrow<Path>(FrameworkExtensions.CastOrThrow<Canvas>(textInfo.FrameworkElement).Children[0]);
    Pair2<Size, double> rectUnits = (Pair2<Size, double>)elem.Tag;
    Size rect = rectUnits.GetFirst();
    double units = rectUnits.GetSecond();
    // A 2000 x 1000 unit box with a 1000-unit em at size 24 scales by 0.024, giving 48 x 24.
    double scale = size / units;
    return new Size(rect.Width * scale, rect.Height * scale);
  }

  private static Point AddPoint(Point point1, Point point2)
  {
    // Font y grows upward and screen y grows downward, so the glyph's y is subtracted from the
    // origin: origin (250, 800) plus glyph point (100, 700) gives (350, 100).
    return new Point(point2.X + point1.X, point2.Y - point1.Y);
  }

  /// <summary>
  /// Holds everything read from one font document; glyphs are keyed by character.
  /// </summary>
  internal sealed class FontData
  {
    internal string familyName;
    internal double defaultAdvance;
    internal FontMetrics metrics;
    internal Glyph defaultGlyph;
    internal Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();
  }

  /// <summary>
  /// Values from the font-face element; the em size is the divisor for every scale computed from
  /// these units.
  /// </summary>
  internal struct FontMetrics
  {
    internal string displayName;
    internal double emSize;
    internal string tag;
    internal double? ascent;
    internal double? descent;
    internal string stretch;
  }

  internal partial struct Glyph
  {
    internal char character;
    internal double? advance;
    internal string name;
    internal string pathData;
    /// <summary>
    /// Marks that a parse has been attempted, so the path data is not parsed again on later calls.
    /// </summary>
    private bool figuresBuilt;
    internal PathFigureCollection figures;
  }

  private delegate Point PointCombiner(Point p0, Point p1);
}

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
      // Parses once; after the first call figuresBuilt stays true even when pathData is null, and
      // the same collection is returned each time.
      if(!figuresBuilt && pathData != null)
      {
        VisualKit.DoubleRect bounds;
        // The bounds output is discarded; layout positions glyphs by their advances only.
        figures = SvgPath.ParseFigures(pathData, out bounds, false);
      }
      figuresBuilt = true;
      return figures;
    }
  }
}
