/*
 * Turns shape descriptions into drawable shapes and rewrites SVG path data. Path strings are split
 * into tokens by PathTokenizer, and three methods walk those tokens the same way: ParseFigures
 * builds WPF figures, NormalizePath writes absolute coordinates, and ToAbsolutePath writes
 * Y-flipped offsets through a PathWriter. Each of the three tracks the current point, the last
 * command and its control point for smooth curves, and the first two also keep a running bounding
 * box. The private constructors build a shape from path data, from a unit polygon or from ready
 * renderables; the Create factories wrap them and fall back to a unit square. Bounds, once stored,
 * drives GetCenterScale, which Rasterize and GetCenteredBounds share, and also GetAspectRatio and
 * RenderImage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

/// <summary>
/// SVG path utilities.
/// </summary>
public sealed partial class SvgPath
{
    /// <summary>
    /// Represents a path consisting of lines and curves.
    /// </summary>
    /// <param name="szName">The name of the path.</param>
    /// <param name="szDisplayName">The display name of the path.</param>
    /// <param name="bfcBase">The kind of the path.</param>
    /// <param name="dMaxEdge">The size of the path.</param>
    /// <param name="szPath">The path string.</param>
    /// <param name="rcFixed">Fixed bounds for the path; otherwise null.</param>
    /// <param name="bClosed">true if the path is closed.</param>
    private SvgPath(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, string szPath, VisualKit.DoubleRect? rcFixed, bool bClosed)
    {
        // nextId is a static counter shared by all three constructors, so Ids grow in construction
        // order across every kind of shape; ShapeCatalog.FindItem uses this to pick the most
        // recently built shape of a name. The Id is taken before parsing starts, so a construction
        // that throws still uses up a number, and the fallback square that Create builds gets the
        // next one.
        Id = nextId++;

        // Give the desired values of name and display names, default to one another if not provided.
        Name = szName;
        // Only null falls back to Name; any other display name, an empty one included, is kept as
        // given.
        Title = szDisplayName != null ? szDisplayName : Name;

        Kind = bfcBase;
        Size = dMaxEdge;
        IsClosed = bClosed;

        VisualKit.DoubleRect rcParsed;
        // ParseFigures is called with bIsSVGFile false, so szPath must be bare path data, not an
        // SVG document. ParseFigures returns null when a token is malformed or a command lacks its
        // numbers, and that result goes through FrameworkExtensions.NotNull before it reaches the
        // geometry. rcParsed is assigned on every return, so it can be read below even when
        // rcFixed wins.
        PathFigureCollection pfc = FrameworkExtensions.NotNull<PathFigureCollection>(ParseFigures(szPath, out rcParsed, false)); // Parse the path string to get the figures.
        // A supplied rcFixed replaces the measured box entirely, so centring and scaling in
        // GetCenterScale, Rasterize and RenderImage follow the fixed box even if the figures reach
        // past it.
        Bounds = !rcFixed.HasValue ? rcParsed : rcFixed.Value;

        PathGeometry pgGeometry = new PathGeometry();
        pgGeometry.Figures = pfc; // The figures come together to create the geometry.
        // EvenOdd fills a point only when it is enclosed an odd number of times, so a subpath
        // drawn inside another cuts a hole whichever direction it runs; this relies on
        // ParseFigures giving every moveto its own figure.
        pgGeometry.FillRule = System.Windows.Media.FillRule.EvenOdd;
        System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
        // Rasterize and RenderImage only test the alpha of each rendered pixel, so the black fill
        // stands for covered and its colour is never read back.
        path.Fill = new SolidColorBrush(Colors.Black);
        path.Data = pgGeometry;
        // Wrapping the WPF Path as a VisualKit renderable leaves shape in the same form for all
        // three constructors, so later drawing goes through DrawTo with a transform whatever the
        // source was.
        shape = new VisualKit.ElementWrapper(path, null);
    }

    /// <summary>
    /// Represents a path consisting of a specified number of points used to generate a polygon.
    /// </summary>
    /// <param name="szName">The name of the path.</param>
    /// <param name="szDisplayName">The display name of the path.</param>
    /// <param name="bfcBase">The kind of the path.</param>
    /// <param name="dMaxEdge">The size of the path.</param>
    /// <param name="rgpt">The points of the polygon, in unit coordinates.</param>
    /// <param name="rcBounds">The bounds of the polygon, in unit coordinates.</param>
    /// <param name="bClosed">true if the path is closed.</param>
    private SvgPath(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, Point[] rgpt, VisualKit.DoubleRect rcBounds, bool bClosed)
    {
        Id = nextId++;

        // A null or empty point list throws here; through Create, the exception is caught and the
        // unit-square fallback is built instead.
        if (rgpt == null || rgpt.Length == 0)
            throw new Exception("SVG path string is empty.");

        // Points and bounds arrive in unit coordinates and are scaled by 1000 together, so a unit
        // box (0, 0, 1, 1) becomes (0, 0, 1000, 1000). DoubleRect is a struct, as its use as
        // DoubleRect? shows, so Bounds is this instance's own copy and scaling its fields does not
        // touch the caller's rectangle.
        Bounds = rcBounds;
        Bounds.Left *= 1000;
        Bounds.Top *= 1000;
        Bounds.Width *= 1000;
        Bounds.Height *= 1000;

        IsClosed = bClosed;

        // Give the desired values of name and display names, default to one another if not provided.
        Name = szName;
        Title = szDisplayName != null ? szDisplayName : Name;

        Kind = bfcBase;
        Size = dMaxEdge;

        // Determine the points of the main polygon.
        if (rgpt == null || rgpt.Length == 0)
            throw new Exception("SVG path string is empty.");

        // The first point becomes the figure's start and each later point a straight LineSegment,
        // all multiplied by 1000; a unit point (0.5, 0.25) lands at (500, 250). The figure is
        // closed and filled here, and bClosed is only stored in IsClosed.
        PathFigure pf = new PathFigure() { StartPoint = new Point() { X = rgpt[0].X * 1000, Y = rgpt[0].Y * 1000 }, IsClosed = true, IsFilled = true };

        pf.Segments = new PathSegmentCollection();
        for (int i = 1; i < rgpt.Length; i++)
            pf.Segments.Add(new LineSegment() { Point = new Point() { X = rgpt[i].X * 1000, Y = rgpt[i].Y * 1000 } });

        PathFigureCollection pfc = new PathFigureCollection();
        pfc.Add(pf);

        PathGeometry geo = new PathGeometry();
        geo.Figures = pfc;
        // Nonzero fill counts winding, so a self-crossing outline such as a five-pointed star
        // stays filled in its centre, where the EvenOdd rule used for parsed path strings would
        // leave a gap.
        geo.FillRule = System.Windows.Media.FillRule.Nonzero;

        System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
        path.Fill = new SolidColorBrush(Colors.Black);
        path.Data = geo;
        shape = new VisualKit.ElementWrapper(path, null);
    }

    /// <summary>
    /// Represents a path drawn by a ready-made renderable, with an optional color mask.
    /// </summary>
    /// <param name="szName">The name of the path.</param>
    /// <param name="szDisplayName">The display name of the path.</param>
    /// <param name="bfcBase">The kind of the path.</param>
    /// <param name="dMaxEdge">The size of the path.</param>
    /// <param name="rShape">The renderable that draws the shape.</param>
    /// <param name="rMask">The renderable that draws the color mask, or null.</param>
    /// <param name="rcBounds">The bounds of the shape.</param>
    /// <param name="bClosed">true if the path is closed.</param>
    private SvgPath(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, VisualKit.IRenderable rShape, VisualKit.IRenderable rMask, VisualKit.DoubleRect rcBounds, bool bClosed)
    {
        Id = nextId++;

        // Give the desired values of name and display names, default to one another if not provided.
        Name = szName;
        Title = szDisplayName != null ? szDisplayName : Name;

        Kind = bfcBase;
        Size = dMaxEdge;

        // No geometry is built for this kind: rShape is drawn directly by Rasterize and
        // RenderImage, and rMask, which may be null, is the colour source Rasterize averages over
        // free cells.
        shape = rShape;
        Mask = rMask;
        // rcBounds is used as given; CreateFromBitmap passes a box at the origin sized to the
        // cropped bitmap in pixels.
        Bounds = rcBounds;
        IsClosed = bClosed;
    }

    #region MemberData

    /// <summary>
    /// Shared by every instance and never reset; each constructor reads the current value and then
    /// increments it.
    /// </summary>
    static int nextId = 0;

    public string Name;
    public string Title;
    /// <summary>
    /// Drawn by Rasterize and RenderImage; it is a wrapped WPF Path for the path-string and polygon
    /// constructors and the caller's renderable for the third.
    /// </summary>
    private VisualKit.IRenderable shape;
    /// <summary>
    /// Set only by the renderable constructor; when it is null, Rasterize returns no mask array and
    /// an opaque black average.
    /// </summary>
    public VisualKit.IRenderable Mask;
    public ShapeKind Kind;
    public double Size;
    /// <summary>
    /// The shape's box in its own coordinates: parsed or fixed for path data, scaled by 1000 for
    /// polygons, in pixels for bitmaps. GetAspectRatio, GetCenterScale, GetCenteredBounds and
    /// RenderImage all derive their numbers from it.
    /// </summary>
    public VisualKit.DoubleRect Bounds;
    public int Id;
    /// <summary>
    /// Set by ShapeCatalog.AddItem to the group of this shape's kind.
    /// </summary>
    public ShapeGroup Group;
    public bool IsVisible;
    public bool IsClosed;

    #endregion

    #region Methods

    /// <summary>
    /// Decides whether the next token continues the current command with another group of
    /// arguments, which is how implicit repetition such as "L 1 2 3 4" is read as two line
    /// segments. At the end of data PeekTokenChunk gives null, and float.TryParse returns false for
    /// null, so every repeat loop stops there.
    /// </summary>
    private static bool IsNumber(string szChunk)
    {
        float f;
        // Numbers are read as ReadFloats reads them, with a decimal point whatever the locale.
        return float.TryParse(szChunk, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    /// <summary>
    /// Widens a running box to take in pt. Callers start min at float.MaxValue and max at
    /// float.MinValue, so the first point sets all four; points (3, 8) then (1, 9) give x from 1 to
    /// 3 and y from 8 to 9. Callers touch control points as well as end points, so a curve is
    /// measured by the box around its control points, which always contains the curve.
    /// </summary>
    private static void Touch(Point2 pt, ref float xMin, ref float yMin, ref float xMax, ref float yMax)
    {
        if (xMin > pt.X)
            xMin = pt.X;
        if (xMax < pt.X)
            xMax = pt.X;
        if (yMin > pt.Y)
            yMin = pt.Y;
        if (yMax < pt.Y)
            yMax = pt.Y;
    }

    /// <summary>
    /// Rounds all numbers of a path string and drops the spaces next to command letters.
    /// </summary>
    public static string CompactPathData(string szPath)
    {
        string szResult = null;
        // Each token is read in turn; numeric tokens are rounded to whole numbers and all tokens
        // are joined with single spaces, so "M 10.4,20.6 L 3" first becomes "M 10 21 L 3".
        PathTokenizer psr = new PathTokenizer(szPath);
        string szChunk;
        float f;
        while ((szChunk = psr.ReadTokenString()) != null)
        {
            if (float.TryParse(szChunk, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                szChunk = ((float)Math.Round((double)f)).ToString(CultureInfo.InvariantCulture);
            if (szResult == null)
                szResult = szChunk;
            else
                szResult = szResult + " " + szChunk;
        }
        // Data with no tokens gives an empty string, so the trimming loop below always has a
        // string to work on.
        if (szResult == null)
            szResult = string.Empty;

        string szTrimmed = szResult.Trim();
        szResult = string.Empty;
        for (int i = 0; i < szTrimmed.Length; i++)
        {
            char c = szTrimmed[i];
            // A space is dropped when the character before or after it is a letter, and kept when
            // neither neighbour is one, so "M 10 21 L 3" becomes "M10 21L3" while the space
            // between 10 and 21 stays. The first and last characters are always kept.
            if (c != ' ' || i <= 0 || i >= szTrimmed.Length - 1 || !char.IsLetter(szTrimmed[i - 1]) && !char.IsLetter(szTrimmed[i + 1]))
                szResult = szResult + c;
        }
        szResult = szResult.Replace(StringTable.Get(-1126995914), StringTable.Get(-1126997110));
        return szResult;
    }

    /// <summary>
    /// Rewrites a path string with relative coordinates and a flipped Y axis.
    /// </summary>
    public static string ToAbsolutePath(string szPath)
    {
        // Keeps the absolute current point in atPrev with Y negated and writes every segment as
        // its offset from the point where it starts, so absolute and relative input give the same
        // text: after "M 10 20", both "L 15 25" and "l 5 5" end at (15, -25) and are written as
        // the offset 5 -5.
        PathTokenizer psr = new PathTokenizer(szPath);
        string szChunk;
        float[] rgfData = new float[6];
        // float.MaxValue in both coordinates means no point has been set yet; only the moveto
        // branch checks for it, so a leading "m" is taken as absolute, as SVG requires.
        Point2 atPrev = new Point2() { X = float.MaxValue, Y = float.MaxValue };
        // cPrev and ptControl remember the kind of the last segment and the control point a
        // following smooth command would reflect; lines, moveto pairs and closepath set ptControl
        // back to the float.MaxValue marker.
        char cPrev = '\0';
        Point2 ptControl = default(Point2);
        PathWriter pw = new PathWriter();
        // Set once and never changed: every Y value read, absolute or relative, is negated before
        // use, and atPrev therefore holds flipped coordinates, so relative offsets added to it
        // stay consistent.
        bool bFlipY = true;
        while (true)
        {
            if ((szChunk = psr.ReadTokenString()) == null)
            {
                // At the end of the data the collected pieces are joined and passed through a
                // fixed series of string-table replacements before they are returned.
                string szResult = pw.GetText();
                szResult = Regex.Replace(szResult, StringTable.Get(-1127015823), StringTable.Get(-1127016040)).Replace(StringTable.Get(-1127016017), StringTable.Get(-1126997110)).Replace(StringTable.Get(-1126995914), StringTable.Get(-1126997110));
                return szResult;
            }
            else if (szChunk.Length != 1) // If not a single token
                return null;

            // A token longer than one character where a command is expected, such as a stray
            // number, makes the whole rewrite return null; a single character that is no command
            // letter matches none of the branches below and is passed over.
            char cCommand = szChunk[0];
            if (cCommand == 'm' || cCommand == 'M') // moveto
            {
                bool bIsRelative = cCommand == 'm';
                // A moveto reads exactly one pair itself; any further pairs are taken by the inner
                // loop below as implicit line segments.
                if (!psr.ReadFloats(rgfData, 2))
                    return null;
                if (bFlipY)
                    rgfData[1] = -rgfData[1];
                if (bIsRelative)
                {
                    // The relative offset is added only once a current point exists, coordinate by
                    // coordinate.
                    if (atPrev.X != float.MaxValue)
                        rgfData[0] += atPrev.X;
                    if (atPrev.Y != float.MaxValue)
                        rgfData[1] += atPrev.Y;
                }
                // The moveto target is written as an absolute flipped point rather than an offset,
                // so every later offset in the subpath is measured from a known position.
                atPrev = new Point2(rgfData[0], rgfData[1]);
                pw.Append(StringTable.Get(-1127016027));
                pw.Append(atPrev.X.ToString(CultureInfo.InvariantCulture) + " " + atPrev.Y.ToString(CultureInfo.InvariantCulture));

                while (true)
                {
                    // Further number pairs after a moveto are lines to each point, relative when
                    // the moveto was "m"; peeking first lets a command letter end the loop without
                    // being taken.
                    szChunk = psr.PeekTokenChunk();
                    if (szChunk == null || !IsNumber(szChunk))
                        break;
                    if (!psr.ReadFloats(rgfData, 2))
                        return null;
                    if (bFlipY)
                        rgfData[1] = -rgfData[1];
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    atPrev = new Point2(rgfData[0], rgfData[1]);
                    pw.Append(StringTable.Get(-1127016003));
                    pw.Append((atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    // After a line, ptControl holds the marker and cPrev the moveto letter, so a
                    // following "s" or "t" finds no curve to reflect and uses the current point as
                    // its first control point.
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'c' || cCommand == 'C') // curveto
            {
                bool bIsRelative = cCommand == 'c';
                while (true)
                {
                    // The loop stops at the first token that is not a number, the end of data
                    // included, so one "C" can carry any number of six-number groups.
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 6))
                        return null;
                    if (bFlipY)
                    {
                        // All three Y values are negated, control points included, so the curve is
                        // mirrored as a whole and keeps its shape.
                        rgfData[1] = -rgfData[1];
                        rgfData[3] = -rgfData[3];
                        rgfData[5] = -rgfData[5];
                    }
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X;
                        rgfData[3] += atPrev.Y;
                        rgfData[4] += atPrev.X;
                        rgfData[5] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    Point2 ptThis1 = new Point2(rgfData[0], rgfData[1]);
                    Point2 ptThis2 = new Point2(rgfData[2], rgfData[3]);
                    atPrev = new Point2(rgfData[4], rgfData[5]);
                    pw.Append(StringTable.Get(-1127016011));
                    // All three points are written relative to ptFrom, the segment's start, not to
                    // the point before them in the group: a control point at (12, -22) after a
                    // start at (10, -20) is written as 2 -2.
                    pw.Append(" " + (ptThis1.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (ptThis1.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (ptThis2.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (ptThis2.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    // The second control point is kept so that a following smooth curveto can
                    // reflect it.
                    ptControl = ptThis2;
                }
            }
            else if (cCommand == 'q' || cCommand == 'Q') // quadratic curveto
            {
                bool bIsRelative = cCommand == 'q';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 4))
                        return null;
                    if (bFlipY)
                    {
                        rgfData[1] = -rgfData[1];
                        rgfData[3] = -rgfData[3];
                    }
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X;
                        rgfData[3] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    Point2 ptThis1 = new Point2(rgfData[0], rgfData[1]);
                    atPrev = new Point2(rgfData[2], rgfData[3]);
                    // A quadratic segment is written as the same curve in cubic form: each control
                    // point lies two thirds of the way from an end point to the quadratic one.
                    Point2 A = new Point2((ptFrom.X + 2f * ptThis1.X) / 3f, (ptFrom.Y + 2f * ptThis1.Y) / 3f);
                    // With start (0, 0), quadratic control (3, 3) and end (6, 0), A is (2, 2) and
                    // B is (4, 2), and the three offsets written from the start are 2 2, 4 2 and 6
                    // 0.
                    Point2 B = new Point2((atPrev.X + 2f * ptThis1.X) / 3f, (atPrev.Y + 2f * ptThis1.Y) / 3f);
                    pw.Append(StringTable.Get(-1127016011));
                    pw.Append(" " + (A.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (A.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (B.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (B.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    // The quadratic control point, not A or B, is kept, because a following "t"
                    // reflects the quadratic control.
                    ptControl = ptThis1;
                }
            }
            else if (cCommand == 's' || cCommand == 'S') // smooth curveto
            {
                bool bIsRelative = cCommand == 's';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 4))
                        return null;
                    if (bFlipY)
                    {
                        rgfData[1] = -rgfData[1];
                        rgfData[3] = -rgfData[3];
                    }
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X;
                        rgfData[3] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    Point2 A;
                    // After a cubic or smooth cubic, the first control point is the previous
                    // second control point reflected through the current point: previous control
                    // (4, 2) and current point (6, 0) give (8, -2). After any other segment it is
                    // the current point itself.
                    if (cPrev == 'c' || cPrev == 'C' || cPrev == 's' || cPrev == 'S')
                        A = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        A = atPrev;
                    Point2 B = new Point2(rgfData[0], rgfData[1]);
                    atPrev = new Point2(rgfData[2], rgfData[3]);
                    pw.Append(StringTable.Get(-1127016011));
                    pw.Append(" " + (A.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (A.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (B.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (B.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    // B, the control point read from the data, is what the next smooth curveto
                    // reflects.
                    ptControl = B;
                }
            }
            else if (cCommand == 't' || cCommand == 'T') // smooth quad curveto
            {
                bool bIsRelative = cCommand == 't';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 2))
                        return null;
                    if (bFlipY)
                        rgfData[1] = -rgfData[1];
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    Point2 atCC;
                    // The implied quadratic control is reflected only after a "q" or "t";
                    // otherwise it is the current point, and the segment comes out as a straight
                    // line written in cubic form.
                    if (cPrev == 'q' || cPrev == 'Q' || cPrev == 't' || cPrev == 'T')
                        atCC = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        atCC = atPrev;
                    atPrev = new Point2(rgfData[0], rgfData[1]);
                    Point2 A = new Point2((ptFrom.X + 2f * atCC.X) / 3f, (ptFrom.Y + 2f * atCC.Y) / 3f);
                    Point2 B = new Point2((atPrev.X + 2f * atCC.X) / 3f, (atPrev.Y + 2f * atCC.Y) / 3f);
                    pw.Append(StringTable.Get(-1127016011));
                    pw.Append(" " + (A.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (A.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (B.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (B.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    // atCC is kept so that a chain of "t" commands keeps reflecting the control
                    // point each of them implied.
                    ptControl = atCC;
                }
            }
            else if (cCommand == 'a' || cCommand == 'A') // arcto
            {
                throw new Exception();
            }
            else if (cCommand == 'l' || cCommand == 'L') // lineto
            {
                bool bIsRelative = cCommand == 'l';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 2))
                        return null;
                    if (bFlipY)
                        rgfData[1] = -rgfData[1];
                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }
                    Point2 ptFrom = atPrev;
                    atPrev = new Point2(rgfData[0], rgfData[1]);
                    pw.Append(StringTable.Get(-1127016003));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'h' || cCommand == 'H' || cCommand == 'v' || cCommand == 'V') // h is horizontal and v is vertical
            {
                bool bIsRelative = cCommand == 'h' || cCommand == 'v';
                bool bIsHorizontal = cCommand == 'h' || cCommand == 'H';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    // h and v carry one number per segment; only v values are negated, because
                    // only the Y axis is flipped.
                    if (!psr.ReadFloats(rgfData, 1))
                        return null;
                    if (bFlipY && !bIsHorizontal)
                        rgfData[0] = -rgfData[0];
                    if (bIsRelative)
                        rgfData[0] += bIsHorizontal ? atPrev.X : atPrev.Y;
                    Point2 ptFrom = atPrev;
                    // The coordinate that is not given is carried over from the current point, so
                    // "V 20" from (10, -5) becomes the point (10, -20), written as the offset 0
                    // -15.
                    atPrev = new Point2(bIsHorizontal ? rgfData[0] : atPrev.X, bIsHorizontal ? atPrev.Y : rgfData[0]);
                    pw.Append(StringTable.Get(-1127016003));
                    pw.Append(" " + (atPrev.X - ptFrom.X).ToString(CultureInfo.InvariantCulture) + " " + (atPrev.Y - ptFrom.Y).ToString(CultureInfo.InvariantCulture));
                    cPrev = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'z' || cCommand == 'Z')
            {
                // Closepath reads no numbers and leaves atPrev where the last segment ended.
                pw.Append(StringTable.Get(-1127018841));
                cPrev = cCommand;
                ptControl = new Point2(float.MaxValue, float.MaxValue);
            }
        }
    }

    /// <summary>
    /// Parses a path string, or the path of an SVG document, into path figures and measures their bounds.
    /// </summary>
    public static PathFigureCollection ParseFigures(string szPath, out VisualKit.DoubleRect rcBounds, bool bIsSVGFile)
    {
        // rcBounds starts as an empty box so that every early null return still assigns the out
        // parameter; only a complete read replaces it with the measured box.
        rcBounds = new VisualKit.DoubleRect(0, 0, 0, 0);
        string szPathData = null; // This string will hold only the 'd' attribute of the 'path' node
        // Plain path data is used as given; for an SVG document the d attribute of its path
        // elements is taken instead.
        if (!bIsSVGFile)
        {
            szPathData = szPath;
        }
        else
        {
            // XmlReader throws XmlException on text that is not well-formed XML, and nothing here
            // catches it.
            using (XmlReader xml = XmlReader.Create(new StringReader(szPath))) // Create an XmlReader initialized with an XML document
            {
                Stack<string> rgNodes = new Stack<string>();
                while (xml.Read())
                {
                    switch (xml.NodeType) // Check the type of node
                    {
                        case XmlNodeType.Element: // If an element node
                            // Element names are lowercased, so "Path" and "PATH" match as well;
                            // each path element carrying a d attribute overwrites szPathData, so
                            // the last one in the document wins.
                            string szNode = xml.Name.ToLower();
                            rgNodes.Push(szNode); // Push the node on stack

                            if (szNode == "path") // Check if it is 'path' node
                            {
                                string szD = xml.GetAttribute("d"); // Get value of the 'd' attribute
                                if (szD != null)
                                {
                                    szPathData = szD;
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            rgNodes.Pop();
                            break;
                    }
                }
            }
            // A document with no path element carrying d gives null, with rcBounds left as the
            // empty box.
            if (szPathData == null)
                return null;
        }

        float xMin = float.MaxValue;
        float xMax = float.MinValue;
        float yMin = float.MaxValue;
        float yMax = float.MinValue;
        PathTokenizer psr = new PathTokenizer(szPathData);
        string szChunk;
        // Seven slots hold the largest argument group, the seven numbers of an arc; other commands
        // use the first one, two, four or six.
        float[] rgfData = new float[7];
        PathFigureCollection pfc = new PathFigureCollection();
        // pf is the figure being built; every command except moveto adds its segments to it, so
        // path data must start with a moveto.
        PathFigure pf = null;
        Point2 atPrev = new Point2() { X = float.MaxValue, Y = float.MaxValue };
        char cPrev = '\0';
        Point2 ptControl = default(Point2);
        while (true)
        {
            if ((szChunk = psr.ReadTokenString()) == null)
            {
                // The running extremes become the box: points (0, 0) and (10, 5) give left 0, top
                // 0, width 10, height 5. For data with no coordinates the width and height are
                // float.MinValue minus float.MaxValue, which is negative infinity in float
                // arithmetic.
                rcBounds = new VisualKit.DoubleRect(xMin, yMin, xMax - xMin, yMax - yMin);
                return pfc;
            }
            else if (szChunk.Length != 1) // If not a single token
            {
                // A multi-character token where a command letter is expected fails the whole
                // parse.
                return null;
            }

            char cCommand = szChunk[0];
            if (cCommand == 'm' || cCommand == 'M') // moveto
            {
                bool bIsRelative = cCommand == 'm';
                if (!psr.ReadFloats(rgfData, 2)) // Get the destination coordinates
                    return null;
                if (bIsRelative) // Convert from relative to absolute coordinates if needed
                {
                    if (atPrev.X != float.MaxValue)
                        rgfData[0] += atPrev.X;
                    if (atPrev.Y != float.MaxValue)
                        rgfData[1] += atPrev.Y;
                }

                atPrev = new Point2(rgfData[0], rgfData[1]);
                Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                // Each moveto starts a new PathFigure, so separate subpaths stay separate figures,
                // which the EvenOdd fill needs in order to cut holes.
                pf = new PathFigure() { StartPoint = atPrev }; // Start a new line subpath
                pfc.Add(pf); // Add the line subpath to the line set

                while (true)
                {
                    szChunk = psr.PeekTokenChunk();
                    if (szChunk == null || !IsNumber(szChunk))
                        break;
                    if (!psr.ReadFloats(rgfData, 2)) // Get the destination coordinates
                        return null;
                    if (bIsRelative) // Convert from relative to absolute coordinates if needed
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }
                    atPrev = new Point2(rgfData[0], rgfData[1]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // Implicit pairs after a moveto become line segments in the new figure.
                    pf.Segments.Add(new LineSegment() { Point = atPrev });
                    cPrev = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'c' || cCommand == 'C') // curveto
            {
                bool bIsRelative = cCommand == 'c';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 6))
                        return null;

                    if (bIsRelative) // Convert from relative to absolute coordinates if needed
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X;
                        rgfData[3] += atPrev.Y;
                        rgfData[4] += atPrev.X;
                        rgfData[5] += atPrev.Y;
                    }

                    Point2 ptThis1 = new Point2(rgfData[0], rgfData[1]);
                    Point2 ptThis2 = new Point2(rgfData[2], rgfData[3]);
                    atPrev = new Point2(rgfData[4], rgfData[5]);
                    Touch(ptThis1, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(ptThis2, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // BezierSegment takes the two control points and the end point, and its start
                    // is wherever the figure's previous segment ended; Point2 values turn into
                    // Point through the implicit conversion.
                    pf.Segments.Add(new BezierSegment() { Point1 = ptThis1, Point2 = ptThis2, Point3 = atPrev });
                    cPrev = cCommand;
                    ptControl = ptThis2;
                }
            }
            else if (cCommand == 'q' || cCommand == 'Q') // quadratic curveto
            {
                bool bIsRelative = cCommand == 'q';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 4)) // Get the coordinates from the string
                        return null;

                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X; // Absolute control point coordinates
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X; // Absolute destination coordinates
                        rgfData[3] += atPrev.Y;
                    }

                    Point2 ptThis1 = new Point2(rgfData[0], rgfData[1]);
                    atPrev = new Point2(rgfData[2], rgfData[3]);

                    Touch(ptThis1, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // Quadratics stay quadratic here, unlike in the two string rewriters, because
                    // WPF has a QuadraticBezierSegment.
                    pf.Segments.Add(new QuadraticBezierSegment() { Point1 = ptThis1, Point2 = atPrev });
                    cPrev = cCommand;
                    ptControl = ptThis1;
                }
            }
            else if (cCommand == 's' || cCommand == 'S') // smooth curveto
            {
                bool bIsRelative = cCommand == 's';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 4)) // Get the coordinates from the string
                        return null;

                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X; // Absolute control point coordinates
                        rgfData[1] += atPrev.Y;
                        rgfData[2] += atPrev.X; // Absolute destination coordinates
                        rgfData[3] += atPrev.Y;
                    }

                    Point2 A;
                    // Same reflection as in ToAbsolutePath: only after a cubic or smooth cubic is
                    // the previous second control point mirrored through the current point.
                    if (cPrev == 'c' || cPrev == 'C' || cPrev == 's' || cPrev == 'S')
                        A = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        A = atPrev;
                    Point2 B = new Point2(rgfData[0], rgfData[1]);
                    atPrev = new Point2(rgfData[2], rgfData[3]);

                    Touch(A, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(B, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    pf.Segments.Add(new BezierSegment() { Point1 = A, Point2 = B, Point3 = atPrev });
                    cPrev = cCommand;
                    ptControl = B;
                }
            }
            else if (cCommand == 't' || cCommand == 'T') // smooth quad curveto
            {
                bool bIsRelative = cCommand == 't';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 2)) // Get the coordinates from the string
                        return null;

                    if (bIsRelative)
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }

                    Point2 atCC;
                    if (cPrev == 'q' || cPrev == 'Q' || cPrev == 't' || cPrev == 'T')
                        atCC = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        atCC = atPrev;
                    atPrev = new Point2(rgfData[0], rgfData[1]);

                    // Only the implied control point and the end point enter the box, as for an
                    // explicit quadratic.
                    Touch(atCC, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    pf.Segments.Add(new QuadraticBezierSegment() { Point1 = atCC, Point2 = atPrev });
                    cPrev = cCommand;
                    ptControl = atCC;
                }
            }
            else if (cCommand == 'a' || cCommand == 'A') // arcto
            {
                bool bIsRelative = cCommand == 'a';
                // An arc reads one group of seven numbers: two radii, rotation, large-arc flag,
                // sweep flag and end point; unlike the other commands, further groups are not read
                // as repeats.
                if (!psr.ReadFloats(rgfData, 7)) // Get the 7 parameters of the ellipse arc from the string
                    return null;

                float dWidthRadius = rgfData[0];
                float dHeightRadius = rgfData[1];
                float dRotation = rgfData[2];
                // Flags are compared with exactly 1, so any other value, 0 included, counts as
                // false.
                bool bIsLargeArc = rgfData[3] == 1;
                // A sweep flag of 1 maps to Clockwise, the positive-angle direction with Y pointing down.
                SweepDirection sweepdir = rgfData[4] == 1 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;

                // Only the end point is made absolute for a relative arc; radii and rotation keep
                // their values either way.
                if (bIsRelative)
                {
                    rgfData[5] += atPrev.X;
                    rgfData[6] += atPrev.Y;
                }

                atPrev = new Point2(rgfData[5], rgfData[6]);
                Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                // Rotation is in degrees both in SVG and in ArcSegment.RotationAngle, so it is
                // passed on unchanged.
                pf.Segments.Add(new ArcSegment() { IsLargeArc = bIsLargeArc, Point = atPrev, RotationAngle = dRotation, Size = new Size(dWidthRadius, dHeightRadius), SweepDirection = sweepdir });
                cPrev = cCommand;
                ptControl = new Point2(float.MaxValue, float.MaxValue);
            }
            else if (cCommand == 'l' || cCommand == 'L') // lineto
            {
                bool bIsRelative = cCommand == 'l';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 2)) // Get the destination coordinates
                        return null;

                    if (bIsRelative) // Convert from relative to absolute coordinates if needed
                    {
                        rgfData[0] += atPrev.X;
                        rgfData[1] += atPrev.Y;
                    }
                    atPrev = new Point2(rgfData[0], rgfData[1]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    pf.Segments.Add(new LineSegment() { Point = atPrev });
                    cPrev = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'h' || cCommand == 'H' || cCommand == 'v' || cCommand == 'V') // h is horizontal and v is vertical
            {
                bool bIsRelative = cCommand == 'h' || cCommand == 'v';
                bool bIsHorizontal = cCommand == 'h' || cCommand == 'H';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgfData, 1)) // The destination dimension coordinate is one, either width or height according to the command
                        return null;

                    if (bIsRelative)
                        rgfData[0] += bIsHorizontal ? atPrev.X : atPrev.Y;

                    // The coordinate not given is carried from the current point, so an h keeps Y
                    // and a v keeps X.
                    atPrev = new Point2(bIsHorizontal ? rgfData[0] : atPrev.X, bIsHorizontal ? atPrev.Y : rgfData[0]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    pf.Segments.Add(new LineSegment() { Point = atPrev });
                    cPrev = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'z' || cCommand == 'Z')
            {
                // Closepath marks the current figure closed; segments that follow without a moveto
                // still go into this same figure.
                pf.IsClosed = true;
                cPrev = cCommand;
                ptControl = new Point2(float.MaxValue, float.MaxValue);
            }
        }
    }

    /// <summary>
    /// Rewrites a path string with absolute coordinates and measures its bounds.
    /// </summary>
    public static string NormalizePath(string szSVGPath, out VisualKit.DoubleRect b)
    {
        // Walks the tokens as ParseFigures does, with the same relative handling, reflections and
        // bounds, but writes every segment in absolute coordinates with the invariant culture
        // rather than building figures.
        b = new VisualKit.DoubleRect(0, 0, 0, 0);
        float xMin = float.MaxValue;
        float xMax = float.MinValue;
        float yMin = float.MaxValue;
        float yMax = float.MinValue;
        PathTokenizer psr = new PathTokenizer(szSVGPath);
        string szChunk;
        float[] rgd2 = new float[7];
        PathWriter sb = new PathWriter();
        Point2 atPrev = new Point2() { X = float.MaxValue, Y = float.MaxValue };
        char cPrevSegmentType = '\0';
        Point2 ptControl = default(Point2);
        while (true)
        {
            if ((szChunk = psr.ReadTokenString()) == null)
            {
                b = new VisualKit.DoubleRect(xMin, yMin, xMax - xMin, yMax - yMin);
                return sb.GetText();
            }
            else if (szChunk.Length != 1) // If not a single token
                return null;

            char cCommand = szChunk[0];
            if (cCommand == 'm' || cCommand == 'M') // moveto
            {
                bool bIsRelative = cCommand == 'm';
                if (!psr.ReadFloats(rgd2, 2))
                    return null;
                if (bIsRelative)
                {
                    if (atPrev.X != float.MaxValue)
                        rgd2[0] += atPrev.X;
                    if (atPrev.Y != float.MaxValue)
                        rgd2[1] += atPrev.Y;
                }
                atPrev = new Point2(rgd2[0], rgd2[1]);
                Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);
                // The moveto point is written as "x y" followed by its own string-table entry; the
                // implicit pairs after it, lines and h or v segments all share one other entry, so
                // h and v come out as full points.
                sb.Append(FormattableString.Invariant($"{atPrev.X} {atPrev.Y}") + StringTable.Get(-1127016000));
                while (true)
                {
                    szChunk = psr.PeekTokenChunk();
                    if (szChunk == null || !IsNumber(szChunk))
                        break;
                    if (!psr.ReadFloats(rgd2, 2))
                        return null;
                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                    }
                    atPrev = new Point2(rgd2[0], rgd2[1]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);
                    sb.Append(FormattableString.Invariant($"{atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015975));

                    cPrevSegmentType = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'c' || cCommand == 'C') // curveto
            {
                bool bIsRelative = cCommand == 'c';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 6))
                        return null;

                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                        rgd2[2] += atPrev.X;
                        rgd2[3] += atPrev.Y;
                        rgd2[4] += atPrev.X;
                        rgd2[5] += atPrev.Y;
                    }

                    Point2 ptThis1 = new Point2(rgd2[0], rgd2[1]);
                    Point2 ptThis2 = new Point2(rgd2[2], rgd2[3]);
                    atPrev = new Point2(rgd2[4], rgd2[5]);
                    Touch(ptThis1, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(ptThis2, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // Every curve kind ends as a group of six numbers followed by the same entry,
                    // so the output uses four entries in all: one for moveto, one for lines, one
                    // for cubics and one for closepath.
                    sb.Append(FormattableString.Invariant($"{ptThis1.X} {ptThis1.Y} {ptThis2.X} {ptThis2.Y} {atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015954));

                    cPrevSegmentType = cCommand;
                    ptControl = ptThis2;
                }
            }
            else if (cCommand == 'q' || cCommand == 'Q') // quadratic curveto
            {
                bool bIsRelative = cCommand == 'q';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 4))
                        return null;

                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                        rgd2[2] += atPrev.X;
                        rgd2[3] += atPrev.Y;
                    }

                    Point2 ptFrom = atPrev;
                    Point2 ptThis1 = new Point2(rgd2[0], rgd2[1]);
                    atPrev = new Point2(rgd2[2], rgd2[3]);

                    Touch(ptThis1, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // A cubic segment with each control point two thirds of the way from an end
                    // point to the quadratic control point draws the same curve.
                    Point2 A = new Point2((ptFrom.X + 2f * ptThis1.X) / 3f, (ptFrom.Y + 2f * ptThis1.Y) / 3f);
                    Point2 B = new Point2((atPrev.X + 2f * ptThis1.X) / 3f, (atPrev.Y + 2f * ptThis1.Y) / 3f);
                    // From start (3, 0) with control (6, 6) and end (9, 0), A is (5, 4) and B is
                    // (7, 4), written as the absolute group 5 4 7 4 9 0.
                    sb.Append(FormattableString.Invariant($"{A.X} {A.Y} {B.X} {B.Y} {atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015954));
                    cPrevSegmentType = cCommand;
                    ptControl = ptThis1;
                }
            }
            else if (cCommand == 's' || cCommand == 'S') // smooth curveto
            {
                bool bIsRelative = cCommand == 's';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 4))
                        return null;

                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                        rgd2[2] += atPrev.X;
                        rgd2[3] += atPrev.Y;
                    }

                    Point2 A;
                    if (cPrevSegmentType == 'c' || cPrevSegmentType == 'C' || cPrevSegmentType == 's' || cPrevSegmentType == 'S')
                        A = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        A = atPrev;
                    Point2 B = new Point2(rgd2[0], rgd2[1]);
                    atPrev = new Point2(rgd2[2], rgd2[3]);

                    Touch(A, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(B, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    sb.Append(FormattableString.Invariant($"{A.X} {A.Y} {B.X} {B.Y} {atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015954));
                    cPrevSegmentType = cCommand;
                    ptControl = B;
                }
            }
            else if (cCommand == 't' || cCommand == 'T') // smooth quad curveto
            {
                bool bIsRelative = cCommand == 't';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 2))
                        return null;

                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                    }

                    Point2 atCC;
                    if (cPrevSegmentType == 'q' || cPrevSegmentType == 'Q' || cPrevSegmentType == 't' || cPrevSegmentType == 'T')
                        atCC = new Point2(2f * atPrev.X - ptControl.X, 2f * atPrev.Y - ptControl.Y);
                    else
                        atCC = atPrev;
                    Point2 ptFrom = atPrev;
                    atPrev = new Point2(rgd2[0], rgd2[1]);

                    Touch(atCC, ref xMin, ref yMin, ref xMax, ref yMax);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                    // When the implied control is the current point, A equals the start and B lies
                    // a third of the way to the end: from (0, 0) to (9, 0), A is (0, 0) and B is
                    // (3, 0), a straight line in cubic form.
                    Point2 A = new Point2((ptFrom.X + 2f * atCC.X) / 3f, (ptFrom.Y + 2f * atCC.Y) / 3f);
                    Point2 B = new Point2((atPrev.X + 2f * atCC.X) / 3f, (atPrev.Y + 2f * atCC.Y) / 3f);
                    sb.Append(FormattableString.Invariant($"{A.X} {A.Y} {B.X} {B.Y} {atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015954));
                    cPrevSegmentType = cCommand;
                    ptControl = atCC;
                }
            }
            else if (cCommand == 'a' || cCommand == 'A') // arcto
            {
                bool bIsRelative = cCommand == 'a';
                if (!psr.ReadFloats(rgd2, 7))
                    return null;

                if (bIsRelative)
                {
                    rgd2[5] += atPrev.X;
                    rgd2[6] += atPrev.Y;
                }

                atPrev = new Point2(rgd2[5], rgd2[6]);
                Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);

                throw new Exception();
            }
            else if (cCommand == 'l' || cCommand == 'L') // lineto
            {
                bool bIsRelative = cCommand == 'l';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 2))
                        return null;

                    if (bIsRelative)
                    {
                        rgd2[0] += atPrev.X;
                        rgd2[1] += atPrev.Y;
                    }
                    atPrev = new Point2(rgd2[0], rgd2[1]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);
                    sb.Append(FormattableString.Invariant($"{atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015975));

                    cPrevSegmentType = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'h' || cCommand == 'H' || cCommand == 'v' || cCommand == 'V') // horizontal is h and vertical is v
            {
                bool bIsRelative = cCommand == 'h' || cCommand == 'v';
                bool bIsHorizontal = cCommand == 'h' || cCommand == 'H';
                while (true)
                {
                    if (!IsNumber(psr.PeekTokenChunk()))
                        break;
                    if (!psr.ReadFloats(rgd2, 1))
                        return null;

                    if (bIsRelative)
                        rgd2[0] += bIsHorizontal ? atPrev.X : atPrev.Y;

                    atPrev = new Point2(bIsHorizontal ? rgd2[0] : atPrev.X, bIsHorizontal ? atPrev.Y : rgd2[0]);
                    Touch(atPrev, ref xMin, ref yMin, ref xMax, ref yMax);
                    sb.Append(FormattableString.Invariant($"{atPrev.X} {atPrev.Y}") + StringTable.Get(-1127015975));

                    cPrevSegmentType = cCommand;
                    ptControl = new Point2(float.MaxValue, float.MaxValue);
                }
            }
            else if (cCommand == 'z' || cCommand == 'Z')
            {
                // Closepath writes its entry alone, without numbers, and leaves the current point
                // unchanged.
                sb.Append(StringTable.Get(-1127015961));
                cPrevSegmentType = cCommand;
                ptControl = new Point2(float.MaxValue, float.MaxValue);
            }
        }
    }

    /// <summary>
    /// Builds a shape from plain path data; any exception while parsing or building the geometry is
    /// caught and a unit square is returned in its place.
    /// </summary>
    public static SvgPath Create(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, string szPath, VisualKit.DoubleRect? rcFixed, bool bClosed)
    {
        SvgPath su = null;
        try
        {
            su = new SvgPath(szName, szDisplayName, bfcBase, dMaxEdge, szPath, rcFixed, bClosed);
        }
        catch (Exception)
        {
            // Fall back to a plain square.
            Point[] rgpt = new Point[] { new Point(1, 0), new Point(1, 1), new Point(0, 1), new Point(0, 0) };
            VisualKit.DoubleRect rcUnit = default(VisualKit.DoubleRect);
            rcUnit.Left = 0;
            rcUnit.Top = 0;
            rcUnit.Width = 1;
            rcUnit.Height = 1;
            // The fallback square goes through the polygon overload, whose constructor scales it
            // to (0, 0, 1000, 1000). Its name comes from the string table and Title copies it, the
            // kind and bClosed are kept, and the size is 0.5.
            su = Create(StringTable.Get(-1127015937), null, bfcBase, 0.5, rgpt, rcUnit, bClosed);
        }
        return su;
    }

    /// <summary>
    /// Same fallback as the path overload, for a polygon given in unit coordinates; an empty or
    /// null point list lands here.
    /// </summary>
    public static SvgPath Create(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, Point[] rgptPolygon, VisualKit.DoubleRect rcBounds, bool bClosed)
    {
        SvgPath su = null;
        try
        {
            su = new SvgPath(szName, szDisplayName, bfcBase, dMaxEdge, rgptPolygon, rcBounds, bClosed);
        }
        catch (Exception)
        {
            // Fall back to a plain square.
            Point[] rgpt = new Point[] { new Point(1, 0), new Point(1, 1), new Point(0, 1), new Point(0, 0) };
            VisualKit.DoubleRect rcUnit = default(VisualKit.DoubleRect);
            rcUnit.Left = 0;
            rcUnit.Top = 0;
            rcUnit.Width = 1;
            rcUnit.Height = 1;
            su = Create(StringTable.Get(-1127015937), null, bfcBase, 0.5, rgpt, rcUnit, bClosed);
        }
        return su;
    }

    /// <summary>
    /// Same fallback for a shape drawn by ready-made renderables.
    /// </summary>
    public static SvgPath Create(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, VisualKit.IRenderable rShape, VisualKit.IRenderable rMask, VisualKit.DoubleRect rcBounds, bool bClosed)
    {
        SvgPath su = null;
        try
        {
            su = new SvgPath(szName, szDisplayName, bfcBase, dMaxEdge, rShape, rMask, rcBounds, bClosed);
        }
        catch (Exception)
        {
            // Fall back to a plain square.
            Point[] rgpt = new Point[] { new Point(1, 0), new Point(1, 1), new Point(0, 1), new Point(0, 0) };
            VisualKit.DoubleRect rcUnit = default(VisualKit.DoubleRect);
            rcUnit.Left = 0;
            rcUnit.Top = 0;
            rcUnit.Width = 1;
            rcUnit.Height = 1;
            su = Create(StringTable.Get(-1127015937), null, bfcBase, 0.5, rgpt, rcUnit, bClosed);
        }
        return su;
    }

    /// <summary>
    /// Builds a shape from the pixels of a bitmap whose brightness falls on the chosen side of a threshold,
    /// and adds it to the shape catalog.
    /// </summary>
    public static SvgPath CreateFromBitmap(string szName, string szDisplayName, ShapeKind bfcBase, double dMaxEdge, VisualKit.BitmapCanvas bmp, double dThreshold, bool bDarkIsShape, bool bClosed)
    {
        // bmpOriginal is made from bmp before the loop below rewrites bmp's pixels, and it is
        // later drawn into bmpMask as the colour source.
        VisualKit.BitmapCanvas bmpOriginal = new VisualKit.BitmapCanvas(bmp);
        // The loop writes its results into rgPixels, and bmp.Invalidate is called after it, before
        // bmp is drawn into bmpShape.
        int[] rgPixels = bmp.GetPixels();
        int width = bmp.Buffer.Width;
        int height = bmp.Buffer.Height;
        int xMin = int.MaxValue;
        int xMax = int.MinValue;
        int yMin = int.MaxValue;
        int yMax = int.MinValue;
        int index = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int pixel = rgPixels[index];
                // Pixels are packed ARGB integers: blue in the low byte, then green, then red;
                // alpha is not read.
                int blue = pixel & 255;
                pixel >>= 8;
                int green = pixel & 255;
                pixel >>= 8;
                int red = pixel & 255;

                // Brightness in [0, 1] with the usual luminance weights.
                double dLuma = 0.001176470588235294 * red + 0.002313725490196078 * green + 0.00043137254901960784 * blue;
                // White (255, 255, 255) gives 0.3 + 0.59 + 0.11 = 1.0 and black gives 0; with
                // dThreshold 0.5, mid grey (128, 128, 128) gives about 0.502 and counts as light.
                bool bDark = dLuma < dThreshold;
                // bDarkIsShape picks the side: true keeps dark pixels as the shape, false keeps
                // light ones. Shape pixels become -1, opaque white with every bit set, and the
                // rest 0, fully transparent; only shape pixels widen the box.
                if (bDark == bDarkIsShape)
                {
                    rgPixels[index] = -1;
                    if (xMin > x)
                        xMin = x;
                    if (xMax < x)
                        xMax = x;
                    if (yMin > y)
                        yMin = y;
                    if (yMax < y)
                        yMax = y;
                }
                else
                {
                    rgPixels[index] = 0;
                }
                index++;
            }
        }
        bmp.Invalidate();
        // With no pixel on the shape side, xMin stays above xMax and null is returned without
        // adding anything to the catalog, though bmp's pixels have already been rewritten.
        if (xMin > xMax)
            return null;

        // The box is inclusive, so shape pixels from x = 3 to x = 7 give a width of 5.
        width = xMax - xMin + 1;
        height = yMax - yMin + 1;
        VisualKit.BitmapCanvas bmpShape = new VisualKit.BitmapCanvas(width, height);
        // Translating by minus the box's corner crops the drawing to the box; the mask below is
        // cropped the same way, so both line up pixel for pixel.
        bmp.DrawTo(bmpShape, new VisualKit.TransformBuilder().Translate((float)(-xMin), (float)(-yMin)), true);
        VisualKit.BitmapCanvas bmpMask = new VisualKit.BitmapCanvas(width, height);
        bmpOriginal.DrawTo(bmpMask, new VisualKit.TransformBuilder().Translate((float)(-xMin), (float)(-yMin)), true);

        VisualKit.DoubleRect rcBounds = new VisualKit.DoubleRect() { Left = 0, Top = 0, Width = width, Height = height };
        // The shape is created as kind Image with size 1, drawing the thresholded crop and masked
        // by the original crop, then registered in ShapeCatalog, which groups it by kind and adds
        // its menu button.
        SvgPath su = Create(szName, szDisplayName, ShapeKind.Image, 1, bmpShape, bmpMask, rcBounds, bClosed);
        ShapeCatalog.GetInstance().AddItem(su);
        return su;
    }

    /// <summary>
    /// Euclid's algorithm: Gcd(200, 100) takes one step to (100, 0) and returns 100. GetAspectRatio
    /// always passes 100 as one argument, so it cannot get zero back there.
    /// </summary>
    private static int Gcd(int a, int b)
    {
        while (b != 0)
        {
            int r = a % b;
            a = b;
            b = r;
        }
        return a;
    }

    /// <summary>
    /// Gets the reduced aspect ratio of the shape and a pixel size of about half a million pixels.
    /// </summary>
    public CloudSize GetAspectRatio()
    {
        // Bounds of 200 x 100 give dAspect 2 and dScale sqrt(500000 / 20000) = 5, so the pixel
        // size is 1000 x 500.
        double dAspect = Bounds.Width / Bounds.Height;
        double dScale = Math.Sqrt(500000d / (Bounds.Width * Bounds.Height));
        int width = Math.Max(1, (int)(Bounds.Width * dScale));
        int height = Math.Max(1, (int)(Bounds.Height * dScale));
        // The longer side is fixed at 100 and the other derived from the aspect and truncated: 200
        // x 100 gives 200 and 100, reduced to 2 and 1, and 300 x 200 gives 150 and 100, reduced to
        // 3 and 2. Equal sides take the second branch and give 1 and 1.
        int ratioX = width > height ? (int)(100d * dAspect) : 100;
        int ratioY = width > height ? 100 : (int)(100d / dAspect);
        int gcd = Gcd(ratioX, ratioY);
        ratioX /= gcd;
        ratioY /= gcd;
        // The two reduced numbers are joined by a string-table entry; the width and height
        // returned are the pixel sizes, whose product stays near 500000.
        return new CloudSize(ratioX.ToString() + StringTable.Get(-1127018841) + ratioY.ToString(), width, height);
    }

    /// <summary>
    /// Gets the center of the shape and the scale that fits it into the given size.
    /// </summary>
    public Triple<double, double, double> GetCenterScale(int width, int height, bool bInverted)
    {
        // Inverted shapes get the wider margin, fitting into 80% of the area rather than 90%.
        double dMargin = bInverted ? 0.8 : 0.9;
        double dWidth = width * dMargin;
        double dHeight = height * dMargin;
        double cx = Bounds.Left + Bounds.Width / 2d;
        double cy = Bounds.Top + Bounds.Height / 2d;
        // The tighter axis sets the scale: a 1000 x 500 grid with bounds 200 x 100 at the origin
        // gives 900 / 200 = 4.5 and 450 / 100 = 4.5, so scale 4.5 about the centre (100, 50).
        double dScale = Math.Min(dWidth / Bounds.Width, dHeight / Bounds.Height);
        return new Triple<double, double, double>(cx, cy, dScale);
    }

    public VisualKit.DoubleRect GetCenteredBounds(int width, int height, bool bInverted)
    {
        Triple<double, double, double> tCenter = GetCenterScale(width, height, bInverted);
        double cx = tCenter.GetFirst();
        double cy = tCenter.GetSecond();
        double dScale = tCenter.GetThird();
        // Maps the bounds through the same centring as Rasterize, with integer halves of the grid;
        // the example above gives left 50, right 950, top 25 and bottom 475.
        double left = (Bounds.GetLeft() - cx) * dScale + width / 2;
        double right = (Bounds.GetRight() - cx) * dScale + width / 2;
        double top = (Bounds.GetTop() - cy) * dScale + height / 2;
        double bottom = (Bounds.GetBottom() - cy) * dScale + height / 2;
        return new VisualKit.DoubleRect(new VisualKit.DoublePoint(left, top), new VisualKit.DoublePoint(right, bottom));
    }

    /// <summary>
    /// Draws the shape into a grid of the given size: 0 marks covered cells and 255 free ones.
    /// Also returns the mask pixels and the average mask color of the free cells.
    /// </summary>
    public void Rasterize(int width, int height, bool bInverted, out int[] rgShape, out int[] rgMask, out Color colorAverage)
    {
        Triple<double, double, double> tCenter = GetCenterScale(width, height, bInverted);
        float cx = (float)tCenter.GetFirst();
        float cy = (float)tCenter.GetSecond();
        float scale = (float)tCenter.GetThird();
        // The transform moves the centre of the bounds to the origin, scales, and then moves it to
        // the grid centre, which is the mapping GetCenteredBounds computes; width / 2 and height /
        // 2 are integer divisions.
        VisualKit.TransformBuilder tb = new VisualKit.TransformBuilder().Translate(-cx, -cy).Scale(scale, scale).Translate((float)(width / 2), (float)(height / 2));
        VisualKit.BitmapCanvas bmp = new VisualKit.BitmapCanvas(width, height);
        shape.DrawTo(bmp, tb, true);
        int[] rgPixels = bmp.GetPixels();
        int count = width * height;
        if (Mask != null)
        {
            VisualKit.BitmapCanvas bmpMask = new VisualKit.BitmapCanvas(width, height);
            Mask.DrawTo(bmpMask, tb, true);
            // Clone gives rgMask an array of its own, separate from the one bmpMask.GetPixels
            // returned.
            rgMask = FrameworkExtensions.CastOrThrow<int[]>(bmpMask.GetPixels().Clone());
        }
        else
        {
            rgMask = null;
        }

        if (bInverted)
        {
            // Swap covered and free pixels, leaving the border untouched.
            for (int i = 0; i < count; i++)
            {
                int x = i % width;
                int y = i / width;
                // Border pixels are skipped, so the outermost rows and columns keep their
                // coverage; inside, any nonzero alpha becomes 0 and zero alpha becomes 255, with
                // the colour bits kept.
                if (x != 0 && x != width - 1 && y != 0 && y != height - 1)
                {
                    int pixel = rgPixels[i];
                    int alpha = (pixel >> 24) & 255;
                    alpha = alpha != 0 ? 0 : 255;
                    rgPixels[i] = alpha << 24 | (pixel & 0xFFFFFF);
                }
            }
        }

        rgShape = new int[count];
        int sumRed = 0;
        int sumGreen = 0;
        int sumBlue = 0;
        int nSamples = 0;
        for (int i = 0; i < count; i++)
        {
            // -16777216 is 0xFF000000, the alpha byte, so any pixel with some alpha counts as
            // covered and stores 0; free pixels store 255.
            bool bCovered = (rgPixels[i] & -16777216) != 0;
            rgShape[i] = bCovered ? 0 : 255;
            if (!bCovered && rgMask != null)
            {
                int maskPixel = rgMask[i];
                int blue = maskPixel & 255;
                maskPixel >>= 8;
                int green = maskPixel & 255;
                maskPixel >>= 8;
                int red = maskPixel & 255;
                maskPixel >>= 8;
                int alpha = maskPixel & 255;
                // A transparent mask pixel counts as white in the average.
                if (alpha == 0)
                {
                    blue = 255;
                    green = 255;
                    red = 255;
                }
                sumBlue += blue;
                sumGreen += green;
                sumRed += red;
                nSamples++;
            }
        }
        if (nSamples > 0)
        {
            // Integer division truncates: two free cells whose mask reds are 255 and 255 give 255,
            // and greens of 0 and 255 give 127. With no mask or no free cells the sums stay 0 and
            // the average is opaque black.
            sumRed /= nSamples;
            sumGreen /= nSamples;
            sumBlue /= nSamples;
        }
        colorAverage = Color.FromArgb(255, (byte)sumRed, (byte)sumGreen, (byte)sumBlue);
    }

    /// <summary>
    /// Renders a preview image of the shape in the color of its kind.
    /// </summary>
    public Image RenderImage(int width, int height, bool bInverted)
    {
        VisualKit.BitmapCanvas bmp = new VisualKit.BitmapCanvas(width, height);
        // The image is fitted into 80% of its size on the tighter axis, independent of the margins
        // GetCenterScale uses.
        double dScaleX = 0.8 * width / Bounds.Width;
        double dScaleY = 0.8 * height / Bounds.Height;
        float scale = (float)Math.Min(dScaleX, dScaleY);
        float cx = (float)(Bounds.GetLeft() + Bounds.Width / 2d);
        float cy = (float)(Bounds.GetTop() + Bounds.Height / 2d);
        uint color;
        // Path and Text share Custom's value and kMask shares Image's, so the three cases cover
        // every named kind; the default is reached only by a value outside the enum's names.
        switch (Kind)
        {
            case ShapeKind.Builtin:
                color = 0xFFAAAAFF;
                break;
            case ShapeKind.Custom:
                color = 0xFF7777FF;
                break;
            case ShapeKind.Image:
                color = 0xFFFFAAAA;
                break;
            default:
                throw new Exception();
        }
        // ScaleAround scales about the centre of the bounds and the translation then moves that
        // centre to the middle of the image.
        VisualKit.TransformBuilder tb = new VisualKit.TransformBuilder().ScaleAround(scale, scale, cx, cy).Translate(width / 2 - cx, height / 2 - cy);
        shape.DrawTo(bmp, tb, true);
        int count = width * height;
        int[] rgPixels = bmp.GetPixels();
        if (bInverted)
        {
            for (int i = 0; i < count; i++)
            {
                int alpha = rgPixels[i] >> 24 & 255;
                // Inverted previews paint covered pixels white (-1) and free ones in the kind's
                // colour; the other branch does the reverse. The colour constants are ARGB values
                // above int's range, hence the unchecked casts.
                rgPixels[i] = alpha > 0 ? -1 : unchecked((int)color);
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                int alpha = rgPixels[i] >> 24 & 255;
                rgPixels[i] = alpha > 0 ? unchecked((int)color) : -1;
            }
        }
        // Invalidate follows the pixel writes, so the bitmap handed to the Image shows the
        // recoloured pixels.
        bmp.Invalidate();
        Image img = new Image();
        img.Width = width;
        img.Height = height;
        img.Source = bmp.Bitmap;
        return img;
    }

    #endregion

    public sealed class TextBuffer
    {
        private StringBuilder sb;

        public TextBuffer()
        {
        }
    }

    /// <summary>
    /// A float point used while walking path data; the implicit conversion below lets it be
    /// assigned straight to WPF Point properties such as StartPoint and Point1.
    /// </summary>
    public struct Point2
    {
        public float X;
        public float Y;

        public Point2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator Point(Point2 pt)
        {
            return new Point((double)pt.X, (double)pt.Y);
        }
    }

    public sealed partial class PathTokenizer
    {
        private char[] rgChars;
        private int ich;
        private int cch;
        /// <summary>
        /// Tokens taken by PeekTokenChunk wait here until ReadTokenString hands them out, so
        /// peeking never loses a token.
        /// </summary>
        private Stack<string> rgPushed = new Stack<string>();

        public PathTokenizer(string szPath)
        {
            // A null szPath throws NullReferenceException from ToCharArray; an empty one gives no
            // tokens.
            rgChars = szPath.ToCharArray();
            ich = 0;
            cch = rgChars.Length;
        }
    }

    public sealed partial class PathWriter
    {
        private StringBuilder sb;
        /// <summary>
        /// count lets GetText return an empty string when nothing has been appended and sb is still
        /// null.
        /// </summary>
        private int count;

        public PathWriter()
        {
        }
    }
}
