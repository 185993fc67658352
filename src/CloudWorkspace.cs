using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// The document: the words (Animator tiles) on their canvas, the shape, theme, fonts and angle, the
/// options that the page binds, and the layout that places the words in the shape. IsBusy() is
/// its busy flag, true while a layout runs; the on/off switch (SetEnabled) has its own reader.
/// </summary>
public sealed partial class CloudWorkspace : IViewActions
{
	/// <summary>The current document, for code that has no page at hand.</summary>
	public static CloudWorkspace AppState;
	/// <summary>Seeds the random choices together with the seed given to the constructor.</summary>
	public static long RandomSeedBase;
	public static List<string> SourcePrefixes = new List<string>();
	/// <summary>Set once a cloud has been made or loaded.</summary>
	public static bool Loaded;

	public LayoutOptions Punctuations = new LayoutOptions(true, "'-");
	public ObservableChoice<bool> Numbers = Choice(false), RemoveCommonWords = Choice(true), CombineRelatedWords = Choice(false), CombineIdenticalWords = Choice(true), ApplyNonLatinHeuristics = Choice(true);
	/// <summary>Frequency modifiers: "word" makes a word as frequent as the top word, "word:n" gives it n.</summary>
	public ObservableValue<string> FrequencyModifier = new ObservableValue<string>(string.Empty);
	/// <summary>The default link: each word of an HTML export links to it with the word appended.</summary>
	public ObservableValue<string> DefaultLink = new ObservableValue<string>(string.Empty);
	public FrequencyOption NormalizeFrequency = new FrequencyOption(false, "2");
	/// <summary>Percent: 100 makes font size follow the weight linearly, 0 makes all words one size.</summary>
	public NumericSource<int> Emphasis = new NumericSource<int>(100, 0, 300);
	public NumericSource<int> MaximumWordCount = new NumericSource<int>(150, 10, 1000);
	/// <summary>Percent of the shape's area that the words' boxes are sized to cover.</summary>
	public NumericSource<int> Tightness = new NumericSource<int>(50, 5, 100);
	private NumericSource<int> colorVariation = new NumericSource<int>(10, 0, 100), dejavu = new NumericSource<int>(1, 0, 10), scatter = new NumericSource<int>(20, 0, 100);
	private NumericSource<byte> backgroundOpacity = new NumericSource<byte>(255, 0, 255);
	private ObservableChoice<bool> hardBoundary = Choice(true), useSourceColor = Choice(false), useCustomBackground = Choice(false), allowReplication = Choice(false);
	public ObservableChoice<PaletteStore.ColorFilter> ThemePreference = Choice<PaletteStore.ColorFilter>();
	public ObservableChoice<EntryRegistry.SelectionMode> FontPreference = Choice<EntryRegistry.SelectionMode>();
	private ColorValue backgroundColor = new ColorValue(VisualKit.ArgbColor.White);
	/// <summary>Locked choices stay when a respin would change them at random.</summary>
	public bool ThemeLocked, FontLocked, OrientationLocked;
	/// <summary>The shape menu keeps only the newest shape's button.</summary>
	public bool LatestShapeOnly;
	/// <summary>Diagnostics: the layout reports its counts to the log, and the page shows theme sources.</summary>
	public bool LogDiagnostics;
	public LayoutMode Mode = LayoutMode.Browse;
	/// <summary>The text the words come from; regenerations after option changes start from it.</summary>
	public string SourceText;

	private readonly Dictionary<string, Setting> settings = new Dictionary<string, Setting>();
	private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
	private readonly List<Animator[]> tileHistory = new List<Animator[]>();
	private readonly Grid root, host = new Grid();
	private readonly Panel view;
	private readonly Canvas canvas = new Canvas();
	private readonly Border backdrop = new Border();
	private readonly ScaleTransform zoom = new ScaleTransform();
	private readonly WordGrid grid;
	private readonly Exporter exporter;
	private Random random;
	private CloudSize size;
	private SvgPath shape;
	private ColorPalette palette;
	private Galtevik.AngleType angleType = Galtevik.AngleType.Any, orientation = Galtevik.AngleType.Any;
	private Animator[] tiles;
	private Animator highlighted;
	private PageView page;
	private Controller controller;
	private string caption = string.Empty;
	private int dpi = 96;
	private double userScale;
	private ViewMode viewMode = ViewMode.Normal;
	private bool busy, enabled = true, alternate, shapeShown, invert;
	/// <summary>The words' own sizes, as SetLayout got them; Place may shrink a word to fit it.</summary>
	private int[] sizes;
	private Action<string> statusShown, errorShown, logged, progressShown;
	private Action<bool, bool> flagsChanged;
	private Action redrawn;

	public CloudWorkspace(Grid root, CloudSize size, int seed)
	{
		AppState = this;
		this.root = root;
		this.size = size;
		random = new Random(seed ^ (int)RandomSeedBase);
		grid = new WordGrid(this);
		exporter = new Exporter(this);
		backdrop.SetValue(Canvas.ZIndexProperty, -2);
		host.Children.Add(backdrop);
		host.Children.Add(canvas);
		host.RenderTransform = zoom;
		// On the page's main canvas, which printing, FitToView and the zoom box work on.
		view = root.FindName("MainCanvas") as Panel ?? root;
		view.Children.Add(host);
		view.SizeChanged += (sender, e) => ApplyZoom();
		Add("Punctuations", Punctuations.IsEnabled);
		Add("PunctuationsExcept", Punctuations.ExceptText);
		Add("Numbers", Numbers);
		Add("RemoveCommonWords", RemoveCommonWords);
		Add("CombineRelatedWords", CombineRelatedWords);
		Add("CombineIdenticalWords", CombineIdenticalWords);
		Add("FrequencyModifier", FrequencyModifier);
		Add("NormalizeFrequency", NormalizeFrequency.IsEnabled);
		Add("NormalizeFrequencySpread", NormalizeFrequency.Spread);
		Add("ApplyNonLatinHeuristics", ApplyNonLatinHeuristics);
		Add("DefaultLink", DefaultLink);
		Add("Emphasis", Emphasis);
		Add("MaximumWordCount", MaximumWordCount);
		Add("Tightness", Tightness);
		Add("ColorVariation", colorVariation);
		Add("BackgroundOpacity", backgroundOpacity, s => byte.Parse(s, CultureInfo.InvariantCulture));
		Add("Dejavu", dejavu);
		Add("Scatter", scatter);
		Add("HardBoundary", hardBoundary);
		Add("UseSourceColor", useSourceColor);
		Add("UseCustomBackground", useCustomBackground);
		Add("AllowReplication", allowReplication);
		Add("ThemePreference", ThemePreference);
		Add("FontPreference", FontPreference);
		settings["CustomBackgroundColor"] = new Setting { Get = () => Hex(backgroundColor), Set = s => backgroundColor.SetValue(ParseColor(s)), Reset = backgroundColor.Reset, Commit = backgroundColor.Commit, Revert = () => backgroundColor.SetValue(backgroundColor.CommittedValue()) };
		backgroundColor.AddValueChanged(ApplyBackground);
		useCustomBackground.AddValueChanged(ApplyBackground);
		backgroundOpacity.AddValueChanged(ApplyBackground);
		Resize();
	}

	/// <summary>True while a layout runs; callers refuse work then.</summary>
	public bool IsBusy()
	{
		return busy;
	}

	/// <summary>The image-shape handlers check only the on/off switch, not the busy flag.</summary>
	public static bool IsForceActionsStopped()
	{
		return AppState != null && !AppState.enabled;
	}

	public void SetEnabled(bool on)
	{
		enabled = on;
	}

	/// <summary>Cloaked while the canvas is hidden, so the item collection is not shown.</summary>
	public bool Cloaked
	{
		get { return canvas.Visibility == Visibility.Collapsed; }
	}

	#region Options
	private sealed class Setting
	{
		public Func<string> Get;
		public Action<string> Set;
		public Action Reset, Commit, Revert;
	}

	/// <summary>Reads and writes the choices of a switch or an enum by their names.</summary>
	private sealed class ChoiceConverter<T> : ObservableChoice<T>.IChoiceConverter where T : IComparable
	{
		public bool TryParse(string text, out T value)
		{
			try { value = Parse(text); return true; }
			catch (Exception) { value = default(T); return false; }
		}

		public T Parse(string text)
		{
			return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}

		public string Format(T value) { return value.ToString(); }
	}

	/// <summary>A switch with a text: the option's own change state covers both.</summary>
	public abstract class SwitchedOption : ISubscribable
	{
		public readonly ObservableChoice<bool> IsEnabled;
		protected readonly ObservableValue<string> text;
		private event Action<object> modifiedChanged;

		protected SwitchedOption(bool on, string value)
		{
			IsEnabled = Choice(on);
			text = new ObservableValue<string>(value);
			IsEnabled.Subscribe(OnModifiedChanged);
			text.Subscribe(OnModifiedChanged);
		}

		private void OnModifiedChanged(object sender)
		{
			if (modifiedChanged != null) modifiedChanged(this);
		}

		public bool IsModified() { return IsEnabled.IsModified() || text.IsModified(); }
		public void Subscribe(Action<object> handler) { modifiedChanged += handler; }
		public void Unsubscribe(Action<object> handler) { modifiedChanged -= handler; }

		public void Commit()
		{
			IsEnabled.Commit();
			text.Commit();
		}
	}

	/// <summary>Punctuation: when enabled, punctuation and symbols are stripped from words, except the marks in ExceptText.</summary>
	public sealed class LayoutOptions : SwitchedOption
	{
		public LayoutOptions(bool on, string value) : base(on, value) { }
		public ObservableValue<string> ExceptText { get { return text; } }

		public bool GetCurInclude(char c)
		{
			return !IsEnabled.GetValue() || text.GetValue().IndexOf(c) >= 0;
		}
	}

	/// <summary>When enabled, weights are taken to the power 1/Spread, which evens out the sizes.</summary>
	public sealed class FrequencyOption : SwitchedOption
	{
		public FrequencyOption(bool on, string value) : base(on, value) { }
		public ObservableValue<string> Spread { get { return text; } }
	}

	private static ObservableChoice<bool> Choice(bool value)
	{
		return new ObservableChoice<bool>(value, new bool[] { true, false }, new ChoiceConverter<bool>());
	}

	private static ObservableChoice<T> Choice<T>() where T : IComparable
	{
		T[] all = (T[])Enum.GetValues(typeof(T));
		return new ObservableChoice<T>(all[0], all, new ChoiceConverter<T>());
	}

	private static T Clamp<T>(NumericSource<T> source, T value) where T : IComparable
	{
		return value.CompareTo(source.Minimum()) < 0 ? source.Minimum() : value.CompareTo(source.Maximum()) > 0 ? source.Maximum() : value;
	}

	private void Add<T>(string name, ObservableValue<T> value, Func<string, T> parse) where T : IComparable
	{
		settings[name] = new Setting { Get = () => Convert.ToString(value.GetValue(), CultureInfo.InvariantCulture), Set = s => value.SetValue(parse(s)), Reset = value.Reset, Commit = value.Commit, Revert = () => value.SetValue(value.CommittedValue()) };
	}

	private void Add<T>(string name, ObservableChoice<T> choice) where T : IComparable
	{
		Add(name, choice, choice.Converter().Parse);
	}

	private void Add(string name, NumericSource<int> number)
	{
		Add(name, number, s => Clamp(number, int.Parse(s, CultureInfo.InvariantCulture)));
	}

	private void Add(string name, ObservableValue<string> text)
	{
		Add(name, text, s => s);
	}

	public NumericSource<int> GetColorVariation() { return colorVariation; }
	public NumericSource<byte> GetBackgroundOpacity() { return backgroundOpacity; }
	public NumericSource<int> GetDejavu() { return dejavu; }
	public NumericSource<int> GetScatter() { return scatter; }
	public ObservableChoice<bool> GetHardBoundary() { return hardBoundary; }
	public ObservableChoice<bool> GetUseSourceColor() { return useSourceColor; }
	public ObservableChoice<bool> GetUseCustomBackground() { return useCustomBackground; }
	/// <summary>Whether words may be repeated (smaller, up to GetDejavu() times) to fill the shape.</summary>
	public ObservableChoice<bool> GetAllowReplication() { return allowReplication; }
	public ColorValue GetBackgroundColor() { return backgroundColor; }

	/// <summary>A colour setting, kept as its 0xAARRGGBB number.</summary>
	public sealed class ColorValue : ObservableValue<int>
	{
		public ColorValue(VisualKit.ArgbColor color) : base(color.ToArgbInt()) { }

		public void SetValue(VisualKit.ArgbColor color) { SetValue(color.ToArgbInt()); }

		public static implicit operator VisualKit.ArgbColor(ColorValue value) { return new VisualKit.ArgbColor(value.GetValue()); }
	}

	VisualKit.ArgbColor IViewActions.GetBackgroundColor()
	{
		return backgroundColor;
	}

	/// <summary>Every option as name=value, in a fixed order; the text identifies the settings.</summary>
	public string GetSettings()
	{
		string text = string.Empty;
		foreach (KeyValuePair<string, Setting> s in settings)
			text += s.Key + "=" + s.Value.Get() + ";";
		return text;
	}

	/// <summary>
	/// Sets the options named in the dictionary (values as text); other keys are kept as attributes
	/// of the design. The options are then committed and the words made anew. A value that does not
	/// parse throws to the caller.
	/// </summary>
	public void ApplySettings(Dictionary<string, object> values, Action<bool, string> done)
	{
		foreach (KeyValuePair<string, object> v in values)
		{
			string text = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
			if (settings.ContainsKey(v.Key)) settings[v.Key].Set(text);
			else attributes[v.Key] = text;
		}
		foreach (Setting s in settings.Values) s.Commit();
		Generate((GenerationRequest)null, done, FilterFlag.Words);
	}

	/// <summary>As ApplySettings; a seed provider, when given, also restarts the random choices from its number.</summary>
	public void LoadSettings(Dictionary<string, object> values, UIntProvider seed, Action<bool, string> done)
	{
		if (seed != null) random = new Random(unchecked((int)seed()));
		ApplySettings(values, done);
	}

	/// <summary>With reset set, every option goes back to its initial value, else to its last committed one.</summary>
	public void ResetOptions(bool reset)
	{
		foreach (Setting s in settings.Values)
			if (reset) s.Reset();
			else s.Revert();
	}

	/// <summary>Whether a cloud counts as made; false lets the start load the default one.</summary>
	public void SetLoaded(bool loaded)
	{
		Loaded = loaded;
	}
	#endregion

	#region Callbacks
	public void SetBoolAction(Action<string> status) { statusShown = status; }
	public void OnStringAction(Action<string> error) { errorShown = error; }
	public void OnReadyAction(Action<string> log) { logged = log; }
	public void OnDispatchAction(Action<string> progress) { progressShown = progress; }
	public void SetBoolAction(Action<bool, bool> flags) { flagsChanged = flags; }
	public void AddRedrawListener(Action listener) { redrawn += listener; }

	private static void Tell(Action<string> to, string text)
	{
		if (to != null) to(text);
	}

	/// <summary>Tells the page whether the design was changed by hand and whether to add it to the history.</summary>
	public void SetFlags(bool modified, bool addToHistory)
	{
		if (flagsChanged != null) flagsChanged(modified, addToHistory);
	}
	#endregion

	#region View
	private int W { get { return size.GetWidth(); } }
	private int H { get { return size.GetHeight(); } }

	private void Resize()
	{
		canvas.Width = host.Width = backdrop.Width = W;
		canvas.Height = host.Height = backdrop.Height = H;
		ApplyZoom();
		ApplyBackground(null);
	}

	/// <summary>Expanded shows the cloud at its pixel size; Normal uses the scale given by SetScale, or fits the view.</summary>
	private void ApplyZoom()
	{
		double fit = view.ActualWidth > 0 && view.ActualHeight > 0 ? Math.Min(view.ActualWidth / W, view.ActualHeight / H) : 1;
		zoom.ScaleX = zoom.ScaleY = viewMode == ViewMode.Expanded ? 1 : userScale > 0 ? userScale : fit;
	}

	private void ApplyBackground(object sender)
	{
		Brush brush = new SolidColorBrush((Color)GetTint());
		backdrop.Background = brush;
		if (canvas.Background != null) canvas.Background = brush;
	}

	public void SetScale(double scale)
	{
		userScale = scale;
		ApplyZoom();
	}

	public void SetViewMode(ViewMode mode)
	{
		viewMode = mode;
		ApplyZoom();
	}

	/// <summary>Takes the size and resolution from a "width x height x dpi" start parameter.</summary>
	public void ApplySizeSpec(Triple<int, int, int> spec)
	{
		size = new CloudSize(size.GetUnit(), spec.GetFirst(), spec.GetSecond());
		dpi = spec.GetThird();
		Resize();
		grid.Ensure();
	}

	public Canvas GetCanvas() { return canvas; }
	public Panel GetItemCollection() { return host; }
	public Border GetBackdropElement() { return backdrop; }
	public Size GetCanvasSize() { return new Size(W, H); }
	public int GetPixelWidth() { return W; }
	public int GetPixelHeight() { return H; }
	public CloudSize GetCloudSize() { return size; }
	public int GetDpi() { return dpi; }
	public string GetCaption() { return caption; }
	public double GetViewWidth() { return root.ActualWidth > 0 ? root.ActualWidth : W; }
	public double GetViewHeight() { return root.ActualHeight > 0 ? root.ActualHeight : H; }
	public LayoutMode GetLayoutMode() { return Mode; }

	/// <summary>Lets the layers below the words show: the canvas drops its own background, the panel shows the design's.</summary>
	public void ClearItemCollection(Panel panel)
	{
		canvas.Background = null;
		panel.Background = new SolidColorBrush((Color)GetTint());
	}

	public Controller GetController()
	{
		if (controller == null) controller = new Controller();
		return controller;
	}

	/// <summary>Holds the "copy the cloud" panel built for this document.</summary>
	public sealed class Controller
	{
		public UIElement CloudPanel;
	}

	public void SetPageUrl(string url)
	{
		attributes["url"] = url;
	}

	public IEnumerable<Pair2<string, string>> GetAttributes()
	{
		List<Pair2<string, string>> list = new List<Pair2<string, string>>();
		foreach (KeyValuePair<string, string> a in attributes) list.Add(new Pair2<string, string>(a.Key, a.Value));
		return list;
	}
	#endregion

	#region Design state
	public SvgPath GetCurrentShape()
	{
		if (shape == null) shape = SvgPath.Create(StringTable.Get(-1127015937), null, SvgPath.ShapeKind.Builtin, 0.5, new Point[] { new Point(1, 0), new Point(1, 1), new Point(0, 1), new Point(0, 0) }, new VisualKit.DoubleRect(0, 0, 1, 1), true);
		return shape;
	}

	public ColorPalette GetPalette() { return palette; }

	public void SetPalette(ColorPalette palette)
	{
		this.palette = palette;
		ApplyBackground(null);
	}

	/// <summary>The colour behind the words: the custom background when chosen, else the theme's, with the background opacity.</summary>
	public VisualKit.ArgbColor GetTint()
	{
		VisualKit.ArgbColor c = useCustomBackground.GetValue() || palette == null ? backgroundColor : palette.background.ToColor();
		return (VisualKit.ArgbColor)Color.FromArgb(backgroundOpacity.GetValue(), c.Red, c.Green, c.Blue);
	}

	public int GetTintArgb() { return GetTint().ToArgbInt(); }

	/// <summary>Makes the colour the committed background and shows it.</summary>
	public void CommitBackgroundColor(VisualKit.ArgbColor background)
	{
		backgroundColor.SetValue(background);
		backgroundColor.Commit();
		ApplyBackground(null);
	}

	public Galtevik.AngleType GetAngleType() { return angleType; }
	public Galtevik.AngleType GetOrientation() { return orientation; }

	/// <summary>Sets the angle type the next layout uses; asOrientation also makes it the chosen orientation.</summary>
	public void ApplyAngle(Galtevik.AngleType type, bool asOrientation)
	{
		angleType = type;
		if (asOrientation) orientation = type;
	}

	public void ResetAngleType(Galtevik.AngleType orientation) { this.orientation = orientation; }

	public bool IsAlternateLayout() { return alternate; }

	/// <summary>Alternate layout inverts the shape: words go around it instead of inside.</summary>
	public void SetAlternateLayout(bool inverted) { alternate = inverted; }

	public bool IsShapeShown() { return shapeShown; }

	public void SetShapeShown(bool shown)
	{
		shapeShown = shown;
		Notify();
	}

	public bool IsColorInvert() { return invert; }

	/// <summary>Colour inversion paints the shape in the theme's colour and the words in the background colour.</summary>
	public void SetColorInvert(bool invert)
	{
		this.invert = invert;
		if (tiles != null) foreach (Animator a in tiles) a.SetColor(PickColor(a));
		Notify();
	}

	public void ApplyOptions(CloudSize size, SvgPath shape, bool inverted, bool regenerate)
	{
		this.size = size;
		if (shape != null) this.shape = shape;
		alternate = inverted;
		Resize();
		if (regenerate) Generate((GenerationRequest)null, null, FilterFlag.Layout);
	}
	#endregion

	#region Tiles and snapshots
	public Animator[] GetTiles() { return tiles; }
	public Animator[] GetTileSnapshot() { return tiles == null ? null : (Animator[])tiles.Clone(); }
	public List<Animator[]> GetTileHistory() { return tileHistory; }
	public WordGrid GetGrid() { return grid; }
	public Animator GetTile() { return highlighted; }
	public void SetTile(Animator tile) { highlighted = tile; }
	public PageView GetPage() { return page; }
	public void SetPage(PageView view) { page = view; }

	/// <summary>Restores a snapshot from the history; null (no snapshot there) does nothing.</summary>
	public void RestoreSnapshot(PageView view)
	{
		if (view != null) view.Render();
	}

	/// <summary>The tiles with text, the largest first when asked.</summary>
	public Animator[] GetTilesFiltered(Animator[] tiles, bool largestFirst)
	{
		List<Animator> list = new List<Animator>();
		if (tiles != null)
			foreach (Animator a in tiles)
				if (!string.IsNullOrEmpty(a.Text)) list.Add(a);
		if (largestFirst) list.Sort((a, b) => b.FontSize.CompareTo(a.FontSize));
		return list.ToArray();
	}

	/// <summary>Takes the words off the canvas and out of the grid; the array stays until SetLayout replaces it.</summary>
	public void ClearTiles()
	{
		if (tiles == null) return;
		foreach (Animator a in tiles)
		{
			a.TrySetLocation(null, true);
			a.UpdatePositions();
		}
	}

	public void SetLayout(Animator[] tiles)
	{
		ClearTiles();
		this.tiles = tiles;
		sizes = Array.ConvertAll(tiles, a => a.FontSize);
		foreach (Animator a in tiles) a.Host = this;
	}

	/// <summary>Brings the grid up to the current size and shape; true when there are words to keep.</summary>
	public bool Validate()
	{
		grid.Ensure();
		return tiles != null && tiles.Length > 0;
	}

	public void CancelPending()
	{
		grid.SetTask(null);
	}

	public void PrepareRestore()
	{
		CancelPending();
		if (highlighted != null) highlighted.Hide();
	}

	/// <summary>Puts every word where it belongs on the canvas and tells the listeners.</summary>
	public void Redraw()
	{
		grid.Refresh();
		Notify();
	}

	private void Notify()
	{
		ApplyBackground(null);
		if (redrawn != null) redrawn();
	}

	/// <summary>A selector for each word of the cloud, once however many copies it has, for the skip list.</summary>
	public List<SkipWordSelector> GetSkipWords()
	{
		SkipWordSelector.SkipWordSelectors = new List<SkipWordSelector>();
		foreach (Animator a in GetTilesFiltered(tiles, true))
			if (!SkipWordSelector.SkipWordSelectors.Exists(s => s.Key == a.Text)) new SkipWordSelector(a.Text);
		return SkipWordSelector.SkipWordSelectors;
	}
	#endregion

	/// <summary>Reads "#rgb", "#rrggbb" or "#aarrggbb", with or without the '#'.</summary>
	public static bool TryParseColor(string text, out VisualKit.ArgbColor color)
	{
		color = VisualKit.ArgbColor.White;
		string h = (text ?? string.Empty).Trim().TrimStart('#');
		if (h.Length == 3) h = new string(new char[] { h[0], h[0], h[1], h[1], h[2], h[2] });
		uint v;
		if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
		if (h.Length == 6) v |= 0xFF000000;
		color = new VisualKit.ArgbColor(unchecked((int)v));
		return true;
	}

	private static VisualKit.ArgbColor ParseColor(string text)
	{
		VisualKit.ArgbColor c;
		if (!TryParseColor(text, out c)) throw new FormatException(text);
		return c;
	}

	private static string Hex(VisualKit.ArgbColor c)
	{
		return "#" + c.Red.ToString("x2") + c.Green.ToString("x2") + c.Blue.ToString("x2");
	}
}
