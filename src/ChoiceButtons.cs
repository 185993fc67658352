using System;
using System.Windows;
using System.Windows.Controls;
using Galtevik;

/// <summary>
/// Row of buttons whose Tag strings are parsed to choices; the selected button is the only one
/// shown with a border.
/// </summary>
public sealed class ChoiceButtons<T> where T : IComparable
{
    private ObservableChoice<T> v;
    private StackPanel panel;

    public ObservableChoice<T> GetSelector()
    {
        return v;
    }

    private void SetSelector(ObservableChoice<T> value)
    {
        v = value;
    }

    public StackPanel GetPanel()
    {
        return panel;
    }

    private void SetPanel(StackPanel value)
    {
        panel = value;
    }

    private void Update(string key)
    {
        T val = GetSelector().Converter().Parse(key);
        foreach (UIElement child in GetPanel().Children)
        {
            Button btn = FrameworkExtensions.CastOrThrow<Button>(child);
            // Buttons match by parsed value via CompareTo, not by string, so differently formatted
            // tags for the same value still match.
            bool selected = GetSelector().Converter().Parse(FrameworkExtensions.CastOrThrow<string>(btn.Tag)).CompareTo(val) == 0;
            btn.BorderThickness = new Thickness(selected ? 1 : 0);
        }
        // The border state is updated before the choice is set, so observers see the panel already
        // refreshed.
        GetSelector().SetChoice(val);
    }

    private void OnClick(object sender, RoutedEventArgs e)
    {
        Update(FrameworkExtensions.CastOrThrow<string>(FrameworkExtensions.CastOrThrow<Button>(sender).Tag));
    }

    private void Update(object o)
    {
        Update(GetSelector().FormatValue());
    }
}
