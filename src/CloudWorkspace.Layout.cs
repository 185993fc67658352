using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Making a cloud: the words from the text and the options, their sizes, fonts, colours and angles,
/// their places in the shape (WordGrid), and the pixels of the result.
/// </summary>
public sealed partial class CloudWorkspace
{
	public sealed class GenerationRequest
	{
		public SvgPath Shape;
		public CloudSize AspectRatio;
		public ColorPalette Palette;
		/// <summary>Change the theme: to Palette, or to a random one when Palette is null.</summary>
		public bool UsePalette;
		public EntryGroup FontGroup;
		public Galtevik.AngleType? AngleType;
		/// <summary>Change everything that is not locked: theme, fonts, angle type.</summary>
		public bool AutoMode;
		public string Text;
		public ItemRange Items;
		internal Dictionary<string, double> Weights;
	}

	public enum RespinMode { Auto, Font, All, Layout, Color, Theme }

	public enum ViewMode { Normal, Expanded }

	private const string CommonWords = " a about after all also an and any are as at be because been but by can could did do does for from had has have he her him his how i if in into is it its just me more most my no not now of on one only or our out over she so some than that the their them then there these they this to up us was we were what when which who will with would you your ";
	private readonly List<Action> pending = new List<Action>();

	public void Generate(string text)
	{
		Generate(text, null);
	}

	public void Generate(string text, Action<bool, string> done)
	{
		Generate(new GenerationRequest { Text = text }, done, FilterFlag.Words, FilterFlag.Layout);
	}

	/// <summary>Auto and All also change what is not locked; every mode then goes by its flags.</summary>
	public void Respin(RespinMode mode, GenerationRequest request, Action<bool, string> done, params FilterFlag[] flags)
	{
		if (request == null) request = new GenerationRequest();
		request.AutoMode |= mode == RespinMode.Auto || mode == RespinMode.All;
		Generate(request, done, flags);
	}

	/// <summary>
	/// Applies what the request gives, changes what the flags name (Text/Words: the words anew;
	/// Theme, Font, Angle: a random choice unless locked or given; Shape, Aspect, Layout: new places)
	/// and lays the cloud out. Colours are picked anew every time. The work runs on the dispatcher;
	/// IsBusy() is true until it has finished and done has been told.
	/// </summary>
	public void Generate(GenerationRequest request, Action<bool, string> done, params FilterFlag[] flags)
	{
		Start(delegate { return Run(request ?? new GenerationRequest(), flags ?? new FilterFlag[0]); }, done);
	}

	private void Start(Func<string> work, Action<bool, string> done)
	{
		if (IsBusy())
		{
			if (done != null) done(false, string.Empty);
			return;
		}
		busy = true;
		Deployment.Current.Dispatcher.BeginInvoke(new Action(delegate
		{
			string result = null, error = null;
			try { result = work(); }
			catch (Exception e) { error = e.Message; }
			busy = false;
			if (error != null)
			{
				Tell(errorShown, error);
				if (done != null) done(false, error);
				return;
			}
			Loaded = true;
			Tell(statusShown, result);
			if (LogDiagnostics) Tell(logged, result);
			SetFlags(false, true);
			Notify();
			foreach (Action job in pending.ToArray()) job();
			pending.Clear();
			if (done != null) done(true, result);
		}));
	}

	/// <summary>Tells the status listener how many of the words are placed.</summary>
	public void ReportStatus()
	{
		Tell(statusShown, Placed());
	}

	private string Placed()
	{
		int placed = 0;
		if (tiles != null)
			foreach (Animator a in tiles) if (a.Location.HasValue) placed++;
		return placed.ToString(CultureInfo.InvariantCulture) + "/" + (tiles == null ? 0 : tiles.Length).ToString(CultureInfo.InvariantCulture);
	}

	private static bool Has(FilterFlag[] flags, FilterFlag flag)
	{
		foreach (FilterFlag f in flags)
			if ((f & flag) != 0) return true;
		return false;
	}

	private string Run(GenerationRequest r, FilterFlag[] flags)
	{
		bool auto = r.AutoMode || Has(flags, FilterFlag.Auto);
		bool words = tiles == null || r.Text != null || r.Weights != null || Has(flags, FilterFlag.Words) || Has(flags, FilterFlag.Text);
		bool fonts = r.FontGroup != null || (auto || Has(flags, FilterFlag.Font)) && !FontLocked;
		bool angles = r.AngleType.HasValue || auto || Has(flags, FilterFlag.Angle) || Has(flags, FilterFlag.Layout);
		bool places = words || fonts || angles || r.Shape != null || r.AspectRatio != null || Has(flags, FilterFlag.Shape) || Has(flags, FilterFlag.Aspect);
		if (r.Text != null || r.Weights != null)
		{
			SourceText = r.Text;
			weights = r.Weights;
		}
		if (r.Shape != null) shape = r.Shape;
		if (r.AspectRatio != null) size = r.AspectRatio;
		if (r.FontGroup != null) EntryRegistry.GetInstance().SetActiveGroup(r.FontGroup);
		else if (fonts) EntryRegistry.GetInstance().ChooseGroup(FontPreference.GetValue(), random);
		if (r.AngleType.HasValue) ApplyAngle(r.AngleType.Value, true);
		else if (auto && !OrientationLocked) angleType = (Galtevik.AngleType)random.Next(4);
		if (r.Palette != null) palette = r.Palette;
		else if (palette == null || r.UsePalette || (auto || Has(flags, FilterFlag.Theme)) && !ThemeLocked) palette = PaletteStore.GetInstance().PickRandom(random, ThemePreference.GetValue());
		Resize();
		if (words) SetLayout(MakeTiles(BuildWords()));
		else if (places) ClearTiles();
		foreach (Animator a in tiles)
		{
			if (words || fonts) a.FontEntry = EntryRegistry.GetInstance().PickRandomEntry(random);
			if (words || angles) a.SetRotation(a.PickAngle(angleType == Galtevik.AngleType.Random ? (Galtevik.AngleType)random.Next(4) : angleType, random));
		}
		if (places) Arrange();
		foreach (Animator a in tiles) a.SetColor(PickColor(a));
		grid.Refresh();
		return Placed();
	}

	private Dictionary<string, double> weights;

	/// <summary>
	/// The words and their weights, heaviest first: counted from the text (or given as weights),
	/// with the options applied.
	/// </summary>
	private List<KeyValuePair<string, double>> BuildWords()
	{
		Dictionary<string, double> count = new Dictionary<string, double>();
		Dictionary<string, Dictionary<string, double>> forms = new Dictionary<string, Dictionary<string, double>>();
		if (weights != null)
			foreach (KeyValuePair<string, double> w in weights) Count(count, forms, w.Key, w.Value);
		else
			foreach (string w in Tokens(SourceText ?? string.Empty)) Count(count, forms, w, 1);
		foreach (string m in FrequencyModifier.GetValue().Split(new char[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = m.LastIndexOf(':');
			double n;
			string key = Key(colon > 0 ? m.Substring(0, colon) : m);
			if (!count.ContainsKey(key)) Count(count, forms, colon > 0 ? m.Substring(0, colon) : m, 0);
			count[key] = colon > 0 && double.TryParse(m.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : Top(count);
		}
		double spread;
		if (!double.TryParse(NormalizeFrequency.Spread.GetValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out spread) || spread <= 0) spread = 1;
		List<KeyValuePair<string, double>> list = new List<KeyValuePair<string, double>>();
		foreach (KeyValuePair<string, double> c in count)
		{
			if (c.Value <= 0) continue;
			string text = null;
			foreach (KeyValuePair<string, double> f in forms[c.Key])
				if (text == null || f.Value > forms[c.Key][text]) text = f.Key;
			list.Add(new KeyValuePair<string, double>(text, NormalizeFrequency.IsEnabled.GetValue() ? Math.Pow(c.Value, 1 / spread) : c.Value));
		}
		list.Sort((a, b) => b.Value.CompareTo(a.Value));
		if (list.Count > MaximumWordCount.GetValue()) list.RemoveRange(MaximumWordCount.GetValue(), list.Count - MaximumWordCount.GetValue());
		return list;
	}

	private static double Top(Dictionary<string, double> count)
	{
		double top = 1;
		foreach (double v in count.Values) top = Math.Max(top, v);
		return top;
	}

	/// <summary>Counts a word under its key unless it is a common word or a skipped one.</summary>
	private void Count(Dictionary<string, double> count, Dictionary<string, Dictionary<string, double>> forms, string word, double n)
	{
		string lower = word.ToLower();
		if (RemoveCommonWords.GetValue() && CommonWords.Contains(" " + lower + " ")) return;
		if (UniqueKeyRegistry.GetInstance().IsRegistered(CombineRelatedWords.GetValue() ? SyncGate.WordNormalizer.Stem(lower) : lower)) return;
		string key = Key(word);
		if (!count.ContainsKey(key))
		{
			count[key] = 0;
			forms[key] = new Dictionary<string, double>();
		}
		count[key] += n;
		forms[key][word] = (forms[key].ContainsKey(word) ? forms[key][word] : 0) + Math.Max(n, 0.001);
	}

	private string Key(string word)
	{
		string key = CombineIdenticalWords.GetValue() ? word.ToLower() : word;
		return CombineRelatedWords.GetValue() ? SyncGate.WordNormalizer.Stem(key) : key;
	}

	/// <summary>
	/// Splits text into words: letters, digits when Numbers is on, and the punctuation the
	/// Punctuations option keeps. With the non-Latin heuristics, runs of CJK characters (written
	/// without spaces) are cut into pairs.
	/// </summary>
	private IEnumerable<string> Tokens(string text)
	{
		int start = -1;
		for (int i = 0; i <= text.Length; i++)
		{
			if (i < text.Length && text[i].IsWordChar(Punctuations, Numbers.GetValue()))
			{
				if (start < 0) start = i;
				continue;
			}
			if (start < 0) continue;
			string word = text.Substring(start, i - start).Trim('~');
			start = -1;
			bool letters = false;
			foreach (char c in word) letters |= char.IsLetterOrDigit(c);
			if (!letters) continue;
			if (ApplyNonLatinHeuristics.GetValue() && word[0] >= '\u2E80')
				for (int k = 0; k < word.Length; k += 2) yield return word.Substring(k, Math.Min(2, word.Length - k));
			else yield return word;
		}
	}

	/// <summary>
	/// One tile per word. Font sizes follow the weight to the power Emphasis/100, scaled so that the
	/// words' boxes (about 0.6 x size wide a letter, 1.2 x size high) cover Tightness percent of the
	/// shape, and no word is wider than the canvas.
	/// </summary>
	private Animator[] MakeTiles(List<KeyValuePair<string, double>> words)
	{
		grid.Ensure();
		double[] rel = new double[words.Count];
		double area = 0;
		for (int i = 0; i < words.Count; i++)
		{
			rel[i] = Math.Pow(words[i].Value / words[0].Value, Emphasis.GetValue() / 100.0);
			area += 0.72 * rel[i] * rel[i] * words[i].Key.Length;
		}
		double scale = area > 0 ? Math.Sqrt(Tightness.GetValue() / 100.0 * grid.ShapeArea / area) : 0;
		Animator[] result = new Animator[words.Count];
		for (int i = 0; i < words.Count; i++)
			result[i] = new Animator { Index = i + 1, Text = words[i].Key, Frequency = (int)Math.Ceiling(words[i].Value), Weight = (int)Math.Round(words[i].Value), Host = this, FontSize = (int)Math.Max(4, Math.Min(Math.Min(scale * rel[i], H / 3.0), 1.4 * W / words[i].Key.Length)) };
		return result;
	}

	/// <summary>
	/// A theme colour, its brightness varied by up to ColorVariation percent; with the source
	/// colours, the shape image's colour under the word; with colour inversion, the background.
	/// </summary>
	private VisualKit.ArgbColor PickColor(Animator a)
	{
		if (invert) return (VisualKit.ArgbColor)Color.FromArgb(255, GetTint().Red, GetTint().Green, GetTint().Blue);
		if (useSourceColor.GetValue() && a.Location.HasValue && grid.SourceColors != null)
		{
			int x = Math.Min(W - 1, Math.Max(0, (int)a.Location.Value.X)), y = Math.Min(H - 1, Math.Max(0, (int)a.Location.Value.Y));
			int p = grid.SourceColors[y * W + x];
			return (VisualKit.ArgbColor)Color.FromArgb(255, (byte)(p >> 16), (byte)(p >> 8), (byte)p);
		}
		VisualKit.ArgbColor c = palette.PickColor(random).ToColor();
		int v = colorVariation.GetValue() * 255 / 200, d = v > 0 ? random.Next(-v, v + 1) : 0;
		return (VisualKit.ArgbColor)Color.FromArgb(255, Channel(c.Red + d), Channel(c.Green + d), Channel(c.Blue + d));
	}

	private static byte Channel(int value)
	{
		return (byte)Math.Max(0, Math.Min(255, value));
	}

	/// <summary>
	/// Places the words that have no place, the largest first; then, when replication is allowed,
	/// up to GetDejavu() rounds of smaller copies go into the gaps that are left. Copies from an
	/// earlier layout are dropped first, and each word starts from its own size.
	/// </summary>
	private void Arrange()
	{
		Array.Resize(ref tiles, sizes.Length);
		for (int i = 0; i < tiles.Length; i++) tiles[i].FontSize = sizes[i];
		grid.Arrange();
		if (!allowReplication.GetValue()) return;
		List<Animator> all = new List<Animator>(tiles);
		foreach (Animator a in GetTilesFiltered(tiles, true))
			for (int round = 1; round <= dejavu.GetValue() && a.FontSize >> round >= 6; round++)
			{
				Animator copy = new Animator { Index = all.Count + 1, Text = a.Text, Frequency = a.Frequency, Weight = a.Weight, Host = this, FontEntry = a.FontEntry, FontSize = a.FontSize >> round };
				copy.SetRotation(a.Rotation);
				if (grid.Place(copy, false)) all.Add(copy);
			}
		tiles = all.ToArray();
		grid.UpdateBounds();
	}

	/// <summary>
	/// The smallest scale of the cloud's pixel size that is at least minWidth x minHeight and
	/// minPixels, then capped by maxWidth, maxHeight and maxPixels (0 = no limit); the caps win.
	/// </summary>
	public Pair2<int, int> ComputePoint(double minWidth, double minHeight, double minPixels, double maxWidth, double maxHeight, double maxPixels)
	{
		double low = Math.Max(Math.Max(minWidth / W, minHeight / H), Math.Sqrt(minPixels / W / H));
		double high = double.MaxValue;
		if (maxWidth > 0) high = Math.Min(high, maxWidth / W);
		if (maxHeight > 0) high = Math.Min(high, maxHeight / H);
		if (maxPixels > 0) high = Math.Min(high, Math.Sqrt(maxPixels / W / H));
		double s = high < double.MaxValue ? high : low > 0 ? low : 1;
		return new Pair2<int, int>(Math.Max(1, (int)Math.Round(W * s)), Math.Max(1, (int)Math.Round(H * s)));
	}

	/// <summary>The cloud drawn to exactly width x height, opaque or over the background's own opacity.</summary>
	public ArraySlice RenderPixels(int width, int height, bool opaque)
	{
		return CreateLayout(new Pair2<int, int>(width, height), false, opaque ? AngleSetting.Default : (AngleSetting?)null, null, false, true).GetFirst();
	}

	/// <summary>
	/// Draws the cloud (or only the words' area) centred in exactly size: fitted inside when exact,
	/// else filling it. The background is the given colour or the design's; the backdrop setting makes
	/// it transparent (None), opaque (Default), lighter (Light) or darker (Shadow). contrast turns
	/// words that are too close to the background black or white.
	/// </summary>
	public LayoutResult<ArraySlice, VisualKit.TransformBuilder, Pair2<int, int>, VisualKit.DoubleRect> CreateLayout(Pair2<int, int> size, bool wordsOnly, AngleSetting? backdrop, VisualKit.ArgbColor? background, bool contrast, bool exact)
	{
		grid.UpdateBounds();
		VisualKit.DoubleRect area = wordsOnly ? grid.Bounds : new VisualKit.DoubleRect(0, 0, W, H);
		double fx = size.GetFirst() / area.Width, fy = size.GetSecond() / area.Height, s = exact ? Math.Min(fx, fy) : Math.Max(fx, fy);
		int w = size.GetFirst(), h = size.GetSecond();
		double ox = (w - area.Width * s) / 2 - area.Left * s, oy = (h - area.Height * s) / 2 - area.Top * s;
		Color bg = (Color)(background ?? GetTint());
		if (backdrop == AngleSetting.None) bg = Color.FromArgb(0, bg.R, bg.G, bg.B);
		else if (backdrop.HasValue) bg = Color.FromArgb(255, Mix(bg.R, backdrop), Mix(bg.G, backdrop), Mix(bg.B, backdrop));
		int[] pixels = new int[w * h];
		int fill = bg.A << 24 | bg.R << 16 | bg.G << 8 | bg.B;
		for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
		if (invert || shapeShown)
		{
			grid.Ensure();
			Color shapeColor = (Color)ShapeColor();
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int cx = (int)((x - ox) / s), cy = (int)((y - oy) / s);
					if (cx >= 0 && cy >= 0 && cx < W && cy < H && grid.InShape(cx, cy)) pixels[y * w + x] = Blend(pixels[y * w + x], shapeColor, invert ? 255 : 64);
				}
		}
		if (tiles != null)
			foreach (Animator a in tiles)
			{
				Color c = (Color)a.Color;
				if (contrast && Math.Abs(Luma(c) - Luma(bg)) < 64) c = Luma(bg) < 128 ? Colors.White : Colors.Black;
				DrawWord(pixels, w, h, a, s, ox, oy, c);
			}
		return new LayoutResult<ArraySlice, VisualKit.TransformBuilder, Pair2<int, int>, VisualKit.DoubleRect>(new ArraySlice(pixels, w, h));
	}

	private static byte Mix(byte channel, AngleSetting? backdrop)
	{
		return backdrop == AngleSetting.Light ? (byte)((channel + 255) / 2) : backdrop == AngleSetting.Shadow ? (byte)(channel / 2) : channel;
	}

	private static int Luma(Color c)
	{
		return (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
	}

	private static int Blend(int under, Color c, int alpha)
	{
		int a = alpha + ((under >> 24) & 255) * (255 - alpha) / 255;
		int r = (c.R * alpha + ((under >> 16) & 255) * (255 - alpha)) / 255;
		int g = (c.G * alpha + ((under >> 8) & 255) * (255 - alpha)) / 255;
		int b = (c.B * alpha + (under & 255) * (255 - alpha)) / 255;
		return a << 24 | r << 16 | g << 8 | b;
	}

	/// <summary>
	/// Draws the word's text at its scaled size into a bitmap, then copies the ink into the image
	/// turned by the word's angle about its place (a word is placed by the centre of its ink).
	/// </summary>
	private static void DrawWord(int[] pixels, int w, int h, Animator a, double s, double ox, double oy, Color c)
	{
		float fontSize = (float)(a.FontSize * s);
		if (!a.Location.HasValue || fontSize < 1) return;
		VisualKit.IRenderable text = Animator.GetOrCreateOutline(null, a.Text, (VisualKit.ArgbColor)c, fontSize, a.FontEntry.typeface, a.FontEntry.font, null);
		int tw = (int)Math.Ceiling(text.ActualWidth) + 4, th = (int)Math.Ceiling(text.ActualHeight) + 4;
		VisualKit.BitmapCanvas bitmap = new VisualKit.BitmapCanvas(tw, th);
		text.DrawTo(bitmap, new VisualKit.TransformBuilder().Translate(2f, 2f), true);
		int[] ink = bitmap.GetPixels();
		int x0 = tw, x1 = -1, y0 = th, y1 = -1;
		for (int i = 0; i < tw * th; i++)
			if (ink[i] >> 24 != 0)
			{
				x0 = Math.Min(x0, i % tw); x1 = Math.Max(x1, i % tw);
				y0 = Math.Min(y0, i / tw); y1 = Math.Max(y1, i / tw);
			}
		if (x1 < 0) return;
		double icx = (x0 + x1 + 1) / 2.0, icy = (y0 + y1 + 1) / 2.0, cx = a.Location.Value.X * s + ox, cy = a.Location.Value.Y * s + oy;
		double angle = a.Rotation * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle), reach = Math.Sqrt((x1 - x0 + 1) * (x1 - x0 + 1) + (y1 - y0 + 1) * (y1 - y0 + 1)) / 2 + 1;
		for (int y = Math.Max(0, (int)(cy - reach)); y < Math.Min(h, (int)(cy + reach) + 1); y++)
			for (int x = Math.Max(0, (int)(cx - reach)); x < Math.Min(w, (int)(cx + reach) + 1); x++)
			{
				double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
				int sx = (int)Math.Floor(icx + dx * cos + dy * sin), sy = (int)Math.Floor(icy - dx * sin + dy * cos);
				if (sx < 0 || sy < 0 || sx >= tw || sy >= th) continue;
				int alpha = (ink[sy * tw + sx] >> 24) & 255;
				if (alpha > 0) pixels[y * w + x] = Blend(pixels[y * w + x], c, alpha);
			}
	}

	/// <summary>The shape's colour: the palette's first colour, or white.</summary>
	private VisualKit.ArgbColor ShapeColor()
	{
		return palette != null && palette.colors.Length > 0 ? palette.colors[0].ToColor() : VisualKit.ArgbColor.White;
	}

	/// <summary>
	/// The shape at the canvas size and its colour: the theme's first colour, opaque with colour
	/// inversion, faint when the shape is shown, else clear.
	/// </summary>
	public Pair2<VisualKit.BitmapCanvas, VisualKit.ArgbColor> CurrentImage()
	{
		grid.Ensure();
		VisualKit.ArgbColor c = ShapeColor();
		int fill = (invert ? 255 : shapeShown ? 64 : 0) << 24 | c.Red << 16 | c.Green << 8 | c.Blue;
		VisualKit.BitmapCanvas bitmap = new VisualKit.BitmapCanvas(W, H);
		int[] pixels = bitmap.GetPixels();
		for (int i = 0; i < W * H; i++) pixels[i] = grid.InShape(i % W, i / W) ? fill : 0;
		bitmap.Invalidate();
		return new Pair2<VisualKit.BitmapCanvas, VisualKit.ArgbColor>(bitmap, c);
	}

	/// <summary>
	/// Which word covers each pixel of the canvas (cells above 0 hold a word's number, 0 is free
	/// shape, -1 lies outside the shape), and the search for free places. A word covers the runs of
	/// its current placement, centred on its location.
	/// </summary>
	public sealed class WordGrid
	{
		private readonly CloudWorkspace owner;
		private readonly List<Animator> ids = new List<Animator>();
		private int width, height;
		private int[] cells, shapeCells;
		private string made;
		private Action task;
		public int[] SourceColors;
		public int ShapeArea;
		public VisualKit.DoubleRect Bounds;

		public WordGrid(CloudWorkspace owner)
		{
			this.owner = owner;
		}

		/// <summary>Rasterizes the shape when the size, shape or inversion changed, then marks the placed words again.</summary>
		public void Ensure()
		{
			SvgPath shape = owner.GetCurrentShape();
			string key = owner.W + "x" + owner.H + "/" + shape.GetHashCode() + "/" + owner.alternate;
			if (key == made) return;
			made = key;
			width = owner.W;
			height = owner.H;
			int[] rgShape;
			Color average;
			shape.Rasterize(width, height, owner.alternate, out rgShape, out SourceColors, out average);
			shapeCells = new int[width * height];
			ShapeArea = 0;
			for (int i = 0; i < shapeCells.Length; i++)
				if (rgShape[i] == 0) ShapeArea++;
				else shapeCells[i] = -1;
			cells = (int[])shapeCells.Clone();
			ids.Clear();
			if (owner.tiles != null)
				foreach (Animator a in owner.tiles)
					if (a.Location.HasValue) AddTile(a, a.Location.Value.X, a.Location.Value.Y);
		}

		public bool InShape(int x, int y)
		{
			return shapeCells[y * width + x] == 0;
		}

		private static Rgb[] Runs(Animator tile, ref int x, ref int y)
		{
			Animator.PlacementResult p = tile.GetFirstPlacement();
			x -= p.GetOffsetX();
			y -= p.GetOffsetY();
			return p.GetRows();
		}

		/// <summary>Visits the cells the tile covers at (x, y); false when one lies off the canvas or visit refuses it.</summary>
		private bool Cover(Rgb[] rows, int x, int y, Func<int, bool> visit)
		{
			bool inside = true;
			foreach (Rgb r in rows)
			{
				int top = y + r.Green, left = x + r.Red;
				if (top < 0 || top >= height || left < 0 || left + r.Blue > width) inside = false;
				else
					for (int i = top * width + left, end = i + r.Blue; i < end; i++)
						if (!visit(i)) return false;
			}
			return inside;
		}

		private int Id(Animator tile)
		{
			int id = ids.IndexOf(tile);
			if (id < 0)
			{
				ids.Add(tile);
				id = ids.Count - 1;
			}
			return id + 1;
		}

		public void AddTile(Animator tile, double x, double y)
		{
			int id = Id(tile), cx = (int)x, cy = (int)y;
			Cover(Runs(tile, ref cx, ref cy), cx, cy, delegate (int i) { cells[i] = id; return true; });
		}

		public void RemoveTile(Animator tile, double x, double y)
		{
			int id = Id(tile), cx = (int)x, cy = (int)y;
			Cover(Runs(tile, ref cx, ref cy), cx, cy, delegate (int i) { if (cells[i] == id) cells[i] = shapeCells[i]; return true; });
		}

		/// <summary>The other words the tile would cover at (x, y); null when there are none.</summary>
		public Animator[] FindOverlapping(Animator tile, int x, int y, bool firstOnly)
		{
			List<Animator> found = new List<Animator>();
			Cover(Runs(tile, ref x, ref y), x, y, delegate (int i)
			{
				Animator other = cells[i] > 0 ? ids[cells[i] - 1] : null;
				if (other != null && other != tile && !found.Contains(other)) found.Add(other);
				return !firstOnly || found.Count == 0;
			});
			return found.Count == 0 ? null : found.ToArray();
		}

		/// <summary>The work that the next Refresh runs once the words are in place; null cancels it.</summary>
		public void SetTask(Action task)
		{
			this.task = task;
		}

		public void Refresh()
		{
			if (owner.tiles != null)
				foreach (Animator a in owner.tiles) a.UpdatePositions();
			Action run = task;
			task = null;
			if (run != null) run();
		}

		public void Arrange()
		{
			Ensure();
			Animator[] order = owner.GetTilesFiltered(owner.tiles, true);
			for (int i = 0; i < order.Length; i++)
			{
				if (!order[i].Location.HasValue) Place(order[i], true);
				Tell(owner.progressShown, (i + 1).ToString(CultureInfo.InvariantCulture) + "/" + order.Length.ToString(CultureInfo.InvariantCulture));
			}
			UpdateBounds();
		}

		/// <summary>
		/// Looks for a free place on a square spiral from the shape's centre, moved at random by up to
		/// Scatter percent. With a hard boundary every pixel of the word must lie in the shape, else
		/// only its centre. A word that finds no place may shrink, at most three times, by a fifth.
		/// </summary>
		public bool Place(Animator tile, bool shrink)
		{
			Ensure();
			bool hard = owner.hardBoundary.GetValue();
			int step = Math.Max(1, Math.Min(width, height) / 250);
			VisualKit.DoubleRect box = owner.alternate ? new VisualKit.DoubleRect(0, 0, width, height) : owner.GetCurrentShape().GetCenteredBounds(width, height, false);
			double spread = owner.scatter.GetValue() / 100.0;
			int sx = (int)(box.Left + box.Width * (0.5 + spread * (owner.random.NextDouble() - 0.5)));
			int sy = (int)(box.Top + box.Height * (0.5 + spread * (owner.random.NextDouble() - 0.5)));
			for (int tries = 0; tries < (shrink ? 4 : 1); tries++)
			{
				if (tries > 0) tile.FontSize = Math.Max(4, tile.FontSize * 4 / 5);
				tile.EnsureLayout();
				int dx = 0, dy = 0;
				Rgb[] rows = Runs(tile, ref dx, ref dy);
				foreach (PageSlot slot in GridSampler.SquareSpiralSlots(sy / step, sx / step, height / step, width / step))
					for (int k = 0, row = slot.Row, col = slot.Column; k < slot.Level; k++)
					{
						int x = col * step, y = row * step;
						if (x >= 0 && y >= 0 && x < width && y < height && (hard || cells[y * width + x] >= 0)
							&& Cover(rows, x + dx, y + dy, delegate (int i) { return cells[i] == 0 || cells[i] < 0 && !hard; }))
							return tile.TrySetLocation(new PointD { X = x, Y = y }, true);
						if (slot.Data == TileData.Right) col++;
						else if (slot.Data == TileData.Left) col--;
						else if (slot.Data == TileData.Up) row--;
						else row++;
					}
			}
			return false;
		}

		/// <summary>The box around the placed words, turned by their angles; the whole canvas when none is placed.</summary>
		public void UpdateBounds()
		{
			double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
			if (owner.tiles != null)
				foreach (Animator a in owner.tiles)
				{
					if (!a.Location.HasValue) continue;
					double t = a.Rotation * Math.PI / 180;
					double hw = (Math.Abs(a.Width * Math.Cos(t)) + Math.Abs(a.Height * Math.Sin(t))) / 2, hh = (Math.Abs(a.Width * Math.Sin(t)) + Math.Abs(a.Height * Math.Cos(t))) / 2;
					left = Math.Min(left, a.Location.Value.X - hw); right = Math.Max(right, a.Location.Value.X + hw);
					top = Math.Min(top, a.Location.Value.Y - hh); bottom = Math.Max(bottom, a.Location.Value.Y + hh);
				}
			Bounds = left < right ? new VisualKit.DoubleRect(left, top, right - left, bottom - top) : new VisualKit.DoubleRect(0, 0, owner.W, owner.H);
		}
	}
}
