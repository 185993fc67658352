using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EasyPainter.Imaging.Silverlight;

/// <summary>
/// What the document reads and writes: words, shapes and saved clouds in; PNG, JPEG and HTML out.
/// </summary>
public sealed partial class CloudWorkspace
{
	/// <summary>New words from text; the rest of the design stays.</summary>
	public void LoadWords(string text, Action<bool, string> done)
	{
		Generate(text, done);
	}

	/// <summary>New words with their weights (numbers, or numbers as text) by word.</summary>
	public void LoadWords(Dictionary<string, object> words, Action<bool, string> done)
	{
		Dictionary<string, double> given = new Dictionary<string, double>();
		foreach (KeyValuePair<string, object> w in words) given[w.Key] = Convert.ToDouble(w.Value, CultureInfo.InvariantCulture);
		Generate(new GenerationRequest { Weights = given }, done, FilterFlag.Words);
	}

	/// <summary>
	/// An image shape: the name and the Base64 image under the same keys that the script's shape
	/// command uses; the dark pixels make the shape, which goes into the catalog and is laid out.
	/// </summary>
	public void LoadShape(Dictionary<string, object> options, Action<bool, string> done)
	{
		SvgPath made = null;
		try
		{
			byte[] image = Convert.FromBase64String((string)options[StringTable.Get(-1126968508)]);
			made = SvgPath.CreateFromBitmap(options[StringTable.Get(-1127020444)] as string, null, SvgPath.ShapeKind.Image, 1, new VisualKit.BitmapCanvas(new MemoryStream(image)), 0.5, true, true);
		}
		catch (Exception e)
		{
			if (done != null) done(false, e.Message);
			return;
		}
		if (made == null)
		{
			if (done != null) done(false, string.Empty);
			return;
		}
		Generate(new GenerationRequest { Shape = made, AspectRatio = made.GetAspectRatio() }, done, FilterFlag.Shape, FilterFlag.Aspect);
	}

	/// <summary>The image file in the stream, or null when its data is no image.</summary>
	public static VisualKit.BitmapCanvas LoadBitmapImage(Stream stream)
	{
		try { return new VisualKit.BitmapCanvas(stream); }
		catch (Exception) { return null; }
	}

	/// <summary>Adds the font file the user picks to the registry.</summary>
	public void OpenFontFiles()
	{
		OpenFileDialog dialog = new OpenFileDialog();
		if (dialog.ShowDialog() != true) return;
		using (Stream s = dialog.File.OpenRead()) AddFont(dialog.File.Name, s);
	}

	/// <summary>An SVG font as a vector font; any other file as a font file named by the family inside it.</summary>
	private static void AddFont(string name, Stream stream)
	{
		MemoryStream m = new MemoryStream();
		stream.CopyTo(m);
		byte[] data = m.ToArray();
		string text = Encoding.UTF8.GetString(data).TrimStart();
		if (text.StartsWith("<", StringComparison.Ordinal))
		{
			EntryRegistry.GetInstance().TryAddEntry(new GlyphSpec(null, data, null, false, new VectorFont(text)));
			return;
		}
		string family = FontFileParser.ExtractFamilyName(new MemoryStream(data));
		if (family != null)
			EntryRegistry.GetInstance().TryAddEntry(new GlyphSpec(name, data, new VisualKit.FontSettings(new FontFamily(name + "#" + family)), false, null));
	}

	#region Images
	public void SavePng(ItemFactory pixels, Action<bool> done)
	{
		SaveAs(".png", "PNG|*.png", delegate (Stream s, Action<bool> closed) { SavePng(pixels(), s, closed, false); }, done);
	}

	public void SaveJpeg(int quality, ItemFactory pixels, Action<bool> done)
	{
		SaveAs(".jpg", "JPEG|*.jpg", delegate (Stream s, Action<bool> closed) { SaveJpeg(quality, pixels(), s, closed, false); }, done);
	}

	private static void SaveAs(string extension, string filter, Action<Stream, Action<bool>> save, Action<bool> done)
	{
		SaveFileDialog dialog = new SaveFileDialog { DefaultExt = extension, Filter = filter };
		if (dialog.ShowDialog() != true)
		{
			if (done != null) done(false);
			return;
		}
		Stream stream = dialog.OpenFile();
		save(stream, delegate (bool ok)
		{
			stream.Close();
			if (done != null) done(ok);
		});
	}

	/// <summary>Writes the pixels (width in Offset, height in Count) as PNG; later queues the work on the dispatcher.</summary>
	public void SavePng(ArraySlice pixels, Stream stream, Action<bool> done, bool later)
	{
		Encode(delegate (MemoryStream m) { new PngWriter(null).WriteImage(pixels.Items, pixels.Offset, pixels.Count, m); }, stream, done, later);
	}

	public void SaveJpeg(int quality, ArraySlice pixels, Stream stream, Action<bool> done, bool later)
	{
		Encode(delegate (MemoryStream m)
		{
			new JpegEncoder(new RasterImage(pixels.Offset, pixels.Count, 3, new Placement { Item = WordItem.Baseline, IsSelected = true }, pixels.Items), null, quality, m, null).Encode();
		}, stream, done, later);
	}

	/// <summary>Encodes, then writes from the stream's position and cuts off what an earlier content left behind.</summary>
	private void Encode(Action<MemoryStream> encode, Stream stream, Action<bool> done, bool later)
	{
		Action run = delegate
		{
			bool ok = true;
			try
			{
				MemoryStream m = new MemoryStream();
				encode(m);
				stream.Write(m.GetBuffer(), 0, (int)m.Length);
				if (stream.CanSeek) stream.SetLength(stream.Position);
				stream.Flush();
			}
			catch (Exception e)
			{
				ok = false;
				Tell(errorShown, e.Message);
			}
			if (done != null) done(ok);
		};
		if (later) Deployment.Current.Dispatcher.BeginInvoke(run);
		else run();
	}
	#endregion

	/// <summary>
	/// Opens a saved cloud: the manifest that PageView.Serialize wrote (its header checked and
	/// scrambled bytes undone), with its orientation, shape, theme (built from its colours when the
	/// store has none of its name), background, size, caption, attributes, the fonts stored in the
	/// package, and words; words whose fonts are not registered get one from the active group.
	/// Without data the current words are laid out anew.
	/// </summary>
	public void LoadCloud(byte[] data, VisualKit.StreamResourceHolder package, Action<bool, string> done)
	{
		if (data == null)
		{
			Generate((GenerationRequest)null, done, FilterFlag.Words);
			return;
		}
		Start(delegate
		{
			if (data.Length < 4 || data[0] != 0x54 || data[1] != 0x56 || data[2] != 0 || data[3] != 1) throw new FormatException();
			int n = data.Length - 4, k = Math.Abs((int)Math.Abs(n * n * 3.733) % (n / 2) + n / 4);
			byte[] text = new byte[n];
			for (int i = 0; i < n; i++, k = (k + 1) % n) text[i] = (byte)(data[k + 4] - i * i % 256);
			string sep = StringTable.Get(-1127010547), v;
			VisualKit.ArgbColor color;
			Stream stream;
			List<Animator> loaded = new List<Animator>();
			Dictionary<Animator, PointD> places = new Dictionary<Animator, PointD>();
			foreach (string part in Encoding.UTF8.GetString(text).Split(new string[] { StringTable.Get(-1127018682), StringTable.Get(-1127018761) }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (Field(part, -1127018693, out v))
					foreach (Galtevik.AngleType t in Enum.GetValues(typeof(Galtevik.AngleType))) { if (t.ToLabel() == v) ApplyAngle(t, true); }
				else if (Field(part, -1127018657, out v)) shape = ShapeCatalog.GetInstance().FindItem(v) ?? shape;
				else if (Field(part, -1127018646, out v))
				{
					string[] c = v.Split(new string[] { sep }, StringSplitOptions.None);
					palette = PaletteStore.GetInstance().FindEntry(c[0], false) ?? new ColorPalette(c[0], PaletteStore.PaletteKind.Mixed, Array.ConvertAll(c[1..], delegate (string code) { return uint.Parse(code, NumberStyles.HexNumber); }));
				}
				else if (Field(part, -1127018633, out v) && TryParseColor(v, out color)) CommitBackgroundColor(color);
				else if (Field(part, -1127018849, out v))
				{
					string[] f = v.Split(new string[] { sep, StringTable.Get(-1127018841) }, StringSplitOptions.None);
					size = new CloudSize(f[2], int.Parse(f[0]), int.Parse(f[1]));
				}
				else if (Field(part, -1127018817, out v)) caption = ClientHelpers.DecodeHtml(v);
				else if (Field(part, -1127018803, out v))
				{
					string[] a = v.Split(new string[] { StringTable.Get(-1127018788) }, StringSplitOptions.None);
					attributes[ClientHelpers.DecodeHtml(a[0])] = ClientHelpers.DecodeHtml(a[1]);
				}
				else if (Field(part, -1127018800, out v) && package != null && (stream = package.GetStream(StringTable.Get(-1127018750) + v)) != null) AddFont(v, stream);
				else if (Field(part, -1126998009, out v)) loaded.Add(ReadTile(v, sep, loaded.Count + 1, places));
			}
			Resize();
			SetLayout(loaded.ToArray());
			grid.Ensure();
			foreach (KeyValuePair<Animator, PointD> p in places) p.Key.TrySetLocation(p.Value, true);
			grid.Arrange();
			grid.Refresh();
			return loaded.Count.ToString(CultureInfo.InvariantCulture);
		}, done);
	}

	private static bool Field(string part, int key, out string value)
	{
		int at = part.IndexOf(StringTable.Get(key), StringComparison.Ordinal);
		value = at < 0 ? null : part.Substring(at + StringTable.Get(key).Length);
		return at >= 0;
	}

	/// <summary>title, then x, y, angle, size, colour, weight and font, and a note; a place of (0, 0) means none.</summary>
	private Animator ReadTile(string line, string sep, int index, Dictionary<Animator, PointD> places)
	{
		string[] t = line.Split(new string[] { StringTable.Get(-1127018984) }, StringSplitOptions.None);
		string[] f = t[1].Split(new string[] { StringTable.Get(-1127018991) }, StringSplitOptions.None)[0].Split(new string[] { sep }, StringSplitOptions.None);
		Animator a = new Animator { Text = t[0], Index = index, FontSize = (int)Math.Round(double.Parse(f[3])), Weight = int.Parse(f[5]), Host = this };
		a.FontEntry = EntryRegistry.GetInstance().FindByName(f[6]) ?? EntryRegistry.GetInstance().PickRandomEntry(random);
		VisualKit.ArgbColor color;
		if (TryParseColor(f[4], out color)) a.SetColor(color);
		a.SetRotation(int.Parse(f[2]));
		if (f[0] != "0" || f[1] != "0") places[a] = new PointD { X = int.Parse(f[0]), Y = int.Parse(f[1]) };
		return a;
	}

	public Exporter GetExporter()
	{
		return exporter;
	}

	/// <summary>Writes the cloud as HTML: one absolutely placed, turned span per word.</summary>
	public sealed class Exporter
	{
		private readonly CloudWorkspace owner;

		public Exporter(CloudWorkspace owner)
		{
			this.owner = owner;
		}

		public string Export(Pair2<int, int> size, bool twoColor)
		{
			return Export(size, null, null, twoColor, true);
		}

		/// <summary>
		/// The cloud fitted into size; a fragment is only the cloud's div, else a page titled title.
		/// twoColor draws every word in the theme's first colour. cssClass names the div's class.
		/// </summary>
		public string Export(Pair2<int, int> size, string title, string cssClass, bool twoColor, bool fragment)
		{
			CloudWorkspace d = owner;
			double s = Math.Min(size.GetFirst() / (double)d.W, size.GetSecond() / (double)d.H);
			StringBuilder b = new StringBuilder();
			if (!fragment) b.Append("<html><head><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head><body>");
			b.AppendFormat(CultureInfo.InvariantCulture, "<div{0} style=\"position:relative;overflow:hidden;width:{1}px;height:{2}px;background:{3}\">", cssClass == null ? string.Empty : " class=\"" + WebUtility.HtmlEncode(cssClass) + "\"", Math.Round(d.W * s), Math.Round(d.H * s), Hex(d.GetTint()));
			if (d.tiles != null)
				foreach (Animator a in d.tiles)
				{
					if (!a.Location.HasValue) continue;
					string word = WebUtility.HtmlEncode(a.Text), link = d.DefaultLink.GetValue();
					if (link != string.Empty) word = "<a href=\"" + WebUtility.HtmlEncode(link + Uri.EscapeDataString(a.Text)) + "\" style=\"color:inherit;text-decoration:none\">" + word + "</a>";
					b.AppendFormat(CultureInfo.InvariantCulture, "<span style=\"position:absolute;left:{0:0.#}px;top:{1:0.#}px;white-space:nowrap;font-family:'{2}';font-size:{3:0.#}px;color:{4};transform:translate(-50%,-50%) rotate({5}deg)\">{6}</span>",
						a.Location.Value.X * s, a.Location.Value.Y * s, WebUtility.HtmlEncode(a.FontEntry.GetName()), a.FontSize * s, Hex(twoColor ? d.palette.colors[0].ToColor() : a.Color), a.Rotation, word);
				}
			b.Append("</div>");
			if (!fragment) b.Append("</body></html>");
			return b.ToString();
		}

		/// <summary>Runs the job now, or after the layout that is running has finished.</summary>
		public void Export(Action job)
		{
			if (owner.busy) owner.pending.Add(job);
			else job();
		}
	}

	/// <summary>Tells listeners of every font the registry gains, so waiting requests can try again.</summary>
	public sealed class ProgressTracker
	{
		public static readonly ProgressTracker Instance = new ProgressTracker();
		private Action<string> listeners;

		private ProgressTracker()
		{
			EntryRegistry.GetInstance().AddChangeHandler(delegate (GlyphSpec entry, bool isAdded) { if (isAdded && listeners != null) listeners(entry.GetName()); });
		}

		public void AddListener(Action<string> listener)
		{
			listeners += listener;
		}

		/// <summary>Whether the file name is an image's (PNG, JPEG, GIF or BMP), by its extension.</summary>
		public static bool IsBitmap(string name, bool ignoreCase)
		{
			foreach (string ext in new string[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" })
				if (name.EndsWith(ext, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) return true;
			return false;
		}
	}
}
