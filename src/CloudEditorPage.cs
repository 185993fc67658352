/*
 * Declares the instance and static fields of a sealed partial class that implements IEditorPage.
 * The fields hold references to WPF controls such as collapsible menus, buttons, text boxes,
 * canvases and transforms. They also hold editor state: zoom, pan, a dirty flag, byte buffers, ink
 * strokes and undo and redo stacks. The class body contains only fields, so each one starts at its
 * language default (null, false or zero) until another member of the partial class assigns it.
 * Public fields can be read or replaced by any caller. The static delegates and formatters are
 * shared by every instance of the page.
 */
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

public sealed partial class CloudEditorPage : IEditorPage {
    private CloudWorkspace document;
    private ScrollViewer historyScrollViewer;
    private bool scrollPending;
    /// <summary>
    /// The keys are strings mapped to SaveRequest values, and the field is null until a dictionary
    /// is assigned.
    /// </summary>
    private Dictionary<string, SaveRequest> templatesByName;
    private Canvas mainCanvas;
    private TextBlock statusText;
    private CollapsibleMenu loadMenu;
    private CollapsibleMenu saveMenu;
    private CollapsibleMenu shapeMenu;
    private CollapsibleMenu optionsMenu;
    private CollapsibleMenu orientationMenu;
    private CollapsibleMenu themeMenu;
    private CollapsibleMenu fontPopup;
    private CollapsibleMenu skipWordsMenu;
    private CollapsibleMenu addWordShapeMenu;
    private CollapsibleMenu addImageShapeMenu;
    private CollapsibleMenu popupMessageMenu;
    /// <summary>
    /// This field and the other public fields that follow can be swapped by outside callers with no
    /// notification to the page. Code here cannot assume it still holds the control it created.
    /// </summary>
    public CollapsibleMenu previewPanel;
    public CollapsibleMenu sidePanel;
    public CollapsibleMenu toolbarPanel;
    private Border messageBorder;
    private Border mainMessageBorder;
    private CollapsibleMenu colourLoversMenu;
    private CollapsibleMenu zazzleMenu;
    private TextBox webpageTextBox;
    private TextBox enterTextBox;
    private TextBox addWordShapeTextBox;
    private TextBlock hintText;
    private Button openButton;
    private Button showHistoryButton;
    private Button fontLockButton;
    private Button changeShapeButton;
    private Button respinThemeButton;
    private Button themeLockButton;
    private Button respinOrientationButton;
    private Button orientationLockButton;
    private Button horizontalButton;
    private Button verticalButton;
    private Button orthogonalButton;
    private Button anyButton;
    /// <summary>
    /// Public root of the page's visual tree, readable and writable from outside the class.
    /// </summary>
    public Grid RootGrid;
    private Grid buttonGrid;
    private StackPanel themeStack;
    private StackPanel fontStack;
    private StackPanel historyStack;
    private StackPanel summaryStack;
    private Grid themeAddButtonGrid;
    private Grid fontAddButtonGrid;
    private ContentPresenter shapeContentPresenter;
    private ContentPresenter fontPresenter;
    private ContentPresenter themeContentPresenter;
    private ContentPresenter orientationContentPresenter;
    private ContentPresenter colorPickerPresenter;
    private Image themeLockImage;
    private Image orientationLockImage;
    private Image fontLockImage;
    private ListBox wordList;
    private TextBlock messageText;
    private ProgressBar progressBar;
    private TextBox colourLoversSearchBox;
    private TextBox colourLoversManualBox;
    private StackPanel colourLoversResultStack;
    private StackPanel actionStack;
    private Button colourLoversAutoButton;
    private Button colourLoversBlackButton;
    private Button colourLoversWhiteButton;
    private Button colourLoversDarkestButton;
    private Button colourLoversBrightestButton;
    private Button colourLoversFarthestButton;
    private Button colourLoversFirstButton;
    private ComboBox fontCombo;
    private Image previewImage;
    private Image showOriginalImage;
    private TextBlock blurLabel;
    private TextBlock thresholdLabel;
    private Slider blurSlider;
    private Slider thresholdSlider;
    private Grid actionGrid;
    private StackPanel actionPanel;
    private TextBox appWidthBox;
    private TextBox appHeightBox;
    private VisualKit.BitmapCanvas exteriorCanvas;
    private VisualKit.BitmapCanvas interiorCanvas;
    private Image commitImage;
    private TextBlock popupMessageText;
    private Button clearStrokeButton;
    private TextBox appSnippetBox;
    private TextBox appFullHtmlBox;
    private TextBox appNameBox;
    private Button eraserButton;
    private Button editButton;
    private InkPresenter inkPresenter;
    private VisualKit.BitmapCanvas inkBuffer;
    private Button undoButton;
    private Button redoButton;
    private TextBox saveToWebNameBox;
    private TextBox saveToWebTitleBox;
    private TextBox saveToWebCommentBox;
    private TextBox thumbnailUrlBox;
    private TextBox completeUrlBox;
    private TextBox playerOnlyUrlBox;
    private TextBox iframeBox;
    private TextBlock saveToWebMessage;
    private Button shapeResetButton;
    private CheckBox saveToWebPrivateBox;
    private Grid overlayGrid;
    private Button clearButton;
    /// <summary>
    /// Public zoom control, exposed like the other public panels and buttons.
    /// </summary>
    public RichZoom ZoomControl;
    private Border zoomControlBorder;
    private TextBlock zoomText;
    private Button zoomFitButton;
    private Button zoomActualButton;
    private Button htmlWidthExactButton;
    private Button panRightButton;
    private Button htmlHeightExactButton;
    private Button panDownButton;
    private TextBox htmlWidthBox;
    private TextBox htmlHeightBox;
    private Button twoHtmlButton;
    public Button printButton;
    public Button shareButton;
    private Button zazzleTeaserButton;
    private Border zazzleMenuContent;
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
    private bool isExpanded;
    private BitmapImage originalBitmap;
    private BitmapImage unlockedIcon;
    private VisualKit.BitmapCanvas lockedIcon;
    private Image backgroundImage;
    /// <summary>
    /// Public list of strings that starts as null, so a caller that adds to it before it is created
    /// will throw a NullReferenceException.
    /// </summary>
    public List<String> ScriptCallbacks;
    /// <summary>
    /// A double field defaults to 0.0, not 1.0, so it holds no usable scale until something assigns
    /// it.
    /// </summary>
    private double zoomLevel;
    private TranslateTransform panTransform;
    private ScaleTransform scaleTransform;
    private List<String> recentFiles;
    /// <summary>
    /// Starts false, so a freshly constructed page reports no unsaved changes.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// Null until loaded. Code reading its Length must handle the null case.
    /// </summary>
    private byte[] sourceBytes;
    private byte[] exportBytes;
    /// <summary>
    /// Keyed by uint. Dictionary.Add throws on a duplicate key, while the indexer silently
    /// overwrites the earlier string.
    /// </summary>
    private Dictionary<uint, string> uploadedResults;
    private bool inlineFontsShown;
    /// <summary>
    /// These counters and the margin all start at zero, so any division by them before assignment
    /// would throw DivideByZeroException.
    /// </summary>
    private int cellCount;
    private int historyRowCount;
    private int columnCount;
    private int cellMargin;
    private List<FrameworkElement> items;
    private ColorScheme.LayoutMode paletteState;
    private BrushMode brushMode;
    private InteriorMode interiorMode;
    private Storyboard fadeStoryboard;
    private bool isShiftDown;
    /// <summary>
    /// A System.Windows.Ink stroke reference, which is null whenever no stroke is held.
    /// </summary>
    private Stroke currentStroke;
    /// <summary>
    /// LIFO history in which each entry is an array of int pairs. Pop returns the most recently
    /// pushed array, and Pop on an empty stack throws InvalidOperationException, so callers should
    /// check Count first.
    /// </summary>
    private Stack<Pair2<int, int>[]> undoStack;
    /// <summary>
    /// Mirrors undoStack with the same element type, so an array can move between the two stacks
    /// unchanged.
    /// </summary>
    private Stack<Pair2<int, int>[]> redoStack;
    /// <summary>
    /// Starts false, so no pan is in progress at construction.
    /// </summary>
    private bool isPanning;
    private VisualKit.DoublePoint lastPanPoint;
    private Border dialogBorder;
    private Border middleBorder;
    private Border rightBorder;
    /// <summary>
    /// Static, so one assignment is seen by every page instance. These formatters share a single
    /// generic shape per element type: int for most of them and byte for byteCurve.
    /// </summary>
    private static FormattedLabel<int>.LabelFormatter<int> minSizeCurve;
    private static FormattedLabel<int>.LabelFormatter<int> maxSizeCurve;
    private static FormattedLabel<int>.LabelFormatter<int> stepCurve;
    private static FormattedLabel<int>.LabelFormatter<int> rangeCurve;
    private static FormattedLabel<byte>.LabelFormatter<byte> byteCurve;
    private static FormattedLabel<int>.LabelFormatter<int> countCurve;
    private static FormattedLabel<int>.LabelFormatter<int> offsetCurve;
    /// <summary>
    /// Static Action delegates taking a bool and a string. Invoking one while it is null throws
    /// NullReferenceException, so callers should use the ?.Invoke pattern or a null check.
    /// </summary>
    private static Action<bool, String> statusChanged;
    private static Action<bool, String> saveCompleted;
    private static Action<bool, String> loadCompleted;
    private static Action<bool, String> errorRaised;
    /// <summary>
    /// Takes a BackgroundTask and a bool. Because it is static, a handler assigned by one page
    /// replaces the handler of any other page.
    /// </summary>
    private static Action<BackgroundTask, bool> imageLoadedCallback;
    private static Action<BackgroundTask, bool> visibilityChanged;
    /// <summary>
    /// A Predicate returns true or false for each TextBlock it is given, so it can be passed
    /// straight to methods such as List.FindAll.
    /// </summary>
    private static Predicate<TextBlock> labelFilter;
    /// <summary>
    /// A Comparison returns a negative number, zero or a positive number for each pair of Buttons,
    /// so it can be passed to List&lt;Button&gt;.Sort.
    /// </summary>
    private static Comparison<Button> buttonComparer;
}
