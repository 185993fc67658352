using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Two-way binding between a TextBox and an observable string.
/// </summary>
public sealed class BoundTextBox
{
    private TextBox txtBox;

    public BoundTextBox(ObservableValue<string> v, int width)
    {
        TextBox textBox = new TextBox
        {
            Style = (Style)Application.Current.Resources[Localization.GetString("TextBoxStyleName")],
            VerticalAlignment = VerticalAlignment.Center,
            Width = width,
            // this is useful when giving defaults for variables. without being able to update the UI with the current defaults, odd behavior occurs.
            Text = v.CommittedValue()
        };

        SetTextBox(textBox);

        GetTextBox().TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                v.SetValue(GetTextBox().Text);
            };

        v.AddValueChanged(new Action<object>((object sender) =>
        {
            GetTextBox().Text = v.GetValue();
        }));
    }

    public TextBox GetTextBox()
    {
        return txtBox;
    }

    private void SetTextBox(TextBox value)
    {
        txtBox = value;
    }
}
