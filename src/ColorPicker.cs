using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// A colour field: hue runs from left to right and brightness from the top (full) to the bottom
/// (black). A click picks the colour under the pointer and ColorSelected reports it.
/// </summary>
public sealed class ColorPicker : Control {
    public event Action<Color> ColorSelected;

    public ColorPicker() {
        MouseLeftButtonUp += (sender, e) => {
            Point p = e.GetPosition(this);
            Pick(p.X / ActualWidth, p.Y / ActualHeight);
        };
    }

    /// <summary>
    /// Selects the colour at the relative position (0..1 across, 0..1 down).
    /// </summary>
    private void Pick(double x, double y) {
        double hue = 6 * Math.Max(0, Math.Min(x, 1));
        double value = 255 * (1 - Math.Max(0, Math.Min(y, 1)));
        double rise = value * (1 - Math.Abs(hue % 2 - 1));
        int sector = Math.Min((int)hue, 5);
        double[] rgb = sector == 0 ? new[] { value, rise, 0 } : sector == 1 ? new[] { rise, value, 0 } : sector == 2 ? new[] { 0, value, rise }
            : sector == 3 ? new[] { 0, rise, value } : sector == 4 ? new[] { rise, 0, value } : new[] { value, 0, rise };
        Color color = Color.FromArgb(255, (byte)Math.Round(rgb[0]), (byte)Math.Round(rgb[1]), (byte)Math.Round(rgb[2]));
        if (ColorSelected != null) ColorSelected(color);
    }
}
