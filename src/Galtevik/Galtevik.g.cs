// The part of MainPage that Silverlight's build generates from Galtevik.xaml: a field for each
// x:Name and InitializeComponent, which loads the XAML into this control and looks each field up
// by its name. No tool here generates it, so it is kept by hand; it follows the XAML.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Galtevik
{
    public partial class MainPage : UserControl
    {
        internal Border MainCriticalWindowBorder, ZazzleMenuContent, TweetableMenuContent,
            FacebookPostableMenuContent, ViralMenuContent, MainCanvasBorder, MainCanvasGlass,
            OuterMessageBorder, MessageBorder, MainSummaryBorder, MainControlBorder, MainMessageBorder;
        internal Button RichZoomVisibilityButton, LoadTextButton, SaveButton, LicenseButton, RespinColorButton,
            RespinThemeButton, ThemeLockButton, ThemePickButton, FontLockButton, FontPickButton,
            RespinOrientationButton, OrientationLockButton, RespinLayoutButton, RespinAllButton,
            ChangeShapeButton, ShowHistoryButton, OptionButton, LayoutEditButton,
            ViralTweetableButton, ViralFacebookPostableButton, ViralTopButton, ZazzleTeaserButton,
            AnyButton, HorizontalButton, VerticalButton, OrthogonalButton, SaveAsJpg64MP,
            SaveAsPng64MP, LicensedImageAcquireButton, LicensedImagePngButton, LicensedImageSvgButton,
            LicensedImageReceiptButton, SaveAsHtmlCloudWidthExact, SaveAsHtmlCloudWidthMax,
            SaveAsHtmlCloudHeightExact, SaveAsHtmlCloudHeightMax, SaveAsHtmlCloudImageButton,
            SaveAsHtmlCloudHtmlButton, SaveAsHtmlCloudTwoHtmlButton, SaveAsEmbeddedAppCreateButton,
            SaveAsDynamicAppCreateButton, LoadFileButton, LoadWebpageButton, LoadEnterTextButton,
            LoadPlayerButton, SaveToWebSubmitButton, SkipWordsMenuAcceptButton,
            SkipWordsMenuResetButton, SkipWordsMenuCancelButton, AddWordShapeAcceptButton,
            AddImageShapeBrushUndoButton, AddImageShapeBrushRedoButton,
            AddImageShapeBrushShowOriginalButton, ColourLoversManualAcceptButton,
            ColourLoversSearchAcceptButton, ColourLoversNewButton, ColourLoversMostLovedButton,
            ColourLoversAutoButton, ColourLoversBlackButton, ColourLoversWhiteButton,
            ColourLoversDarkestButton, ColourLoversBrightestButton, ColourLoversFarthestButton,
            ColourLoversFirstButton, PopupMessageAcceptButton;
        internal Canvas MainCanvas;
        internal CheckBox SaveToWebPrivateCheckBox;
        internal ComboBox AddWordShapeFontComboBox;
        internal ContentPresenter ViralStoreContentPresenter, ViralZazzleContentPresenter, ViralDonateContentPresenter,
            ViralFacebookContentPresenter, ViralTwitterContentPresenter, ViralLikeContentPresenter,
            ViralLaterContentPresenter, RichZoomContentPresenter, ShapeContentPresenter,
            FontContentPresenter, ThemeContentPresenter, OrientationContentPresenter,
            PunctuationsContentPresenter, PunctuationsExceptContentPresenter, PunctuationsStar,
            NumbersContentPresenter, NumbersStar, RemoveCommonWordsContentPresenter,
            RemoveCommonWordsStar, CombineRelatedWordsContentPresenter, CombineRelatedWordsStar,
            CombineIdenticalWordsContentPresenter, CombineIdenticalWordsStar,
            FrequencyModifierContentPresenter, FrequencyModifierStar,
            ApplyNonLatinHeuristicsContentPresenter, ApplyNonLatinHeuristicsStar,
            DefaultLinkContentPresenter, DefaultLinkStar, EmphasisContentPresenter, EmphasisValue,
            EmphasisValueStar, MaximumWordCountContentPresenter, MaximumWordCountValue,
            MaximumWordCountValueStar, TightnessContentPresenter, TightnessValue, TightnessValueStar,
            ColorVariationContentPresenter, ColorVariationValue, ColorVariationValueStar,
            NormalizeFrequencyContentPresenter, NormalizeFrequencySpreadContentPresenter,
            NormalizeFrequencyStar, HardBoundaryContentPresenter, HardBoundaryStar,
            UseSourceColorContentPresenter, UseSourceColorStar, AllowReplicationContentPresenter,
            AllowReplicationStar, ThemePreferenceContentPresenter, ThemePreferenceStar,
            FontPreferenceContentPresenter, FontPreferenceStar, BackgroundOpacityContentPresenter,
            BackgroundOpacityValue, BackgroundOpacityValueStar, DejavuContentPresenter, DejavuValue,
            DejavuValueStar, ScatterContentPresenter, ScatterValue, ScatterValueStar,
            UseCustomBackgroundContentPresenter, UseCustomBackgroundStar, ColorPickerContentPresenter,
            ColorPickerStar;
        internal Grid LayoutRoot, MainCriticalWindow, MainCanvasGrid, ThemeMenuAddButtonGrid,
            FontMenuAddButtonGrid, ShapeMenuGrid, ShapeMenuAddButtonTopRowGrid,
            SaveAsImageMenuContent, LicenseMenuContent, SaveAsThumbnailMenuContent, ShareMenuContent,
            SaveMenuAdvancedContent, LoadMenuContent, SaveToWebMenuContent, SkipWordsGrid,
            WordOptionMenuContent, LayoutOptionMenuContent, AdvancedLayoutOptionMenuContent,
            ColourLoversContainerGrid;
        internal Image ViralMenuThumbnailImage, ThemeLockImage, FontLockImage, OrientationLockImage,
            FrontThumbnail, AddImageShapeImage, AddImageShapeCommitImage,
            AddImageShapeShowOriginalImage;
        internal InkPresenter AddImageShapeCommitInkPresenter;
        internal ListBox SkipWordsListBox;
        internal ProgressBar MainProgressBar;
        internal ScrollViewer HistoryScrollViewer;
        internal Slider AddImageShapeThresholdSlider, AddImageShapeBlurSlider;
        internal StackPanel HistoryScrollViewerStackPanel, SummaryStackPanel, MainStackPanel, OrientationMenuContent,
            ThemeMenuContent, ThemeMenuStackPanel, FontMenuContent, FontMenuStackPanel,
            ShapeMenuContent, ShapeMenuAddButtonStackPanel, ShapeMenuAddButtonBottomRowStackPanel,
            SkipWordsMenuContent, AddWordShapeMenuContent, AddImageShapeMenuContent,
            ColourLoversMenuContent, ColourLoversBackgroundStackPanel, ColourLoversResultStackPanel,
            PopupMessageMenuContent;
        internal TextBlock ViralMenuMessageTextBlock, MessageTextBlock, RichZoomVisibilityTextBlock, LogoTextBlock,
            MainMessage, LicensedImageDescription, SaveToWebMessageTextBlock, ThemePreferencePrompt,
            AddImageShapeThresholdSliderValue, AddImageShapeBlurSliderValue, PopupMessageTextBlock;
        internal TextBox SaveAsHtmlCloudWidthTextBox, SaveAsHtmlCloudHeightTextBox, SaveAsAppNameTextBox,
            SaveAsAppWidthTextBox, SaveAsAppHeightTextBox, SaveAsAppSnippetTextBox,
            SaveAsAppFullHtmlTextBox, WebpageTextBox, EnterTextBox, SaveToWebNameTextBox,
            SaveToWebTitleTextBox, SaveToWebCommentTextBox, SaveToWebThumbnailTextBox,
            SaveToWebCompleteURLTextBox, SaveToWebPlayerOnlyURLTextBox, SaveToWebIFrameTextBox,
            AddWordShapeTextBox, ColourLoversManualTextBox, ColourLoversSearchTextBox;

        private bool contentLoaded;

        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Application.LoadComponent(this, new Uri("/Galtevik;component/Galtevik/Galtevik.xaml", UriKind.Relative));
            foreach (FieldInfo field in typeof(MainPage).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (typeof(FrameworkElement).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(this, FindName(field.Name));
                }
            }
        }
    }
}
