/*
 * Shows a hidden red hint that becomes visible while any watched variable reports itself modified.
 * Each variable keeps its last known flag beside it. A notification refreshes the sender's flag
 * and then rescans all flags to set the opacity to 1 or 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public sealed class ToggleStatus
{
    private Pair2<ISubscribable, bool>[] variables;
    private TextBlock txtBlk;

    public TextBlock GetStatusLabel()
    {
        return txtBlk;
    }

    private void SetStatusLabel(TextBlock value)
    {
        txtBlk = value;
    }

    public ToggleStatus(params ISubscribable[] variables)
    {
        // At least one variable is required.
        if (variables == null || variables.Length == 0) throw new Exception();

        this.variables = new Pair2<ISubscribable, bool>[variables.Length];
        for (int i = 0; i < variables.Length; i++)
        {
            variables[i].Subscribe(new Action<object>(Update));
            this.variables[i] = new Pair2<ISubscribable, bool>(variables[i], false);
        }

        TextBlock txtBlock = new TextBlock
        {
            Margin = new Thickness(-10, 5, -10, 5),
            Foreground = new SolidColorBrush(Colors.Red),
            Text = Localization.GetString("SmartComboUITooltip"),
            FontSize = 16,
            Opacity = 0
        };

        SetStatusLabel(txtBlock);
    }

    private void Update(object o)
    {
        // The match below is by reference, so the sender must be the subscribed object itself.
        // Flags start false, so the label stays hidden until some variable notifies.
        bool modified = FrameworkExtensions.CastOrThrow<ISubscribable>(o).IsModified();
        bool anyModified = false;
        for (int i = 0; i < variables.Length; i++)
        {
            if (variables[i].GetFirst() == o)
            {
                variables[i].SetSecond(modified);
            }
            if (variables[i].GetSecond())
            {
                anyModified = true;
            }
        }

        GetStatusLabel().Opacity = anyModified ? 1 : 0;
    }
}
