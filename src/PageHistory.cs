/*
 * Keeps one shared history of PageView snapshots, created on first use by Instance. Open records a
 * new snapshot, and GoBack and GoForward move between the recorded ones. The top of forwardStack
 * is always the current view and backStack holds the older ones. Views lists every snapshot ever
 * opened, while the two stacks hold only the ones still reachable.
 */
using System.Collections.Generic;

public sealed class PageHistory
{
    private static PageHistory instance;
    private Stack<PageView> backStack = new Stack<PageView>();
    private Stack<PageView> forwardStack = new Stack<PageView>();
    public List<PageView> Views = new List<PageView>();

    public static int DefaultSize()
    {
        // Edge length in pixels of the square box that PageView fits its thumbnails into.
        return 150;
    }

    public static PageHistory Instance()
    {
        if (instance == null)
        {
            instance = new PageHistory();
        }
        return instance;
    }

    public void Open(IViewActions actions)
    {
        if (!actions.Validate())
        {
            return;
        }
        PageView item = new PageView(actions);
        this.Views.Add(item);
        // Example: after opening A then B, backStack holds A and forwardStack holds B. Opening C
        // then moves B back and drops any forward entries.
        if (this.forwardStack.Count > 0)
        {
            PageView view = this.forwardStack.Pop();
            this.backStack.Push(view);
        }
        this.forwardStack.Clear();
        this.forwardStack.Push(item);
    }

    public bool CanGoBack()
    {
        return (this.backStack.Count > 0);
    }

    public bool CanGoForward()
    {
        // More than one is needed because the top entry is the current view itself.
        return (this.forwardStack.Count > 1);
    }

    public PageView GoBack()
    {
        if (!this.CanGoBack())
        {
            return null;
        }
        PageView view = this.backStack.Pop();
        this.forwardStack.Push(view);
        return view;
    }

    public PageView Current()
    {
        if (this.forwardStack.Count == 0)
        {
            return null;
        }
        return this.forwardStack.Peek();
    }

    public PageView GoForward()
    {
        if (!this.CanGoForward())
        {
            return null;
        }
        PageView view = this.forwardStack.Pop();
        this.backStack.Push(view);
        return this.forwardStack.Peek();
    }
}
