/*
 * Code-behind for the main Silverlight page: it exposes two methods to browser JavaScript and
 * passes the page's XAML events on to a CloudEditorPage that is built when the page loads. The
 * constructor registers this instance for scripting and builds the XAML tree. UI is assigned only
 * in the Loaded handler, so it stays null until then. Many handlers first ask
 * CloudEditorPage.IsHostUnset() and drop the event when it returns true. The image-shape handlers
 * ask CloudWorkspace.IsForceActionsStopped() instead, a few test UI for null, and the rest pass
 * the event on with no check at all.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Resources;

namespace Galtevik
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The only field declared in this class. It is read by every forwarding handler. Each time
        /// Loaded is raised, a new CloudEditorPage built around this page is stored here, and this
        /// class keeps no reference to the previous one.
        /// </summary>
        private CloudEditorPage UI;

        public MainPage()
        {
            // Registers this instance under s_scripterRegisterKey, which lets browser script reach
            // the members marked ScriptableMember below. Only those two methods are exposed this
            // way.
            HtmlPage.RegisterScriptableObject(s_scripterRegisterKey, this);
            // InitializeComponent builds the XAML tree and connects the handlers below. UI is
            // still null when it returns, so any handler raised while it runs finds UI unset.
            InitializeComponent();
            // Set the UI
            Loaded += delegate(object s, RoutedEventArgs e) { UI = new CloudEditorPage(this); };
        }

#region JavaScript interface
        // Invoke by JavaScript
        [ScriptableMember]
        public void Call(string command, string argument, string userState, ScriptObject onComplete)
        {
            // When the check returns true, the command is dropped and onComplete is never passed
            // on, so the script gets no completion from this path.
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            // All four arguments go on unchanged, including userState and the onComplete script
            // object. Call returns nothing to the script itself, so any reply can only travel
            // through what NavigateWithScript does with onComplete.
            UI.NavigateWithScript(command, argument, userState, onComplete);
        }

        /// <summary>
        /// The function name is handed to the engine as given; nothing is checked here, so empty or
        /// duplicate names reach AddScriptCallback as they are.
        /// </summary>
        [ScriptableMember]
        public void RegisterCallback(string function)
        {
            // The name is not stored anywhere in this class. A registration made while the check
            // returns true is therefore lost unless the script registers again.
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.AddScriptCallback(function);
        }
#endregion

#region Event handers for XAML items
        /// <summary>
        /// Most handlers from here on share one shape: return early when IsHostUnset() is true,
        /// otherwise pass sender and args to a UI method. Handlers whose guard or target differs
        /// are noted where they appear.
        /// </summary>
        private void SaveAsImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SaveAsImageButton_Click(sender, e);
        }
        
        private void SaveAsAppMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }

            UI.SaveAsAppMenuButton_Click(sender, e);
        }
        
        /// <summary>
        /// Public, so code outside this class can invoke it directly with its own sender and args.
        /// The same host check still applies.
        /// </summary>
        public void MainCanvasGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.MainCanvasGrid_SizeChanged(sender, e);
        }

        /// <summary>
        /// No host check here, so this runs whatever IsHostUnset returns. A viral button further
        /// down calls the same UI method.
        /// </summary>
        public void ZazzleProcessButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ZazzleProcessButton_Click(sender, e);
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LoadButton_Click(sender, e);
        }

        private void LoadFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LoadFileButton_Click(sender, e);
        }

        private void LoadPlayerButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LoadPlayerButton_Click(sender, e);
        }

        private void LoadWebpageButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LoadWebpageButton_Click(sender, e);
        }

        private void LoadEnterTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LoadEnterTextButton_Click(sender, e);
        }

        /// <summary>
        /// No key is filtered here. Every key release is forwarded with its KeyEventArgs, and any
        /// choice of which key acts is made inside the UI method.
        /// </summary>
        private void WebpageTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.WebpageTextBox_KeyUp(sender, e);
        }

        /// <summary>
        /// This handler and the search text-box KeyUp handler further down both end in the same UI
        /// method, so either handler name gives the same behaviour.
        /// </summary>
        private void ColourLoversSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversSearchTextBox_KeyUp(sender, e);
        }

        private void FontPickButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.FontPickButton_Click(sender, e);
        }

        /// <summary>
        /// The lock buttons for font, theme and orientation all skip the host check. They still
        /// reach UI while the pick and respin handlers beside them return early.
        /// </summary>
        private void FontLockButton_Click(object sender, RoutedEventArgs e)
        {
            UI.FontLockButton_Click(sender, e);
        }

        private void RespinOrientationButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinOrientationButton_Click(sender, e);
        }

        private void RespinFontButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinFontButton_Click(sender, e);
        }

        private void RespinAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinAllButton_Click(sender, e);
        }

        private void RespinLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinLayoutButton_Click(sender, e);
        }

        private void ShowShapeButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ShowShapeButton_Click(sender, e);
        }

        private void ShowHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ShowHistoryButton_Click(sender, e);
        }

        /// <summary>
        /// Unlike the handlers around it, this one calls RefreshDataContext rather than a matching
        /// click method. Neither sender nor args is passed on.
        /// </summary>
        private void SkipWordsButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RefreshDataContext();
        }
        
        /// <summary>
        /// This handler and the layout-edit handler below forward with no host check.
        /// </summary>
        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            UI.OptionButton_Click(sender, e);
        }

        private void LayoutEditButton_Click(object sender, RoutedEventArgs e)
        {
            UI.LayoutEditButton_Click(sender, e);
        }

        private void ChangeShapeButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ChangeShapeButton_Click(sender, e);
        }

        private void RespinColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinColorButton_Click(sender, e);
        }

        private void ThemePickButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ThemePickButton_Click(sender, e);
        }

        private void ThemeLockButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ThemeLockButton_Click(sender, e);
        }

        private void RespinThemeButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.RespinThemeButton_Click(sender, e);
        }

        private void OrientationButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.OrientationButton_Click(sender, e);
        }

        private void OrientationLockButton_Click(object sender, RoutedEventArgs e)
        {
            UI.OrientationLockButton_Click(sender, e);
        }

        private void OrientationMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.OrientationMenuButton_Click(sender, e);
        }

        private void SaveAsImageMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SaveAsImageMenuButton_Click(sender, e);
        }

        private void LicenseMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LicenseMenuButton_Click(sender, e);
        }

        private void TopLicenseMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.TopLicenseMenuButton_Click(sender, e);
        }

        private void LicenseImageSvgButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LicenseImageSvgButton_Click(sender, e);
        }

        private void LicenseImageReceiptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.LicenseImageReceiptButton_Click(sender, e);
        }

        /// <summary>
        /// Public like the canvas size handler above, and guarded the same way.
        /// </summary>
        public void HistoryScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.HistoryScrollViewer_SizeChanged(sender, e);
        }
        
        /// <summary>
        /// Public and unguarded: closing the menu reaches UI whatever IsHostUnset returns.
        /// </summary>
        public void MenuCloseButton_Click(object sender, RoutedEventArgs e)
        {
            UI.MenuCloseButton_Click(sender, e);
        }

        /// <summary>
        /// Internal, so other code in this assembly can pass mouse-enter and mouse-leave events to
        /// the menu logic. Both directions share the host check.
        /// </summary>
        internal void GaltevikMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.GaltevikMenu_MouseEnter(sender, e);
        }

        internal void GaltevikMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.GaltevikMenu_MouseLeave(sender, e);
        }

        private void SkipWordsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SkipWordsListBox_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Accept maps to ApplyChanges and reset maps to DisableOptions. Neither method receives
        /// sender or args, so nothing about which button was pressed reaches them.
        /// </summary>
        private void OptionMenuAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ApplyChanges();
        }

        private void OptionMenuResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.DisableOptions();
        }

        /// <summary>
        /// The three skip-words menu buttons each map to their own UI method of the same name.
        /// Accept, reset and cancel are therefore told apart only by which handler runs.
        /// </summary>
        private void SkipWordsMenuAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SkipWordsMenuAcceptButton_Click(sender, e);
        }

        private void SkipWordsMenuResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SkipWordsMenuResetButton_Click(sender, e);
        }

        private void SkipWordsMenuCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SkipWordsMenuCancelButton_Click(sender, e);
        }

        /// <summary>
        /// Full-screen toggling is forwarded with no host check.
        /// </summary>
        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            UI.FullScreenButton_Click(sender, e);
        }

        /// <summary>
        /// Escape is tested first and always toggles the detail panel, even when GetLeftBorder() is
        /// not null. Every other key becomes a shortcut only while GetLeftBorder() returns null,
        /// and is otherwise ignored here. No host check is made. For example, releasing Escape
        /// calls ToggleDetailPanel, while releasing any other key with no left border calls
        /// HandleShortcut with that Key.
        /// </summary>
        private void LayoutRoot_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UI.ToggleDetailPanel();
            }
            else if (UI.GetLeftBorder() == null)
            {
                UI.HandleShortcut(e.Key);
            }
        }

        private void AddWordShapeAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.AddWordShapeAcceptButton_Click(sender, e);
        }

        private void ColourLoversManualTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversManualTextBox_KeyUp(sender, e);
        }

        private void ColourLoversSearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversSearchTextBox_KeyUp(sender, e);
        }

        private void ColourLoversSearchAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversSearchAcceptButton_Click(sender, e);
        }

        private void ColourLoversManualAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversManualAcceptButton_Click(sender, e);
        }

        private void ColourLoversBackgroundButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.ColourLoversBackgroundButton_Click(sender, e);
        }

        private void MessageBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.MessageBorder_MouseEnter(sender, e);
        }

        private void MessageBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.MessageBorder_MouseLeave(sender, e);
        }

        /// <summary>
        /// Selection changes in the font combo box are forwarded with no host check and no test of
        /// UI.
        /// </summary>
        private void AddWordShapeFontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UI.AddWordShapeFontComboBox_SelectionChanged(sender, e);
        }

        /// <summary>
        /// The image-shape handlers check CloudWorkspace.IsForceActionsStopped instead of the host
        /// check, so they follow a separate on/off rule from the rest of the page.
        /// </summary>
        private void AddImageShapeAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
            UI.AddImageShapeAcceptButton_Click(sender, e);
        }

        private void AddImageShapeCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
            UI.AddImageShapeCancelButton_Click(sender, e);
        }

        private void AddImageShapeThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
            // UI is assigned only in the Loaded handler, so this test lets slider value changes
            // raised before then return quietly instead of reaching a null reference.
            if(UI == null)
            {
                return;
            }
            UI.AddImageShapeThresholdSlider_ValueChanged(sender, e);
        }

        private void AddImageShapeBlurSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
            // Same guard as the threshold slider: first the force-actions check, then UI must
            // already exist.
            if (UI == null)
            {
                return;
            }
            UI.AddImageShapeBlurSlider_ValueChanged(sender, e);
        }

        private void AddImageShapeImageBorderBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
            // Unlike the two sliders, this size handler applies the force-actions check but does
            // not test UI for null.
            UI.AddImageShapeImageBorderBorder_SizeChanged(sender, e);
        }

        private void OptionMenuColorPicker_ColorSelected(Color c)
        {
            if (CloudWorkspace.IsForceActionsStopped() == true)
            {
                return;
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //Select all the text once the user click on the textbox
            TextBox textBox = FrameworkExtensions.CastOrThrow<TextBox>(sender);
            // Sender is whichever box raised GotFocus, so one handler can serve any TextBox wired
            // to it. Selecting everything means the next keystroke replaces the whole contents.
            textBox.SelectAll();
        }

        private void SaveAsAppWidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void SaveAsAppHeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The two save-as-app size boxes forward LostFocus and KeyUp with no host check.
        /// </summary>
        private void SaveAsAppHeightTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UI.SaveAsAppHeightTextBox_LostFocus(sender, e);
        }

        private void SaveAsAppWidthTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UI.SaveAsAppWidthTextBox_LostFocus(sender, e);
        }

        /// <summary>
        /// The brush and interior buttons use the host check, not the force-actions check used by
        /// the other image-shape handlers above.
        /// </summary>
        private void AddImageShapeBrushButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.AddImageShapeBrushButton_Click(sender, e);
        }

        private void AddImageShapeInteriorButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.AddImageShapeInteriorButton_Click(sender, e);
        }

        private void PopupMessageAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.PopupMessageAcceptButton_Click(sender, e);
        }

        private void SaveAsAppWidthTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            UI.SaveAsAppWidthTextBox_KeyUp(sender, e);
        }

        private void SaveAsAppHeightTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            UI.SaveAsAppHeightTextBox_KeyUp(sender, e);
        }

        /// <summary>
        /// Both KeyDown and KeyUp are forwarded, so the UI sees both the press and the release for
        /// the skip-words menu.
        /// </summary>
        private void SkipWordsMenu_KeyDown(object sender, KeyEventArgs e)
        {
            UI.SkipWordsMenu_KeyDown(sender, e);
        }

        private void SkipWordsMenu_KeyUp(object sender, KeyEventArgs e)
        {
            UI.SkipWordsMenu_KeyUp(sender, e);
        }

        /// <summary>
        /// Down, move and up on the ink presenter reach the UI in the order the control raises
        /// them, with no guard. Any stroke tracking therefore lives entirely in the UI methods.
        /// </summary>
        private void AddImageShapeCommitInkPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UI.AddImageShapeCommitInkPresenter_MouseLeftButtonDown(sender, e);
        }

        private void AddImageShapeCommitInkPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UI.AddImageShapeCommitInkPresenter_MouseLeftButtonUp(sender, e);
        }

        private void AddImageShapeCommitInkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            UI.AddImageShapeCommitInkPresenter_MouseMove(sender, e);
        }

        /// <summary>
        /// Undo and redo share this one handler. Which of the two applies must be worked out in the
        /// UI method, for example from sender.
        /// </summary>
        private void AddImageShapeBrushUndoRedoButton_Click(object sender, RoutedEventArgs e)
        {
            UI.AddImageShapeBrushUndoRedoButton_Click(sender, e);
        }
        /// <summary>
        /// Submitting is guarded by the host check, while the text-change handler below tests only
        /// for a null UI.
        /// </summary>
        private void SaveToWebSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloudEditorPage.IsHostUnset() == true)
            {
                return;
            }
            UI.SaveToWebSubmitButton_Click(sender, e);
        }

        private void SaveToWebTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes can be raised before Loaded has set UI, for example when content is
            // applied during InitializeComponent. They are skipped until UI exists.
            if (UI != null)
            {
                UI.SaveToWebTextBox_TextChanged(sender, e);
            }
        }

        /// <summary>
        /// Press and release are forwarded separately, so the UI sees both edges of a press on this
        /// button.
        /// </summary>
        private void AddImageShapeBrushShowOriginalButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UI.AddImageShapeBrushShowOriginalButton_MouseLeftButtonDown(sender, e);
        }

        private void AddImageShapeBrushShowOriginalButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UI.AddImageShapeBrushShowOriginalButton_MouseLeftButtonUp(sender, e);
        }

        private void RichZoomVisibilityButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the named RichZoomContentPresenter element and OverlayMode.Auto to
            // ToggleOverlay. How Auto behaves is decided in CloudEditorPage.
            UI.ToggleOverlay(RichZoomContentPresenter, CloudEditorPage.OverlayMode.Auto);
        }

        /// <summary>
        /// The glass is shown with the zoom overlay, so it takes the mouse for panning only while
        /// zooming is on; the wheel over the canvas zooms only then too.
        /// </summary>
        private void MainCanvasGlass_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UI.MainCanvasGlass_MouseLeftButtonDown(sender, e);
        }

        private void MainCanvasGlass_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UI.MainCanvasGlass_MouseLeftButtonUp(sender, e);
        }

        private void MainCanvasGlass_MouseMove(object sender, MouseEventArgs e)
        {
            UI.MainCanvasGlass_MouseMove(sender, e);
        }

        private void MainCanvasGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the wheel delta is passed on. In Silverlight a positive Delta means the wheel
            // turned away from the user. e.Handled is left false, so the event keeps routing
            // upward after this.
            UI.ZoomByWheelDelta(e.Delta);
        }

        private void MainBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skipped while UI is still null, that is, before the Loaded handler has run.
            if (UI != null)
            {
                UI.MainBorder_SizeChanged(sender, e);
            }
        }

        /// <summary>
        /// The four HTML-cloud buttons forward straight to their UI methods with no guard.
        /// </summary>
        private void HtmlCloudOptionButton_Click(object sender, RoutedEventArgs e)
        {
            UI.HtmlCloudOptionButton_Click(sender, e);
        }

        private void SaveAsHtmlCloudImageButton_Click(object sender, RoutedEventArgs e)
        {
            UI.SaveAsHtmlCloudImageButton_Click(sender, e);
        }

        private void SaveAsHtmlCloudHtmlButton_Click(object sender, RoutedEventArgs e)
        {
            UI.SaveAsHtmlCloudHtmlButton_Click(sender, e);
        }

        private void SaveAsHtmlCloudTwoHtmlButton_Click(object sender, RoutedEventArgs e)
        {
            UI.SaveAsHtmlCloudTwoHtmlButton_Click(sender, e);
        }
        /// <summary>
        /// Releasing the left button on this border makes the same ToggleDetailPanel call that
        /// Escape makes in the key handler above.
        /// </summary>
        private void MainCriticalWindowBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UI.ToggleDetailPanel();
        }
        #region Viral
        private void ViralTopButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the named HelpFileMenuName element to ShowPreviewCard.
            UI.ShowPreviewCard(HelpFileMenuName);
        }

        private void ViralTweetableButton_Click(object sender, RoutedEventArgs e)
        {
            // This handler and the next each open a panel through a parameterless UI call; neither
            // passes sender or args.
            UI.ShowNotesPanel();
        }

        private void ViralFacebookPostableButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ShowInfoPanel();
        }

        private void ViralFacebookButton_Click(object sender, RoutedEventArgs e)
        {
            // This button, the next one, and the donate, like and later buttons all just toggle
            // the detail panel. The UI cannot tell which of them was pressed.
            UI.ToggleDetailPanel();

        }

        private void ViralTwitterButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ToggleDetailPanel();
        }

        private void ViralZazzleButton_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the UI method of the process button near the top, passing this viral button
            // as sender. As there, no host check is made.
            UI.ZazzleProcessButton_Click(sender, e);
        }

        private void ViralDonateButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ToggleDetailPanel();
        }

        private void ViralLikeButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ToggleDetailPanel();
        }

        private void ViralStoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigating with target "_self" loads the new address into the window hosting this
            // plug-in. The browser starts that load, and the next line still runs in this handler.
            HtmlPage.Window.Navigate(new Uri("http://store.example", UriKind.Absolute), "_self");
            // The detail panel is toggled after navigation has been requested, just as the other
            // viral buttons toggle it.
            UI.ToggleDetailPanel();
        }

        private void ViralLaterButton_Click(object sender, RoutedEventArgs e)
        {
            UI.ToggleDetailPanel();
        }
        #endregion      
#endregion
    }
}
