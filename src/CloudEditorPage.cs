using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Galtevik.Visuals;

public sealed partial class CloudEditorPage : IRenderHost2 {
    private CloudWorkspace document;
    private ScrollViewer scrollViewer;
    private bool isLoading;
    /// <summary>
    /// Keys use the default string comparer, so names that differ only in letter case are stored as
    /// separate templates, and adding an existing name through Add throws.
    /// </summary>
    private Dictionary<string, SaveRequest> templatesByName;
    private Canvas mainCanvas;
    private TextBlock statusText;
    private CollapsibleMenu loadMenu;
    private CollapsibleMenu saveMenu;
    private CollapsibleMenu borderHost;
    private CollapsibleMenu optionsMenu;
    private CollapsibleMenu orientationMenu;
    private CollapsibleMenu themeMenu;
    private CollapsibleMenu fontPopup;
    private CollapsibleMenu skipWordsMenu;
    private CollapsibleMenu effectPanel;
    private CollapsibleMenu exportPanel;
    private CollapsibleMenu importPanel;
    public CollapsibleMenu previewPanel;
    public CollapsibleMenu sidePanel;
    public CollapsibleMenu toolbarPanel;
    private Border fontBorder;
    private Border mainMessageBorder;
    private CollapsibleMenu colourLoversMenu;
    private CollapsibleMenu maskHost;
    private TextBox inputText;
    private TextBox enterTextBox;
    private TextBox inputBox;
    private TextBlock hintText;
    private Button openButton;
    private Button saveButton;
    private Button undoButton2;
    private Button redoButton2;
    private Button zoomInButton;
    private Button zoomOutButton;
    private Button resetButton;
    private Button rotateButton;
    private Button horizontalButton;
    private Button verticalButton;
    private Button orthogonalButton;
    private Button anyButton;
    /// <summary>
    /// Public so that code outside the page can reach the root layout grid directly.
    /// </summary>
    public Grid RootGrid;
    private Grid buttonGrid;
    private StackPanel themeStack;
    private StackPanel filterPanel;
    private StackPanel itemRows;
    private StackPanel bottomStack;
    private Grid themeAddButtonGrid;
    private Grid gridHost;
    private ContentPresenter documentPresenter;
    private ContentPresenter fontPresenter;
    private ContentPresenter colorPresenter;
    private ContentPresenter shapePresenter;
    private ContentPresenter maskPresenter;
    private Image themeLockImage;
    private Image orientationLockImage;
    private Image fontLockImage;
    private ListBox wordList;
    private TextBlock countText;
    private ProgressBar progressBar;
    private TextBox fontNameBox;
    private TextBox fontSizeBox;
    private StackPanel optionsStack;
    private StackPanel actionStack;
    private Button boldButton;
    private Button italicButton;
    private Button leftButton;
    private Button centerButton;
    private Button rightButton;
    private Button addButton;
    private Button removeButton;
    private ComboBox fontCombo;
    private Image previewImage;
    private Image iconImage;
    private TextBlock blurLabel;
    private TextBlock thresholdLabel;
    private Slider opacitySlider;
    private Slider angleSlider;
    private Grid actionGrid;
    private StackPanel actionPanel;
    private TextBox hexBox;
    private TextBox heightTextBox;
    private VisualKit.BitmapCanvas exteriorCanvas;
    private VisualKit.BitmapCanvas interiorCanvas;
    private Image blankImage;
    private TextBlock strokeText;
    private Button clearStrokeButton;
    private TextBox inkWidthBox;
    private TextBox inkColorBox;
    private TextBox inkOpacityBox;
    private Button eraserButton;
    private Button editButton;
    private InkPresenter inkPresenter;
    private VisualKit.BitmapCanvas inkBuffer;
    private Button undoButton;
    private Button redoButton;
    private TextBox saveToWebNameBox;
    private TextBox saveToWebTitleBox;
    private TextBox saveToWebCommentBox;
    private TextBox previewBoxOne;
    private TextBox previewBoxTwo;
    private TextBox previewBoxThree;
    private TextBox previewBoxFour;
    private TextBlock previewStatus;
    private Button shapeResetButton;
    private CheckBox saveToWebPrivateBox;
    private Grid overlayGrid;
    private Button clearButton;
    /// <summary>
    /// Public so that outside code can drive zoom and pan on this control directly.
    /// </summary>
    public RichZoom ZoomControl;
    private Border overlayBorder;
    private TextBlock zoomText;
    private Button zoomFitButton;
    private Button zoomActualButton;
    private Button panLeftButton;
    private Button panRightButton;
    private Button heightOptionButton;
    private Button panDownButton;
    private TextBox exportNameBox;
    private TextBox exportPathBox;
    private Button exportButton;
    public Button printButton;
    public Button shareButton;
    private Button zazzleTeaserButton;
    private Border headerBorder;
    private Border footerBorder;
    private Border sideBorder;
    private TextBlock footerText;
    private Image viralThumbnailImage;
    private Button historyBackButton;
    private Button historyForwardButton;
    private Button helpButton;
    private Button closeButton;
    private TextBlock versionText;
    private FrameworkElement hostedElement;
    private FrameworkElement leftElement;
    private FrameworkElement rightElement;
    private Backdrop activeBackdrop;
    private Backdrop pendingBackdrop;
    private BlurEffect blurEffect;
    private Border blurBorder;
    private Image baseImage;
    private bool isBlurred;
    private BitmapImage originalBitmap;
    private BitmapImage unlockedIcon;
    private VisualKit.BitmapCanvas lockedIcon;
    private Image backgroundImage;
    /// <summary>
    /// This list is public and can be changed by any code holding the page, not only through this
    /// class.
    /// </summary>
    public List<String> SharedUrls;
    private double zoomLevel;
    /// <summary>
    /// The pan and scale transforms are kept as fields so the current offset and zoom can be
    /// changed in place rather than rebuilt.
    /// </summary>
    private TranslateTransform panTransform;
    private ScaleTransform scaleTransform;
    private List<String> recentFiles;
    private bool isDirty;
    private byte[] sourceBytes;
    private byte[] exportBytes;
    /// <summary>
    /// Keyed by unsigned 32-bit values, so each key can hold one name only; setting an existing key
    /// through the indexer replaces its name.
    /// </summary>
    private Dictionary<uint, string> glyphNames;
    private bool isDragging;
    private int dragStartX;
    private int dragStartY;
    private int columnCount;
    private int dragOffsetY;
    private List<FrameworkElement> items;
    private ColorScheme.LayoutMode paletteState;
    private BrushMode brushMode;
    private InteriorMode interiorMode;
    private Storyboard fadeStoryboard;
    private bool isAnimating;
    private Stroke currentStroke;
    /// <summary>
    /// Each undo entry is a whole array of integer pairs, so one step can restore several values at
    /// once; being a stack, the most recent entry is always taken back first.
    /// </summary>
    private Stack<Pair2<int, int>[]> undoStack;
    /// <summary>
    /// Entries undone from the undo stack are kept here in reverse order so that redo replays them
    /// newest first.
    /// </summary>
    private Stack<Pair2<int, int>[]> redoStack;
    private bool isPanning;
    private VisualKit.DoublePoint historyTab;
    private Border dialogBorder;
    private Border middleBorder;
    private Border rightBorder;
    /// <summary>
    /// The formatters are static and therefore shared by every page instance; the byte formatter
    /// handles values from 0 to 255 only.
    /// </summary>
    private static FormattedLabel<int>.LabelFormatter<int> minSizeCurve;
    private static FormattedLabel<int>.LabelFormatter<int> maxSizeCurve;
    private static FormattedLabel<int>.LabelFormatter<int> stepCurve;
    private static FormattedLabel<int>.LabelFormatter<int> rangeCurve;
    private static FormattedLabel<byte>.LabelFormatter<byte> byteCurve;
    private static FormattedLabel<int>.LabelFormatter<int> countCurve;
    private static FormattedLabel<int>.LabelFormatter<int> offsetCurve;
    /// <summary>
    /// These callbacks are static, so every instance of the page shares them, and assigning one
    /// from any instance replaces it for all of them.
    /// </summary>
    private static Action<bool, String> statusChanged;
    private static Action<bool, String> saveCompleted;
    private static Action<bool, String> loadCompleted;
    private static Action<bool, String> errorRaised;
    private static Action<BackgroundTask, bool> imageLoadedCallback;
    private static Action<BackgroundTask, bool> visibilityChanged;
    private static Predicate<TextBlock> labelFilter;
    private static Comparison<Button> buttonComparer;
}
