/*
 * Lays out and displays one word tile on a host canvas. BuildLayout renders the text, rasterizes
 * it into a bitmask and compresses the mask into horizontal and vertical pixel runs, which
 * PlacementResult stores with an angle. It also builds two WPF Grids: the visible Outline and a
 * non-hit-testable Overlay that PulseAnimator animates. BuildLayout must have run, through
 * EnsureLayout or SetLocation, before FindPlacement, UpdatePositions or the mouse handlers touch
 * Outline, Overlay or Placements. SetLocation keeps the host grid's record in step with Location,
 * and UpdatePositions then attaches, moves or detaches the Grids on the host canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public sealed partial class Animator
{
	public int Index;
	public IViewActions Host;
	public string Text;
	public int Frequency;
	public int Weight;
	public Pair2<double, double>? PixelBounds;
	public int Width;
	public int Height;
	public VisualKit.ArgbColor? ColorOverride;
	public string Label;
	public int? TargetAngle;
	public string Description;
	public bool IsSelected;
	/// <summary>
	/// Records the typeface, font, size and surface used by the last BuildLayout, so EnsureLayout
	/// can tell whether a rebuild is needed.
	/// </summary>
	private CacheKey renderCache;
	public PlacementResult Placement;
	/// <summary>
	/// Placements computed so far, one per angle. FindPlacement moves the one it returns to index
	/// 0, and GetFirstPlacement reads that slot.
	/// </summary>
	public List<PlacementResult> Placements;
	public Grid Outline;
	public Grid Overlay;
	/// <summary>
	/// Created by BuildLayout over the Overlay grid. Show and Hide play it forward or backward.
	/// </summary>
	private PulseAnimator pulse;
	public int Rotation;
	/// <summary>
	/// Rounded product of the outline's actual width and height, set by BuildLayout.
	/// </summary>
	public int Area;
	/// <summary>
	/// Count of set pixels in the dilated base mask, taken from PlacementResult.GetTotal.
	/// </summary>
	public int Score;
	public GlyphSpec FontEntry;
	public string Tooltip;
	/// <summary>
	/// Padded mask bounds relative to the text's own origin, with the drawing margin subtracted.
	/// </summary>
	public Pair2<PointD, PointD> BoundsRect;
	/// <summary>
	/// Centre of the padded mask, in the same coordinates as BoundsRect.
	/// </summary>
	public PointD Anchor;
	private bool isDragging;
	private VisualKit.IDirtyRenderable currentOutline;
	public int FontSize = 12;
	/// <summary>
	/// Grids replaced by a rebuild are queued here. The next UpdatePositions detaches them from
	/// their canvas and clears the list.
	/// </summary>
	public List<Grid> Grids = new List<Grid>();
	public VisualKit.ArgbColor Color = VisualKit.ArgbColor.White;
	/// <summary>
	/// Centre point of the tile on the canvas. Null means the tile is not placed.
	/// </summary>
	public PointD? Location;
	public PointD? SavedLocation;
	/// <summary>
	/// Difference between the Outline's Canvas.Left/Top and the pointer when a drag starts. It
	/// keeps the grab point fixed under the pointer during the drag.
	/// </summary>
	private Point dragOffset;

	public VisualKit.IDirtyRenderable GetOutline()
	{
		return currentOutline;
	}

	private void SetOutline(VisualKit.IDirtyRenderable value)
	{
		currentOutline = value;
	}

	public static void Initialize()
	{
	}

	public void Show()
	{
		// The host tracks one shown tile, so showing an already shown tile does nothing. Any other
		// shown tile is hidden first.
		if (this.Host.GetTile() == this)
		{
			return;
		}
		if (this.Host.GetTile() != null)
		{
			this.Host.GetTile().Hide();
		}
		this.Host.SetTile(this);
		// The outline is dimmed while the overlay above it plays its pulse.
		this.Outline.Opacity = 0.1;
		this.Overlay.Visibility = Visibility.Visible;
		this.pulse.Play(true, null);
	}

	public void Hide()
	{
		if (this.Host.GetTile() != this)
		{
			return;
		}
		this.Host.SetTile(null);
		// The pulse plays backward. When it finishes, RestoreOutline puts the outline back to full
		// opacity and collapses the overlay.
		this.pulse.Play(false, new Action(this.RestoreOutline));
	}

	public void SetColor(VisualKit.ArgbColor color)
	{
		this.Color = color;
		if (this.Outline != null)
		{
			// Each grid's Tag holds the text element that BuildLayout placed inside it, so the
			// brush is applied to the text, not to the grid.
			ClientHelpers.SetElementBrush(FrameworkExtensions.CastOrThrow<FrameworkElement>(this.Outline.Tag), new SolidColorBrush((System.Windows.Media.Color)color));
		}
		if (this.Overlay != null)
		{
			ClientHelpers.SetElementBrush(FrameworkExtensions.CastOrThrow<FrameworkElement>(this.Overlay.Tag), new SolidColorBrush((System.Windows.Media.Color)color));
		}
		if (this.GetOutline() != null)
		{
			this.GetOutline().SetForeground(color);
		}
	}

	/// <summary>
	/// Returns the axis-aligned box around four points. For example, (0,0), (2,1), (1,3) and (-1,2)
	/// give (-1,0) to (2,3).
	/// </summary>
	private static VisualKit.DoubleRect GetBounds(VisualKit.DoublePoint first, VisualKit.DoublePoint second, VisualKit.DoublePoint third, VisualKit.DoublePoint fourth)
	{
		double x1 = first.X;
		double x2 = second.X;
		double x3 = third.X;
		double x4 = fourth.X;
		double y1 = first.Y;
		double y2 = second.Y;
		double y3 = third.Y;
		double y4 = fourth.Y;
		return new VisualKit.DoubleRect(
			new VisualKit.DoublePoint(Math.Min(Math.Min(x1, x2), Math.Min(x3, x4)), Math.Min(Math.Min(y1, y2), Math.Min(y3, y4))),
			new VisualKit.DoublePoint(Math.Max(Math.Max(x1, x2), Math.Max(x3, x4)), Math.Max(Math.Max(y1, y2), Math.Max(y3, y4))));
	}

	/// <summary>
	/// Renders the source placement rotated by angle on the UI thread and turns the resulting
	/// bitmap into a new run-length placement. Its offset is taken from the anchor that Render
	/// leaves in the context.
	/// </summary>
	public PlacementResult PlaceAtAngle(PlacementResult source, ref int width, ref int height, int angle, out int minX, out int maxX, out int minY, out int maxY)
	{
		PlacementContext context = new PlacementContext();
		context.placement = source;
		context.angle = angle;
		context.owner = this;
		context.availableWidth = width;
		context.availableHeight = height;
		context.halfWidth = width / 2;
		context.halfHeight = height / 2;
		context.bitmap = null;
		context.cursorX = 0;
		context.cursorY = 0;
		context.bitmapWidth = 0;
		context.bitmapHeight = 0;
		context.anchorX = 0;
		context.anchorY = 0;
		// Rendering has to happen on the UI thread, so this call blocks until it is done. Render
		// leaves the bitmap size in bitmapWidth/bitmapHeight and the offset in anchorX/anchorY.
		ClientHelpers.InvokeOnUiThreadAndWait(new Action(context.Render));
		int renderWidth = context.bitmapWidth;
		int renderHeight = context.bitmapHeight;
		PlacementResult result = BuildPlacement(context.angle, context.bitmap.GetPixels(), renderWidth, renderHeight, out minX, out maxX, out minY, out maxY);
		result.SetOffset(context.anchorX, context.anchorY);
		return result;
	}

	/// <summary>
	/// Treats pixels as a row-major width by height mask in which any nonzero value is set. Each
	/// maximal run of set pixels becomes one Rgb entry: Red is the start x, Green is y, Blue is the
	/// length.
	/// </summary>
	public static PlacementResult BuildPlacement(int angle, int[] pixels, int width, int height, out int minX, out int maxX, out int minY, out int maxY)
	{
		minX = int.MaxValue;
		maxX = int.MinValue;
		minY = int.MaxValue;
		maxY = int.MinValue;
		List<Rgb> rows = new List<Rgb>();
		int index = 0;
		// Row pass: skip zeros, then consume non-zeros, repeating until the row ends. For example,
		// row y=2 holding 0,1,1,0,1 yields (1,2,2) and (4,2,1).
		for (int y = 0; y < height; y++)
		{
			int rowStart = index;
			int rowEnd = index + width;
			while (index < rowEnd)
			{
				while (index < rowEnd && pixels[index] == 0)
				{
					index++;
				}
				int runStart = index;
				while (index < rowEnd && pixels[index] != 0)
				{
					index++;
				}
				int runEnd = index;
				if (runStart < runEnd)
				{
					int x = runStart - rowStart;
					int length = runEnd - runStart;
					rows.Add(new Rgb { Red = x, Green = y, Blue = length });	// Horizontal run
					minX = Math.Min(minX, x);
					maxX = Math.Max(maxX, x + length - 1);
					minY = Math.Min(minY, y);
					maxY = Math.Max(maxY, y);
				}
			}
		}
		// Column pass walks each column with a stride of width. x + size is the first index past
		// the column's last cell.
		int size = width * height;
		List<Rgb> columns = new List<Rgb>();
		for (int x = 0; x < width; x++)
		{
			int cell = x;
			int end = x + size;
			int y = 0;
			while (cell < end)
			{
				while (cell < end && pixels[cell] == 0)
				{
					cell += width;
					y++;
				}
				int runStart = y;
				while (cell < end && pixels[cell] != 0)
				{
					cell += width;
					y++;
				}
				int runEnd = y;
				if (runStart < runEnd)
				{
					int length = runEnd - runStart;
					// Here Red is x, Green is the run's start y and Blue is its length. Both
					// passes cover the same pixels, so the bounds agree. On an all-zero mask the
					// bounds stay at int.MaxValue and int.MinValue.
					columns.Add(new Rgb { Red = x, Green = runStart, Blue = length });	// Vertical run
					minX = Math.Min(minX, x);
					maxX = Math.Max(maxX, x);
					minY = Math.Min(minY, runStart);
					maxY = Math.Max(maxY, runStart + length - 1);
				}
			}
		}
		return new PlacementResult(angle, rows.ToArray(), columns.ToArray());
	}

	private static double Square(double value)
	{
		return value * value;
	}

	/// <summary>
	/// Only strings containing the marker are reflowed. Pieces are split on runs of '~'. A run of
	/// one or two tildes joins the next piece to the current token. Three or more force a line
	/// break after the token. The line width with the best score is then used to rebuild the text.
	/// </summary>
	public static string WrapText(string value)
	{
		if (value == string.Empty || !value.Contains(StringTable.Get(-1127014881)))
		{
			return value;
		}
		// Surrounding whitespace and any leading or trailing tildes are removed, so an edge tilde
		// never yields an empty piece.
		value = value.Trim().Trim(new char[]
		{
			'~'
		});
		if (value == string.Empty)
		{
			return value;
		}
		List<WordToken> tokens = new List<WordToken>();
		int position = 0;
		int length = value.Length;
		// The starting token has null text, so the first piece always starts a new token instead
		// of being added to nothing.
		WordToken current = new WordToken { Kind = WordToken.WordBreakKind.ForcedBreak, Text = null };
		while (position < length)
		{
			int separator = value.IndexOf('~', position);
			if (separator == -1)
			{
				separator = length;
			}
			string text = value.Substring(position, separator - position);
			int next = separator;
			while (next < length && value[next] == '~')
			{
				next++;
			}
			WordToken.WordBreakKind kind = WordToken.WordBreakKind.Breakable;
			// The kind describes the separator after this piece. The final piece, which reaches
			// the end of the string, stays Breakable.
			if (next != length)
			{
				int tildes = next - separator;
				if (tildes == 1)
				{
					kind = WordToken.WordBreakKind.Joined;
				}
				else if (tildes == 2)
				{
					kind = WordToken.WordBreakKind.Joined;
				}
				else
				{
					kind = WordToken.WordBreakKind.ForcedBreak;
				}
			}
			// A joined token absorbs the next piece. For example, "a~b~~~c" gives the tokens "a"
			// and "b" joined as ForcedBreak, then "c".
			if (current.Kind == WordToken.WordBreakKind.Joined)
			{
				current = new WordToken
				{
					Kind = kind,
					Text = current.Text + StringTable.Get(-1126997491) + text
				};
			}
			else
			{
				if (current.Text != null)
				{
					tokens.Add(current);
				}
				current = new WordToken
				{
					Kind = kind,
					Text = text
				};
			}
			position = next;
		}
		tokens.Add(new WordToken
		{
			Text = current.Text,
			Kind = WordToken.WordBreakKind.Breakable
		});
		WordToken[] array = tokens.ToArray();
		int count = array.Length;
		if (count == 1)
		{
			return array[0].Text;
		}
		int bestWidth = -1;
		double bestScore = double.MinValue;
		// Tries every width limit from 1 to length-1 and greedily fills lines. lineLength starts
		// very large, so the first token always opens a line and is counted. A token longer than
		// the limit still gets its own line and widens maxWidth.
		for (int limit = 1; limit < length; limit++)
		{
			int maxWidth = limit;
			int lineLength = 1073741823;
			int lines = 0;
			for (int j = 0; j < count; j++)
			{
				int tokenLength = array[j].Text.Length;
				// The extra 1 reserves room for the separator between tokens on the same line.
				int needed = ((lineLength != 0) ? 1 : 0) + tokenLength;
				if (lineLength + needed <= limit)
				{
					if (j == 0 || array[j - 1].Kind != WordToken.WordBreakKind.ForcedBreak)
					{
						lineLength += needed;
						continue;
					}
				}
				lineLength = tokenLength;
				maxWidth = Math.Max(maxWidth, tokenLength);
				lines++;
			}
			double aspect = (double)maxWidth / (double)lines;
			// The aspect score peaks when lines are four times wider than they are tall. For
			// example, length 20 on 2 lines of width 10 gives aspect 5, aspect score 0.8, fill
			// 20/20 = 1, so the score is 0.8.
			double aspectScore = (aspect < 4.0) ? (aspect / 4.0) : (4.0 / aspect);
			double fill = (double)length / (double)(lines * maxWidth);
			double score = fill * aspectScore;
			// The comparison is strict, so on equal scores the smallest limit wins.
			if (bestScore < score)
			{
				bestScore = score;
				bestWidth = maxWidth;
			}
		}
		string result = string.Empty;
		int currentLength = 1073741823;
		int lineCount = 0;
		// Replays the same greedy fill with bestWidth. Tokens on one line are joined by one
		// separator string, and each new line after the first is prefixed by another.
		for (int k = 0; k < count; k++)
		{
			int tokenLength = array[k].Text.Length;
			int needed = ((currentLength != 0) ? 1 : 0) + tokenLength;
			if (currentLength + needed <= bestWidth)
			{
				if (k == 0 || array[k - 1].Kind != WordToken.WordBreakKind.ForcedBreak)
				{
					if (currentLength > 0)
					{
						result += StringTable.Get(-1126997491);
					}
					result += array[k].Text;
					currentLength += needed;
					continue;
				}
			}
			result = result + ((lineCount == 0) ? string.Empty : StringTable.Get(-1127011719)) + array[k].Text;
			currentLength = tokenLength;
			lineCount++;
		}
		return result;
	}

	/// <summary>
	/// Reuses or recreates the outline at the given scale and stores it as the current outline.
	/// </summary>
	public VisualKit.IDirtyRenderable RenderOutline(float scale)
	{
		VisualKit.FontSettings typeface = this.FontEntry.typeface;
		VectorFont font = (this.FontEntry == null ? null : this.FontEntry.font);
		this.SetOutline(GetOrCreateOutline(this.GetOutline(), this.Text, this.Color, scale, typeface, font, this));
		return this.GetOutline();
	}

	/// <summary>
	/// Creates the renderable for the word.
	/// If existing is not null and matches text and fonts, it is reused and only its scale is updated.
	/// </summary>
	public static VisualKit.IDirtyRenderable GetOrCreateOutline(VisualKit.IDirtyRenderable existing, string text, VisualKit.ArgbColor color, float scale, VisualKit.FontSettings typeface, VectorFont font, object tag)
	{
		bool hasFont = font != null;
		// Reuse requires a vector font and the very same font and settings objects. A matching
		// outline only has its scale changed.
		if (hasFont && existing != null && existing.GetText() == text && (object)existing.GetFont() == (object)font && (object)existing.GetFontSettings() == (object)typeface)
		{
			if (existing.GetScale() != scale)
			{
				existing.SetScale(scale);
			}
			return existing;
		}
		if (font == null)
		{
			// Without a vector font a new TextLabel is always built. The owner goes in as its tag,
			// as it does for PathIcon below, so mouse handlers can recover the Animator from the
			// element's Tag.
			return new VisualKit.TextLabel(text, typeface, VisualKit.TextLabel.NormalWeight, scale, color, tag);
		}
		VisualKit.IDirtyRenderable word = new VisualKit.PathIcon(text, font, color, scale);
		word.FrameworkElement.CacheMode = new BitmapCache();
		word.FrameworkElement.Tag = tag;
		return word;
	}

	public void EnsureLayout()
	{
		VisualKit.FontSettings typeface = this.FontEntry.typeface;
		VectorFont font = (this.FontEntry == null ? null : this.FontEntry.font);
		// The layout is rebuilt on the UI thread only when there is no cache or the typeface, font
		// or size changed. BuildLayout creates WPF elements, so it has to run there.
		if (this.renderCache == null || !VisualKit.FontSettings.AreEqual(typeface, this.renderCache.Typeface) || (object)this.renderCache.Font != (object)font || this.renderCache.Size != this.FontSize)
		{
			ClientHelpers.InvokeOnUiThreadAndWait(new Action(this.RebuildLayout));
		}
		// Makes sure a placement for the current rotation sits at index 0 of Placements.
		this.FindPlacement(this.Rotation);
	}

	/// <summary>
	/// Ten percent of the size, rounded and clamped to 1..2. For example, 12 gives 1, and 18 or 40
	/// gives 2.
	/// </summary>
	public static int ComputeStep(int size)
	{
		return Math.Max(1, Math.Min(2, (int)Math.Round(size * 0.1)));
	}

	public void BuildLayout()
	{
		// A rebuild drops placements made for the old rendering.
		if (this.Placements != null)
		{
			this.Placements.Clear();
		}
		VisualKit.FontSettings typeface = this.FontEntry.typeface;
		VectorFont font = (this.FontEntry == null ? null : this.FontEntry.font);
		this.SetOutline(GetOrCreateOutline(this.GetOutline(), this.Text, this.Color, (float)this.FontSize, typeface, font, this));
		FrameworkElement textBlock = this.GetOutline().FrameworkElement;
		// The outline's dirty flag marks that handlers are already attached. Without it, a reused
		// outline would receive duplicate mouse handlers.
		if (!this.GetOutline().Dirty())
		{
			textBlock.MouseEnter += new MouseEventHandler(this.TextBlock_MouseEnter);
			textBlock.MouseLeave += new MouseEventHandler(this.TextBlock_MouseLeave);
			textBlock.MouseMove += new MouseEventHandler(this.TextBlock_MouseMove);
			textBlock.MouseLeftButtonDown += new MouseButtonEventHandler(this.TextBlock_MouseLeftButtonDown);
			textBlock.MouseLeftButtonUp += new MouseButtonEventHandler(this.TextBlock_MouseLeftButtonUp);
			textBlock.LostMouseCapture += new MouseEventHandler(this.TextBlock_LostMouseCapture);
			this.GetOutline().Dirty(true);
		}
		this.Area = (int)Math.Round(this.GetOutline().ActualWidth * this.GetOutline().ActualHeight);
		int textWidth = (int)Math.Ceiling(this.GetOutline().ActualWidth);
		int textHeight = (int)Math.Ceiling(this.GetOutline().ActualHeight);
		int margin = Math.Min(10, this.FontSize);
		VisualKit.BitmapCanvas bitmap = null;
		int[] baseBuffer = null;
		bool needsResize;
		// Draws the text inside a margin. If any border pixel is set, the glyphs may be clipped,
		// so the margin doubles and the text is drawn again.
		do
		{
			this.Width = textWidth + 2 * margin;
			this.Height = textHeight + 2 * margin;
			bitmap = new VisualKit.BitmapCanvas(this.Width, this.Height);
			this.GetOutline().DrawTo(bitmap, new VisualKit.TransformBuilder().Translate((float)margin, (float)margin), true);
			needsResize = false;
			baseBuffer = bitmap.GetPixels();
			for (int i = 0, k = 0; i < this.Height; i++, k += this.Width)
			{
				if (baseBuffer[k] != 0)
				{
					needsResize = true;
				}
				if (baseBuffer[k + this.Width - 1] != 0)
				{
					needsResize = true;
				}
			}
			for (int i = 0; i < this.Width; i++)
			{
				if (baseBuffer[i] != 0)
				{
					needsResize = true;
				}
				if (baseBuffer[i + (this.Height - 1) * this.Width] != 0)
				{
					needsResize = true;
				}
			}
			if (needsResize)
			{
				margin *= 2;
			}
		}
		while (needsResize);
		int step = ComputeStep(this.FontSize);
		// Dilating the mask by the step grows each shape, which keeps a gap between neighbouring
		// tiles.
		ClientHelpers.DilateBitmask(baseBuffer, this.Width, this.Height, step, step);
		CacheKey key = new CacheKey();
		key.Surface = this.GetOutline();
		key.Typeface = typeface;
		key.Font = font;
		key.Size = this.FontSize;
		this.renderCache = key;
		int minX, maxX, minY, maxY;
		this.Placement = BuildPlacement(0, baseBuffer, this.Width, this.Height, out minX, out maxX, out minY, out maxY);
		this.Score = this.Placement.GetTotal();
		// Pads the tight mask bounds by an eighth of the shorter side, at least 2. For example, an
		// 80 by 24 mask gets 3 on every side.
		int newborder = Math.Max(2, Math.Min(maxX - minX + 1, maxY - minY + 1) / 8);
		minX -= newborder;
		maxX += newborder;
		minY -= newborder;
		maxY += newborder;
		// Bounds are stored relative to the text origin by removing the drawing margin. Width and
		// Height then shrink to the padded bounds.
		this.BoundsRect = new Pair2<PointD, PointD>(new PointD(minX - margin, minY - margin), new PointD(maxX + 1 - margin, maxY + 1 - margin));
		this.Width = maxX - minX + 1;
		this.Height = maxY - minY + 1;
		if (this.Width <= 0 || this.Height <= 0)
		{
			throw new Exception(StringTable.Get(-1127014889));
		}
		int centerX = minX + this.Width / 2;
		int centerY = minY + this.Height / 2;
		// The placement offset is the centre of the padded bounds, which is the point that
		// Location refers to.
		this.Placement.SetOffset(centerX, centerY);
		this.Anchor = new PointD
		{
			X = centerX - margin,
			Y = centerY - margin
		};
		if (this.Placements == null)
		{
			this.Placements = new List<PlacementResult>();
		}
		this.Placements.Add(this.Placement);
		// The previous grids are queued in Grids, so UpdatePositions can detach them.
		if (this.Outline != null)
		{
			this.Grids.Add(this.Outline);
		}
		this.Outline = new Grid
		{
			 Width = this.Width
			,Height = this.Height
			,RenderTransformOrigin = new Point(0.5, 0.5)
			,Tag = textBlock
			,RenderTransform = new RotateTransform
			{
				Angle = this.Rotation
			}
		};
		Border canvasBlock = new Border();
		canvasBlock.Width = this.Width;
		canvasBlock.Height = this.Height;
		canvasBlock.CornerRadius = new CornerRadius(newborder);
		canvasBlock.Background = VisualKit.ArgbColor.ClearBrush;
		this.Outline.Children.Add(canvasBlock);
		// A reused text element may still sit in an old grid, and WPF allows only one parent, so
		// it is detached first.
		if (textBlock.Parent != null)
		{
			FrameworkExtensions.CastOrThrow<Grid>(textBlock.Parent).Children.Remove(textBlock);
		}
		this.Outline.Children.Add(textBlock);
		// These margins shift the text inside the cropped grid so that it lines up with the mask
		// bounds.
		double offsetRight = this.Width - textWidth - (margin - minX);
		double offsetBottom = this.Height - textHeight - (margin - minY);
		textBlock.Margin = new Thickness(margin - minX, margin - minY, offsetRight, offsetBottom);
		VisualKit.IRenderable overlayOutline = GetOrCreateOutline(null, this.Text, this.Color, (float)this.FontSize, typeface, font, this);
		FrameworkElement newBlock = overlayOutline.FrameworkElement;
		if (this.Overlay != null)
		{
			this.Grids.Add(this.Overlay);
		}
		this.Overlay = new Grid
		{
			Width = this.Width,
			Height = this.Height,
			RenderTransformOrigin = new Point(0.5, 0.5),
			IsHitTestVisible = false,
			Tag = newBlock
		};
		Border canvasBlock2 = new Border();
		canvasBlock2.Width = this.Width;
		canvasBlock2.Height = this.Height;
		canvasBlock2.CornerRadius = new CornerRadius(newborder);
		canvasBlock2.Background = VisualKit.ArgbColor.ClearBrush;
		this.Overlay.Children.Add(canvasBlock2);
		this.Overlay.Children.Add(newBlock);
		newBlock.Margin = new Thickness(margin - minX, margin - minY, offsetRight, offsetBottom);
		// The pulse scale is how many times the tile fits in the view, floored and clamped to
		// 1..2, then raised to 5% of the view-to-tile ratio and truncated. For example, an 800x600
		// view and a 100x50 tile give 8, then 2.
		int zoom = (int)Math.Floor(Math.Min(this.Host.GetViewWidth() / Math.Max(1.0, this.Width), this.Host.GetViewHeight() / Math.Max(1.0, this.Height)));
		zoom = Math.Max(1, Math.Min(2, zoom));
		zoom = (int)Math.Max(zoom, Math.Max(0.05 * this.Host.GetViewWidth() / this.Width, 0.05 * this.Host.GetViewHeight() / this.Height));
		double scale = zoom;
		this.pulse = new PulseAnimator(this.Overlay, newBlock, canvasBlock2, 1.0, scale, this.Rotation);
	}

	public void UpdatePositions()
	{
		// Grids replaced by a rebuild are removed from whatever canvas holds them.
		if (this.Grids.Count > 0)
		{
			foreach (var grid in this.Grids)
			{
				if (grid.Parent != null)
				{
					(grid.Parent as Canvas).Children.Remove(grid);
				}
			}
			this.Grids.Clear();
		}
		if (!this.Location.HasValue)
		{
			if (this.Outline != null && this.Outline.Parent != null)
			{
				(this.Outline.Parent as Canvas).Children.Remove(this.Outline);
			}
			if (this.Overlay != null && this.Overlay.Parent != null)
			{
				(this.Overlay.Parent as Canvas).Children.Remove(this.Overlay);
			}
		}
		else
		{
			var location = this.Location.Value;
			if (this.Outline == null)
			{
				throw new Exception();
			}
			if (this.Outline.Parent == null)
			{
				this.Host.GetCanvas().Children.Add(this.Outline);
			}
			if (this.Overlay == null)
			{
				throw new Exception(StringTable.Get(-1127014838));
			}
			if (this.Overlay.Parent == null)
			{
				this.Host.GetCanvas().Children.Add(this.Overlay);
				// The overlay is added hidden, and only Show makes it visible.
				this.Overlay.Visibility = Visibility.Collapsed;
			}
			// Location is the centre, so half the tile size is subtracted to get the top-left
			// corner.
			this.Outline.SetValue(Canvas.LeftProperty, (double)(location.X - this.Width / 2));
			this.Outline.SetValue(Canvas.TopProperty, (double)(location.Y - this.Height / 2));
			this.Overlay.SetValue(Canvas.LeftProperty, (double)(location.X - this.Width / 2));
			this.Overlay.SetValue(Canvas.TopProperty, (double)(location.Y - this.Height / 2));
		}
	}

	public bool TrySetLocation(PointD? location, bool updateGrid)
	{
		return this.SetLocation(location, updateGrid);
	}

	/// <summary>
	/// Returns false when nothing changes: both locations are null, or the point is the same and an
	/// outline exists. Otherwise the tile leaves its old grid cell if it had one, and either is
	/// unplaced (and hidden if shown) or is laid out if needed and added at the new point. It does
	/// not move the canvas elements, which UpdatePositions does.
	/// </summary>
	public bool SetLocation(PointD? location, bool updateGrid)
	{
		if (!this.Location.HasValue && !location.HasValue)
		{
			return false;
		}
		if (this.Location.HasValue && location.HasValue)
		{
			var oldVal = this.Location.Value;
			var newVal = location.Value;
			if (oldVal.X == newVal.X && oldVal.Y == newVal.Y && this.GetOutline() != null)
			{
				return false;
			}
		}
		bool changed = false;
		if (this.Location.HasValue)
		{
			if (updateGrid)
			{
				this.Host.GetGrid().RemoveTile(this, this.Location.Value.X, this.Location.Value.Y);
			}
			changed = true;
		}
		if (!location.HasValue)
		{
			this.Location = null;
			if (this.Host.GetTile() == this)
			{
				this.Hide();
			}
		}
		else
		{
			PointD newLocation = location.Value;
			this.Location = new PointD
			{
				X = newLocation.X,
				Y = newLocation.Y
			};
			if (this.GetOutline() == null)
			{
				this.EnsureLayout();
			}
			if (updateGrid)
			{
				this.Host.GetGrid().AddTile(this, newLocation.X, newLocation.Y);
			}
			changed = true;
		}
		return changed;
	}

	/// <summary>
	/// Any maps rnd.Next() % 180 - 90, which is in -90..89, onto 270..359 or 0..89. For example, 30
	/// becomes -60, which becomes 300.
	/// </summary>
	public int PickAngle(Galtevik.AngleType angleType, Random rnd)
	{
		int angle;
		switch (angleType)
		{
		case Galtevik.AngleType.Horizontal:
			return 0;

		case Galtevik.AngleType.Vertical:
			return 270;

		case Galtevik.AngleType.Orthogonal:
			if (rnd.Next() % 2 != 0)
			{
				return 270;
			}
			return 0;

		case Galtevik.AngleType.Any:
			angle = rnd.Next() % 180;
			angle -= 90;
			if (angle < 0)
			{
				angle += 360;
			}
			return angle;

		default:
			throw new Exception(StringTable.Get(-1127014815));
		}
	}

	/// <summary>
	/// Rotate the text
	/// </summary>
	public bool SetRotation(int rotation)
	{
		// Only stores the angle. ApplyRotation pushes it to the Outline and the pulse.
		bool changed = this.Rotation != rotation;
		this.Rotation = rotation;
		return changed;
	}

	public void ApplyRotation()
	{
		if (this.Outline != null)
		{
			this.Outline.RenderTransform = new RotateTransform
			{
				Angle = this.Rotation
			};
		}
		if (this.pulse != null)
		{
			this.pulse.SetRotation(this.Rotation);
		}
	}

	public PlacementResult GetFirstPlacement()
	{
		if (this.Placements != null)
		{
			return this.Placements[0];
		}
		return null;
	}

	/// <summary>
	/// Normalizes r to 0..359, so -90 becomes 270 and 450 becomes 90. A cached placement with that
	/// angle is moved to the front. Otherwise the base Placement is rendered at that angle and
	/// inserted at index 0.
	/// </summary>
	public PlacementResult FindPlacement(int r)
	{
		r %= 360;
		if (r < 0)
		{
			r += 360;
		}
		if (this.Placements[0].GetAngle() != r)
		{
			PlacementResult cached = null;
			foreach (PlacementResult previous in this.Placements)
			{
				if (previous.GetAngle() == r)
				{
					cached = previous;
					break;
				}
			}
			if (cached != null)
			{
				this.Placements.Remove(cached);
				this.Placements.Insert(0, cached);
				return cached;
			}
		}
		int width = this.Width;
		int height = this.Height;
		int minX;
		int maxX;
		int minY;
		int maxY;
		PlacementResult result = this.PlaceAtAngle(this.Placement, ref width, ref height, r, out minX, out maxX, out minY, out maxY);
		this.Placements.Insert(0, result);
		return result;
	}

	private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
	{
		// The element's Tag is the owning Animator, set in GetOrCreateOutline. In Browse mode,
		// hovering over a tile shows it and leaving it hides it.
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Browse && this.Host.GetTile() == tile)
		{
			this.Host.GetTile().Hide();
		}
	}

	private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
	{
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Browse)
		{
			if (this.Host.GetTile() == tile)
			{
				return;
			}
			if (this.Host.GetTile() != null)
			{
				this.Host.GetTile().Hide();
			}
			tile.Show();
		}
	}

	private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Edit)
		{
			this.isDragging = false;
			(sender as FrameworkElement).ReleaseMouseCapture();
			// Converts the dragged top-left corner back to a centre point, as Location expects.
			int x = (int)Math.Round((double)tile.Outline.GetValue(Canvas.LeftProperty)) + tile.Width / 2;
			int y = (int)Math.Round((double)tile.Outline.GetValue(Canvas.TopProperty)) + tile.Height / 2;
			// Tiles that overlap the drop point are unplaced before the dragged tile is placed
			// there.
			Animator[] displaced = tile.Host.GetGrid().FindOverlapping(tile, x, y, false);
			if (displaced != null)
			{
				foreach (Animator other in displaced)
				{
					other.TrySetLocation(null, true);
				}
			}
			tile.TrySetLocation(new PointD { X = x, Y = y }, true);
			tile.Host.GetGrid().SetTask(null);
			this.Host.GetGrid().Refresh();
			this.Host.SetFlags(true, false);
		}
	}

	private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Edit)
		{
			this.isDragging = true;
			FrameworkElement frameworkElement = FrameworkExtensions.CastOrThrow<FrameworkElement>(tile.Outline.Parent);
			// The offset is measured in the coordinates of the canvas that holds the Outline. The
			// mouse is captured so the drag keeps receiving events outside the text.
			this.dragOffset = new Point((double)tile.Outline.GetValue(Canvas.LeftProperty) - e.GetPosition(frameworkElement).X, (double)tile.Outline.GetValue(Canvas.TopProperty) - e.GetPosition(frameworkElement).Y);
			(sender as FrameworkElement).CaptureMouse();
		}
	}

	private void TextBlock_LostMouseCapture(object sender, MouseEventArgs e)
	{
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Edit)
		{
			// Losing capture ends the drag, so later moves no longer reposition the tile.
			this.isDragging = false;
		}
	}

	private void TextBlock_MouseMove(object sender, MouseEventArgs e)
	{
		Animator tile = (sender as FrameworkElement).Tag as Animator;
		if (tile.Host.GetLayoutMode() == LayoutMode.Edit)
		{
			// Moves only the Outline. The grid record and the Overlay are updated on button
			// release.
			if (!this.isDragging)
			{
				return;
			}
			FrameworkElement frameworkElement = FrameworkExtensions.CastOrThrow<FrameworkElement>(tile.Outline.Parent);
			Point position = e.GetPosition(frameworkElement);
			tile.Outline.SetValue(Canvas.LeftProperty, position.X + this.dragOffset.X);
			tile.Outline.SetValue(Canvas.TopProperty, position.Y + this.dragOffset.Y);
		}
	}

	/// <summary>
	/// Completion callback for the reversed pulse in Hide.
	/// </summary>
	private void RestoreOutline()
	{
		this.Outline.Opacity = 1.0;
		this.Overlay.Visibility = Visibility.Collapsed;
	}

	private void RebuildLayout()
	{
		this.BuildLayout();
	}

	public sealed partial class PlacementResult
	{
		private int total;
		private int angle;
		private Rgb[] rows;
		private Rgb[] columns;

		/// <param name="angle"> a degree angle</param>
		public PlacementResult(int angle, Rgb[] rows, Rgb[] columns)
		{
			this.SetAngle(angle);
			this.SetRows(rows);
			this.SetColumns(columns);
			this.SetTotal(0);
			if (this.GetRows() != null)
			{
				for (int i = 0; i < this.GetRows().Length; i++)
				{
					this.SetTotal(this.GetTotal() + this.GetRows()[i].Blue);
				}
			}
		}
	}

	private sealed partial class PlacementContext
	{
		public int availableWidth;
		public int availableHeight;
		public int halfWidth;
		public int halfHeight;
		public VisualKit.BitmapCanvas bitmap;
		public int cursorX;
		public int cursorY;
		public int bitmapWidth;
		public int bitmapHeight;
		public int anchorX;
		public int anchorY;
		public Animator owner;
		public PlacementResult placement;
		public int angle;
	}

	private sealed class CacheKey
	{
		public VisualKit.IRenderable Surface;
		public VisualKit.FontSettings Typeface;
		public VectorFont Font;
		public int Size;
	}

	/// <summary>
	/// One unit of wrapped text. Kind states what separated it from the next token.
	/// </summary>
	public struct WordToken
	{
		public WordToken.WordBreakKind Kind;
		public string Text;

		public enum WordBreakKind
		{
			Breakable,
			Joined,
			ForcedBreak
		}
	}
}
