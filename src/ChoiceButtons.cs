/*
 * Shows an observable choice as a horizontal row of buttons, one for each choice, each labelled
 * and tagged with the choice's formatted text. Clicks and change notifications both end in
 * Update(string), which parses the key, sets a border of 1 on the matching button and 0 on the
 * rest, and then writes the parsed value back with SetChoice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galtevik;

public sealed class ChoiceButtons<T> where T : IComparable
{
    private ObservableChoice<T> selector;
    private StackPanel panel;

    /// <summary>
    /// One button a choice, tagged with the choice's text; a click selects it, and a change of the
    /// choice from elsewhere moves the border.
    /// </summary>
    public ChoiceButtons(ObservableChoice<T> v)
    {
        SetSelector(v);
        SetPanel(new StackPanel { Orientation = Orientation.Horizontal });
        foreach (T choice in v.Choices())
        {
            string key = v.Converter().Format(choice);
            Button btn = new Button { Content = key, Tag = key, Margin = new Thickness(2) };
            btn.Click += OnClick;
            GetPanel().Children.Add(btn);
        }
        v.AddValueChanged(new Action<object>(Update));
        Update(v.FormatValue());
    }

    public ObservableChoice<T> GetSelector()
    {
        return selector;
    }

    private void SetSelector(ObservableChoice<T> value)
    {
        selector = value;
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
            // The tag is parsed back and compared with CompareTo, so matching is by value rather
            // than by text: two labels that parse to equal values would both get a border.
            bool selected = GetSelector().Converter().Parse(FrameworkExtensions.CastOrThrow<string>(btn.Tag)).CompareTo(val) == 0;
            btn.BorderThickness = new Thickness(selected ? 1 : 0);
        }
        GetSelector().SetChoice(val);
    }

    private void OnClick(object sender, RoutedEventArgs e)
    {
        Update(FrameworkExtensions.CastOrThrow<string>(FrameworkExtensions.CastOrThrow<Button>(sender).Tag));
    }

    /// <summary>
    /// The sender is ignored; the selector's own formatted value is read again and goes through the
    /// same path as a click.
    /// </summary>
    private void Update(object o)
    {
        Update(GetSelector().FormatValue());
    }
}
