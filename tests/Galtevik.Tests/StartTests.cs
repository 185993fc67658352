using System;
using Xunit;

// The program and the stand-in keep state in statics (the application, the page instance, the
// document), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void HostStartsTheAppBuildsMainPageFromItsXamlAndStopsAtTheFirstHiddenLink()
    {
        var app = new Galtevik.App();
        app.RaiseStartup();
        var page = Assert.IsType<Galtevik.MainPage>(app.RootVisual);

        // CloudEditorPage's constructor needs an absolute link that a hidden string names
        // (CloudEditorPage.2.cs:94 through MainPage.xaml.cs:143); the instance is set before it.
        Assert.Throws<UriFormatException>(() => page.RaiseLoaded());
        Assert.NotNull(CloudEditorPage.Instance);
    }
}
