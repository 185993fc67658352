using System;
using System.Windows.Controls;
using Xunit;

// The program and the stand-in keep state in statics (the application, the page instance, the
// document), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests : IDisposable
{
    // The next test starts its own page.
    public void Dispose() { CloudEditorPage.Instance = null; }

    [Fact]
    public void HostStartsTheAppBuildsMainPageFromItsXamlAndStopsAtTheFirstHiddenLink()
    {
        var app = new Galtevik.App();
        app.RaiseStartup();
        var page = Assert.IsType<Galtevik.MainPage>(app.RootVisual);

        // CloudEditorPage's constructor needs an absolute link that a hidden string names
        // (CloudEditorPage.Constructor.cs:94 through CloudEditorPage.Panels.cs:143); the instance is set before it.
        Assert.Throws<UriFormatException>(() => page.RaiseLoaded());
        Assert.NotNull(CloudEditorPage.Instance);
    }

    // The page sets its message log before the hidden link stops it. The log starts empty, and
    // ShowMessage scrolls the ScrollViewer that holds it.
    [Fact]
    public void NoticeAndErrorAreLoggedInMainMessageOneAfterTheOther()
    {
        var app = new Galtevik.App();
        app.RaiseStartup();
        Assert.Throws<UriFormatException>(() => ((Galtevik.MainPage)app.RootVisual).RaiseLoaded());
        CloudEditorPage.Instance.ShowNotice("first");
        CloudEditorPage.Instance.ShowMessage("second", true);
        Assert.Matches("first[^\n]*\n[^\n]*second", ((TextBlock)CloudEditorPage.Instance.RootGrid.FindName("MainMessage")).Text);
    }
}
