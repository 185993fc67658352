/*
 * Tests how observable settings drive and follow the controls bound to them: a slider and a
 * formatted label on an integer setting, a text box on a string option, the modified flag measured
 * against the committed value, and a choice limited to a list. Tests that touch a text box run the
 * dispatcher before asserting, so that queued updates reach the setting or the box.
 */
using System;
using Xunit;

public class SettingsControlsTests
{
    [Fact]
    public void SliderAndLabelFollowANumericSetting()
    {
        var setting = new NumericSource<int>(5, 0, 10);
        var slider = new SliderControl<int>(setting, 1, 100).GetSlider();
        var label = new FormattedLabel<int>(setting, new FormattedLabel<int>.LabelFormatter<int>(v => v + " px")).GetLabel();
        Assert.Equal(5d, slider.Value);
        Assert.Equal("5 px", label.Text);

        // Moving the slider to 7.6 makes the integer setting round it to 8. The slider is then set
        // back to 8, and the label is formatted again from the setting.
        slider.Value = 7.6;
        Assert.Equal(8, setting.GetValue());
        Assert.Equal(8d, slider.Value);
        Assert.Equal("8 px", label.Text);
        Assert.True(setting.IsModified());
    }

    [Fact]
    public void TextTypedIntoAnOptionsBoxIsItsValueAndResetShowsTheCommittedValueAgain()
    {
        var document = new CloudWorkspace(new System.Windows.Controls.Grid(), new CloudSize("1:1", 700, 700), 1);
        var box = new BoundTextBox(document.FrequencyModifier, 100).GetTextBox();
        box.Text = "moss:9";
        // Runs the queued dispatcher work so that the typed text reaches the option.
        System.Windows.Deployment.Current.Dispatcher.Run();
        Assert.Equal("moss:9", document.FrequencyModifier.GetValue());
        Assert.Equal("moss:9", box.Text);
        // Reset with false returns the option to its committed value, here the empty string it
        // started with, and the bound box must show that value too.
        document.ResetOptions(false);
        System.Windows.Deployment.Current.Dispatcher.Run();
        Assert.Equal(string.Empty, box.Text);
        Assert.Equal(string.Empty, document.FrequencyModifier.GetValue());
    }

    // As script command A7 sets and commits FrequencyModifier while the page's box is bound to it.
    [Fact]
    public void SettingSetWhileItsBoxIsBoundKeepsItsValue()
    {
        var setting = new ObservableValue<string>(string.Empty);
        new BoundTextBox(setting, 100).GetTextBox();
        setting.SetValue("fern:7");
        setting.Commit();
        System.Windows.Deployment.Current.Dispatcher.Run();
        Assert.Equal("fern:7", setting.GetValue());
    }

    [Fact]
    public void ModifiedFlagFollowsTheCommittedValueAndNotifiesOnlyOnFlips()
    {
        var setting = new ObservableValue<int>(1);
        int flips = 0;
        setting.Subscribe(o => flips++);
        setting.SetValue(2);
        setting.SetValue(3);
        // Setting 1, the committed value, flips the modified flag off again. The step from 2 to 3
        // leaves it on and raises nothing, so there are two notifications in all.
        setting.SetValue(1);
        Assert.Equal(2, flips);
        setting.SetValue(4);
        setting.Commit();
        Assert.False(setting.IsModified());
        setting.Reset();
        Assert.True(setting.IsModified());
        Assert.Equal(4, setting.CommittedValue());
    }

    sealed class IntConverter : ObservableChoice<int>.IChoiceConverter
    {
        public bool TryParse(string text, out int value) { return int.TryParse(text, out value); }
        public int Parse(string text) { return int.Parse(text); }
        public string Format(int value) { return value.ToString(); }
    }

    [Fact]
    public void ChoiceRefusesValuesOutsideItsList()
    {
        var choice = new ObservableChoice<int>(1, new[] { 1, 2 }, new IntConverter());
        choice.SetFromString("2");
        Assert.Equal("2", choice.FormatValue());
        // 3 is not in the list of 1 and 2, whether it is set directly or parsed from text. The
        // refused attempts leave the value at 2.
        Assert.Throws<Exception>(() => choice.SetChoice(3));
        Assert.Throws<Exception>(() => choice.SetFromString("3"));
        Assert.Equal(2, choice.GetValue());
    }
}
