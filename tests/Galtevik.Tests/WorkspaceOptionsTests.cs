/*
 * Checks a new document's options in the way the page binds and uses them. The tests cover choice
 * buttons and the modified star following the Numbers option, the settings text and ApplySettings,
 * resetting to committed or initial values, and switching the document off. Each test builds its
 * own 700 by 700 document on a detached Grid, so no page is needed.
 */
using System.Linq;
using System.Windows.Controls;
using Xunit;

public class WorkspaceOptionsTests
{
    static CloudWorkspace NewDocument()
    {
        // As CloudEditorPage.Constructor.cs:479 creates it.
        return new CloudWorkspace(new Grid(), new CloudSize("1:1", 700, 700), 1);
    }

    [Fact]
    public void ChoiceButtonsAndTheirStarFollowAnOptionAsThePageBindsThem()
    {
        CloudWorkspace document = NewDocument();
        // The panel's buttons are tagged with the converter's text for each choice, and the test
        // finds the button for true by that tag.
        StackPanel panel = new ChoiceButtons<bool>(document.Numbers).GetPanel();
        // The star's opacity shows whether the watched option differs from its committed value: 0
        // when it matches and 1 when it is modified.
        TextBlock star = new ToggleStatus(new ISubscribable[] { document.Numbers }).GetStatusLabel();
        Button on = panel.Children.Cast<Button>().Single(b => b.Tag.Equals(document.Numbers.Converter().Format(true)));
        Assert.Equal(0, star.Opacity);

        on.OnClick();
        Assert.True(document.Numbers.GetValue());
        // The chosen button is marked with a border of 1. It drops to 0 once the value moves away
        // from that choice, even through SetValue rather than a click.
        Assert.Equal(1, on.BorderThickness.Left);
        Assert.Equal(1, star.Opacity);

        // Commit makes the current value the baseline, so the star hides again.
        document.Numbers.Commit();
        Assert.Equal(0, star.Opacity);
        document.Numbers.SetValue(false);
        Assert.Equal(0, on.BorderThickness.Left);
    }

    [Fact]
    public void SettingsTextNamesEachOptionAndApplyingSetsAndCommitsThem()
    {
        CloudWorkspace document = NewDocument();
        // The settings text writes an option as Name=value followed by a semicolon, and Emphasis
        // starts at 100.
        Assert.Contains("Emphasis=100;", document.GetSettings());
        // Values arrive as strings and are parsed by each option's converter. Applied options are
        // also committed, which is why Emphasis is not reported as modified afterwards.
        document.ApplySettings(new System.Collections.Generic.Dictionary<string, object> { { "Emphasis", "120" }, { "Numbers", document.Numbers.Converter().Format(true) } }, null);
        Assert.Equal(120, document.Emphasis.GetValue());
        Assert.True(document.Numbers.GetValue());
        Assert.False(document.Emphasis.IsModified());
        // Text that the converter cannot parse makes ApplySettings throw a FormatException.
        Assert.Throws<System.FormatException>(() => document.ApplySettings(new System.Collections.Generic.Dictionary<string, object> { { "Emphasis", "lots" } }, null));
    }

    // The options menu's Reset (SetOptionsState(false)) and EnableOptions (SetOptionsState(true)).
    [Fact]
    public void ResetPutsEveryOptionBackToItsCommittedValueAndEnableToItsInitialOne()
    {
        CloudWorkspace document = NewDocument();
        document.Emphasis.SetValue(120);
        document.Numbers.SetValue(true);
        document.Emphasis.Commit();
        document.Numbers.Commit();
        document.Emphasis.SetValue(150);
        document.FrequencyModifier.SetValue("fern");
        // Reset with false restores the committed values. Emphasis falls back from 150 to 120,
        // Numbers stays true, and FrequencyModifier returns to empty.
        document.ResetOptions(false);
        Assert.Equal(120, document.Emphasis.GetValue());
        Assert.True(document.Numbers.GetValue());
        Assert.Equal(string.Empty, document.FrequencyModifier.GetValue());
        // Reset with true returns the options to their initial values, Emphasis 100 and Numbers
        // false, even though 120 and true were committed.
        document.ResetOptions(true);
        Assert.Equal(100, document.Emphasis.GetValue());
        Assert.False(document.Numbers.GetValue());
    }

    // Script command A37 switches the document off; the busy flag, which drops script commands,
    // stays clear so that the "on" word still gets through.
    [Fact]
    public void SwitchedOffDocumentIsNotBusy()
    {
        CloudWorkspace document = NewDocument();
        // The stop flag is static on CloudWorkspace, so the test switches the document back on at
        // the end to keep the flag from carrying into later tests.
        document.SetEnabled(false);
        Assert.True(CloudWorkspace.IsForceActionsStopped());
        Assert.False(document.IsBusy());
        document.SetEnabled(true);
        Assert.False(CloudWorkspace.IsForceActionsStopped());
    }
}
