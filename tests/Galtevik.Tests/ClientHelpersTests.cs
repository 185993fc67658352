/*
 * Exercises ClientHelpers: hashes chained through a seed, JSON string escaping cross-checked with
 * System.Text.Json, init parameters merged with the page query string, bitmask dilation,
 * angle-name parsing and the hand-off between a BackgroundTask's worker thread and the UI thread.
 * The init-params test writes to the process-wide Host and HtmlPage document, so those values
 * remain for other tests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using Xunit;

public class ClientHelpersTests
{
    [Fact]
    public void HashesAreFnv1aWithAFinalMixAndChainThroughTheirSeed()
    {
        uint bytes = ClientHelpers.ComputeHashBytes(Encoding.ASCII.GetBytes("ab"), null);
        Assert.Equal(ClientHelpers.ComputeHashText("ab", null), bytes);
        Assert.NotEqual(bytes, ClientHelpers.ComputeHashText("ba", null));
        // 2166136261 is the FNV-1a 32-bit offset basis, so a null seed is the same as starting
        // from it.
        Assert.Equal(ClientHelpers.ComputeHashText("b", 2166136261u), ClientHelpers.ComputeHashText("b", null));
        Assert.NotEqual(ClientHelpers.ComputeHashText("b", ClientHelpers.ComputeHashText("a", null)), ClientHelpers.ComputeHashText("b", null));
        // Empty text hashes to 1493338014 rather than the basis itself, showing the final mix runs
        // even when no byte is hashed.
        Assert.Equal(1493338014u, ClientHelpers.ComputeHashText(string.Empty, null));
    }

    [Theory]
    [InlineData(null, "\"\"")]
    [InlineData("a\"b\\c>", "\"a\\\"b\\\\c\\u003E\"")]
    [InlineData("\b\t\n\f\r", "\"\\b\\t\\n\\f\\r\"")]
    [InlineData("\u0001x", "\"\\u0001x\"")]
    public void JsonStringsEscapeQuotesControlsAndClosingBrackets(string text, string json)
    {
        Assert.Equal(json, ClientHelpers.ToJsonString(text));
        // Each expected JSON text must parse back to the input; null comes back as the empty
        // string.
        Assert.Equal(text ?? string.Empty, System.Text.Json.JsonSerializer.Deserialize<string>(json));
    }

    [Fact]
    public void InitParamsWinOverTheQueryString()
    {
        Application.Current.Host.InitParams = new Dictionary<string, string> { { "a", "init" } };
        HtmlPage.Document.DocumentUri = new Uri("http://localhost/page.html?a=query&b=2");
        Dictionary<string, string> merged = ClientHelpers.MergeInitParams();
        Assert.Equal("init", merged["a"]);
        Assert.Equal("2", merged["b"]);
    }

    [Fact]
    public void DilationMarksEveryCellWithinReachOfASetCell()
    {
        int[] mask = new int[5 * 5];
        // Index 12 is x 2, y 2 in a 5-wide grid. A reach of 1 in each direction turns the 3x3
        // block around it, the cell included, into -1 and leaves the rest 0.
        mask[12] = 1;
        ClientHelpers.DilateBitmask(mask, 5, 5, 1, 1);
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < 5; x++)
                Assert.Equal(Math.Abs(x - 2) <= 1 && Math.Abs(y - 2) <= 1 ? -1 : 0, mask[y * 5 + x]);
    }

    [Theory]
    [InlineData("Horizontal", Galtevik.AngleType.Horizontal)]
    [InlineData("0", Galtevik.AngleType.Orthogonal)]
    [InlineData("sideways", Galtevik.AngleType.Random)]
    public void AngleNamesComeFromTheLocalizedLabels(string text, Galtevik.AngleType angle)
    {
        Assert.Equal(angle, ClientHelpers.ParseAngleType(text));
    }

    // A background task started on the UI thread, as a page handler starts it; the test's thread
    // runs the queue, so it is the UI thread.
    [Fact]
    public void BackgroundWorkHandsItsStepToTheUiThreadAndTheRunEndsWithTheTaskFinished()
    {
        Thread worker = null, handed = null, finished = null;
        Deployment.Current.Dispatcher.BeginInvoke(() => new BackgroundTask("fetch", (task, e) =>
        {
            worker = Thread.CurrentThread;
            ClientHelpers.InvokeOnUiThreadAndWait(() => handed = Thread.CurrentThread);
        }, (task, ok) => { if (ok) finished = Thread.CurrentThread; }, true));
        // Run processes the queue on this thread, so the queued constructor, the step handed over
        // from the worker and the finish callback must all run here.
        Deployment.Current.Dispatcher.Run();
        Assert.NotSame(Thread.CurrentThread, worker);
        Assert.Same(Thread.CurrentThread, handed);
        Assert.Same(Thread.CurrentThread, finished);
    }
}
