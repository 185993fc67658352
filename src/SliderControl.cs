/*
 * Binds a Slider both ways to a numeric source. The source's minimum, maximum and initial value
 * set the range and the start position, slider moves are converted to T and stored, and source
 * changes move the slider. Both directions use the en-US culture, so the results do not depend on
 * the user's locale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

public sealed class SliderControl<T> where T : IComparable, IConvertible
{
    private IFormatProvider formatProvider;
    private Slider sld;

    public SliderControl(NumericSource<T> v, double largeChange, int width)
    {
        formatProvider = new CultureInfo("en-US");
        Slider slider = new Slider
        {
            LargeChange = largeChange,
            Minimum = v.Minimum().ToDouble(formatProvider),
            Maximum = v.Maximum().ToDouble(formatProvider),
            Value = v.InitialValue().ToDouble(formatProvider),
            Width = width,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 5, 10, 5)
        };

        SetSlider(slider);

        GetSlider().ValueChanged += new RoutedPropertyChangedEventHandler<double>((object sender, RoutedPropertyChangedEventArgs<double> e) =>
            {
                // For an integer T the double is rounded to nearest with ties to even, so 2.5
                // gives 2.
                v.SetValue((T)Convert.ChangeType(GetSlider().Value, typeof(T), formatProvider));
            });

        v.AddValueChanged(new Action<object>((object sender) =>
        {
            GetSlider().Value = v.GetValue().ToDouble(formatProvider);
        }));
    }

    public Slider GetSlider()
    {
        return sld;
    }

    private void SetSlider(Slider value)
    {
        sld = value;
    }
}
