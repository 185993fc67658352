/*
 * Builds and switches the editor page's panels and runs named commands against it. Border
 * accessors, a static host check and a factory for image-and-text link buttons sit beside layout
 * steps that expand or collapse the panel, show or hide the menu overlay and redraw the background
 * from the document's current image. Most steps take a finish callback of type Action<bool,
 * string> and report through it when they call it. A script of semicolon-separated names and
 * arguments is parsed into a stack of pairs. Each pair is popped and sent to DispatchCommand, and
 * only the last command is given the caller's finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Galtevik.Visuals;

public sealed partial class CloudEditorPage : IEditorPage
{
    /// <summary>
    /// Shared handle on the page that IsHostUnset reads. While it is null, that check treats the
    /// host as unusable.
    /// </summary>
    public static CloudEditorPage Instance = null;
    private static System.DateTime lastUpdated = DateTime.MinValue;
    private static int pageOffset = 0;

    /// <summary>
    /// The left border is stored in the dialogBorder field, and SetLeftBorder writes that same
    /// field.
    /// </summary>
    public System.Windows.Controls.Border GetLeftBorder()
    {
        return dialogBorder;
    }

    private void SetLeftBorder(System.Windows.Controls.Border value)
    {
        dialogBorder = value;
    }

    public System.Windows.Controls.Border GetMiddleBorder()
    {
        return middleBorder;
    }

    private void SetMiddleBorder(System.Windows.Controls.Border value)
    {
        middleBorder = value;
    }

    public System.Windows.Controls.Border GetRightBorder()
    {
        return rightBorder;
    }

    private void SetRightBorder(System.Windows.Controls.Border value)
    {
        rightBorder = value;
    }

    /// <summary>
    /// True when there is no page instance, when the page has no document, or when the document
    /// reports IsBusy.
    /// </summary>
    public static bool IsHostUnset()
    {
        // The checks short-circuit in this order, so document is read only when Instance exists
        // and IsBusy is called only when document exists.
        return Instance == null
            || Instance.document == null
            || Instance.document.IsBusy();
    }

    public void ShowHost()
    {
        // The item collection is made visible only when the document is not cloaked and the
        // collection is collapsed. A cloaked document stays hidden, and a visible one is left
        // alone.
        if (!document.Cloaked
            && document.GetItemCollection().Visibility == Visibility.Collapsed)
        {
            document.GetItemCollection().Visibility = Visibility.Visible;
        }
    }

    private HyperlinkButton CreateLinkButton(
        string name,
        string imagepath,
        string text,
        string linkUri,
        Action action)
    {
        HyperlinkButton button = new HyperlinkButton();
        // Takes the ShareLink style from application resources. The cast throws if that resource
        // is missing or is not a Style.
        button.Style = (Style)Application.Current.Resources[("ShareLink")];
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.VerticalAlignment = VerticalAlignment.Center;
        button.Margin = new Thickness(5);
        button.Name = name;
        // The "_blank" target opens NavigateUri in a new browser window when a link is set.
        button.TargetName = ("_blank");
        button.Background = new SolidColorBrush(
            Color.FromArgb(255, 109, 189, 209));

        // Layout
        Grid shareLayout = new Grid();
        // The first column sizes to the 50x50 image frame, and the star column gives the rest of
        // the width to the wrapping text.
        shareLayout.ColumnDefinitions.Add(
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
        shareLayout.ColumnDefinitions.Add(
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        Border imageBorder = new Border
        {
            BorderBrush = new SolidColorBrush(Colors.White),
            BorderThickness = new Thickness(3),
            Width = 50,
            Height = 50,
            Child = new Image
            {
                Source = new BitmapImage(new Uri(imagepath, UriKind.Relative))
            }
        };

        var shareText = new TextBlock
        {
            Style = (Style)Application.Current.Resources[("ShareText")],
            Foreground = new SolidColorBrush(Colors.Black),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5),
            Text = text,
            TextWrapping = TextWrapping.Wrap,
        };
        // Moves the text into the second column so it sits beside the image instead of on top of
        // it.
        shareText.SetValue(Grid.ColumnProperty, 1);

        FrameworkExtensions.AddChildren(shareLayout, new FrameworkElement[]
           {
               imageBorder,
               shareText,
           });

        button.Content = shareLayout;

        button.Click += ((object o, RoutedEventArgs e) =>
        {
            if (action == null)
            {
                // A null action makes the button toggle the detail panel, so callers can get that
                // behaviour by passing null.
                ToggleDetailPanel();
            }
            else
            {
                action();
            }
        });

        if (linkUri != null)
        {
            // The link is set only for a non-null linkUri, and it must be absolute or the Uri
            // constructor throws. Click handlers still run alongside the navigation.
            button.NavigateUri = new Uri(linkUri, UriKind.Absolute);
        }

        return button;
    }

    private void HideOverlay(System.Action<bool, string> finish)
    {
        // Each lookup throws if no Border named MenuButtonsOverlay exists. Visibility and hit
        // testing are changed together, so the overlay is either shown and clickable or hidden and
        // not clickable.
        FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("MenuButtonsOverlay")).Visibility = Visibility.Collapsed;
        FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("MenuButtonsOverlay")).IsHitTestVisible = false;
    }

    private void ShowOverlay(System.Action<bool, string> finish)
    {
        FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("MenuButtonsOverlay")).Visibility = Visibility.Visible;
        FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("MenuButtonsOverlay")).IsHitTestVisible = true;
    }

    private void ExpandPanel(System.Action<bool, string> finish)
    {
        // The isExpanded guard makes a repeated expand do nothing to the layout. Finish is still
        // reported as successful.
        if (!isExpanded)
        {
            // Expanding hides both cloak wrappers and the share button, and strips the preview's
            // border and margin so the preview fills its space. CollapsePanel restores these exact
            // values.
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("FrontSaveCloakWrapper")).Visibility = Visibility.Collapsed;
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("BackCloakWrapper")).Visibility = Visibility.Collapsed;

            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("PreviewGrid")).BorderThickness = new Thickness(0);
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("PreviewGrid")).Margin = new Thickness(0);

            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("ShareButtonBorder")).Visibility = Visibility.Collapsed;

            // CastOrNull is used here, so a missing SaveCloak reaches ToggleOverlay as null and
            // does not throw.
            ToggleOverlay(FrameworkExtensions.CastOrNull<ContentPresenter>(RootGrid.FindName("SaveCloak")), OverlayMode.Restore);

            isExpanded = true;
        }

        if (finish != null)
        {
            finish(true, String.Empty);
        }
    }

    private void RefreshBackgroundAndComplete(System.Action<bool, string> finish)
    {
        // The background is redrawn before finish is reported, so the caller sees success only
        // after the new image is in place.
        UpdateBackgroundImage();

        if (finish != null)
        {
            finish(true, String.Empty);
        }
    }

    private void UpdateBackgroundImage()
    {
        if (backgroundImage == null)
        {
            // The image is created and added on the first call only. Later calls just swap its
            // Source. A ZIndex of -1 keeps it behind the other children, and BitmapCache lets it
            // be rendered as a cached bitmap.
            backgroundImage = FrameworkExtensions.WithProperty(
                new Image
                {
                    CacheMode = new BitmapCache()
                },
                Canvas.ZIndexProperty,
                -1);

            document.GetItemCollection().Children.Add(backgroundImage);
        }
        // The displayed image comes from the first item of CurrentImage's pair.
        backgroundImage.Source = document.CurrentImage().GetFirst().Bitmap;
        document.ClearItemCollection(document.GetItemCollection());

        // With colour inversion the bitmap background is shown and the view is refitted with
        // Reposition. Otherwise only a shown shape is seen, and the fit keeps the current position.
        if (document.IsColorInvert())
        {
            // ZoomControl may be null, so every call on it is guarded and the visibility changes
            // still apply without it.
            if (ZoomControl != null)
            {
                ZoomControl.EnableBg();
            }
            backgroundImage.Visibility = Visibility.Visible;
            FitToView();
            if (ZoomControl != null)
            {
                ZoomControl.Fit(RichZoom.FitMode.Reposition);
            }
        }
        else
        {
            if (ZoomControl != null)
            {
                ZoomControl.DisableBg();
            }
            backgroundImage.Visibility = document.IsShapeShown() ? Visibility.Visible : Visibility.Collapsed;
            if (ZoomControl != null)
            {
                ZoomControl.Fit(RichZoom.FitMode.Keep);
            }
        }
    }

    private void CollapsePanel(System.Action<bool, string> finish)
    {
        if (isExpanded)
        {
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("FrontSaveCloakWrapper")).Visibility = Visibility.Visible;
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("BackCloakWrapper")).Visibility = Visibility.Visible;

            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("PreviewGrid")).BorderThickness = new Thickness(1);
            // The margin of -1 on the left lets the preview's 1-pixel border overlap its
            // neighbour's edge. The other margins are 10.
            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("PreviewGrid")).Margin = new Thickness(-1, 10, 10, 10);

            FrameworkExtensions.CastOrThrow<Border>(RootGrid.FindName("ShareButtonBorder")).Visibility = Visibility.Visible;

            ToggleOverlay(FrameworkExtensions.CastOrNull<ContentPresenter>(RootGrid.FindName("SaveCloak")), OverlayMode.Restore);

            isExpanded = false;
        }

        if (finish != null)
        {
            finish(true, String.Empty);
        }
    }

    private void RunNavigationStack(System.Collections.Generic.Stack<Pair2<string, string>> actions, System.Action<bool, string> finish)
    {
        // The restorer keeps the stack, the final finish and this page. It is created before the
        // emptiness check, so an empty or null stack throws a plain Exception after it is built.
        var restorer = new HistoryRestorer();
        restorer.PendingItems = actions;
        restorer.OnComplete = finish;
        restorer.Page = this;

        if (actions == null || actions.Count == 0)
        {
            throw new Exception();
        }

        // Pop takes the top pair, which ParseNavigationPath arranges to be the first command in
        // the script. Only the name is trimmed; the argument is passed as given.
        var action = actions.Pop();
        var name = action.GetFirst().Trim();
        var arg = action.GetSecond();

        if (actions.Count == 0)
        {
            // When no commands remain, the caller's finish goes straight to the command. Otherwise
            // the restorer's OnCompleted is passed in, with the rest of the stack and the final
            // finish.
            DispatchCommand(name, arg, finish);
        }
        else
        {
            DispatchCommand(name, arg, restorer.OnCompleted);
        }
    }

    private Stack<Pair2<string, string>> ParseNavigationPath(string encodedScript)
    {
        int start, end;
        start = 0;
        var entries = new List<string>();
        var separator = ";";

        // Splits on ";" by hand and keeps empty pieces, so "a;;b" yields "a", "", "b". A null
        // script throws on IndexOf.
        while ((end = encodedScript.IndexOf(separator, start)) != -1)
        {
            string entry = encodedScript.Substring(start, end - start);
            entries.Add(entry);
            start = end + separator.Length;
        }

        // The text after the last separator is always added, so a script with no ";" gives one
        // entry.
        entries.Add(encodedScript.Substring(start));

        string curStr = null;
        var pairs = new List<Pair2<string, string>>();
        foreach (var str in entries)
        {
            if (curStr == null)
            {
                curStr = str;
            }
            else
            {
                // Entries are paired in order as name then argument. For example, "Zoom;2;Pan"
                // gives (Zoom, 2) and leaves "Pan" unpaired.
                pairs.Add(new Pair2<string, string>(curStr, str));
                curStr = null;
            }
        }

        if (curStr != null)
        {
            // A leftover odd entry becomes ("Exception", entry). An empty script also ends here,
            // as ("Exception", "").
            pairs.Add(new Pair2<string, string>("Exception", curStr));
        }

        var pairStack = new Stack<Pair2<string, string>>();
        // The list is reversed before pushing, so the first pair ends on top and pops first. The
        // pairs [A, B] push as B then A.
        pairs.Reverse();
        foreach (var pair in pairs)
        {
            pairStack.Push(pair);
        }
        return pairStack;
    }

    public void NavigateWithScript(string encodedScript, string encodedFile, string encodedImage, ScriptObject jscb)
    {
        // The JavaScript callback and the encoded image are wrapped together so finish can call
        // back into the page script with that image as its argument.
        var callback = new ScriptCallback();
        callback.callbackArgument = encodedImage;
        callback.Callback = jscb;
        Action<bool, string> finish = callback.InvokeCallback;
        // The whole script string goes to DispatchCommand as one name, with the file as its
        // argument. It is not split into pairs here.
        DispatchCommand(encodedScript, encodedFile, finish);
    }

}
