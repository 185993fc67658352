using System;
using System.ComponentModel;
using System.Windows.Controls;

/// <summary>
/// Runs work on a background worker. When it ends, on the UI thread, the progress bar (if one was
/// given) is filled and the finish callback learns whether the work ran without an error.
/// </summary>
public sealed class BackgroundTask {
    /// <summary>
    /// The progress bar that shows this task.
    /// </summary>
    public ProgressBar ProgressBar;

    private readonly BackgroundWorker worker = new BackgroundWorker();

    public BackgroundTask(string name, Action<BackgroundTask, DoWorkEventArgs> work, Action<BackgroundTask, bool> finished, bool start) {
        worker.DoWork += (sender, e) => work(this, e);
        // Started from the UI thread, the worker raises RunWorkerCompleted there.
        worker.RunWorkerCompleted += (sender, e) => {
            if (ProgressBar != null) ProgressBar.Value = ProgressBar.Maximum;
            if (finished != null) finished(this, e.Error == null && !e.Cancelled);
        };
        if (start) worker.RunWorkerAsync();
    }
}
