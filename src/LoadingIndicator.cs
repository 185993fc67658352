/*
 * Builds a small half-transparent marker, left-aligned and vertically centred, made of one red box
 * with white 10-point text from the string table.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public sealed class LoadingIndicator : StackPanel
{
    private FrameworkElement processingGrid;

    public LoadingIndicator()
    {
        HorizontalAlignment = HorizontalAlignment.Left;
        Opacity = 0.5;
        VerticalAlignment = VerticalAlignment.Center;
        // The single child is a red bordered label with 2-unit padding around white text.
        FrameworkExtensions.AddChildren<LoadingIndicator>(this, new FrameworkElement[]
        {
            new Border()
            {
                Padding = new Thickness(2.0),
                Background = new SolidColorBrush(Colors.Red),
                Child = new TextBlock()
                {
                    Foreground = new SolidColorBrush(Colors.White),
                    Text = StringTable.Get(-1126963396),
                    FontFamily = new FontFamily(StringTable.Get(-1127020308)),
                    FontSize = 10.0,
                    Padding = new Thickness(2, 0, 2, 0)
                }
            }
        });
    }
}
