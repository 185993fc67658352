/*
 * Shows a numeric source as text. The formatter renders the initial value at construction and
 * renders again on each change the source reports. The label is display-only, and nothing flows
 * back to the source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public sealed class FormattedLabel<T> where T : IComparable
{
    private LabelFormatter<T> formatter;
    private TextBlock txtBlk;

    public FormattedLabel(NumericSource<T> v, LabelFormatter<T> formatter)
    {
        this.formatter = formatter;

        TextBlock txtBlock = new TextBlock
        {
            Text = this.formatter(v.InitialValue()),
            Margin = new Thickness(10, 5, 10, 5)
        };

        SetLabel(txtBlock);

        v.AddValueChanged(new Action<object>((object sender) =>
        {
            GetLabel().Text = this.formatter(v.GetValue());
        }));
    }

    public TextBlock GetLabel()
    {
        return txtBlk;
    }

    private void SetLabel(TextBlock value)
    {
        txtBlk = value;
    }

    public delegate string LabelFormatter<T1>(T1 value);
}
