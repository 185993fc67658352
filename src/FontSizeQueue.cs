/*
 * Runs font-size fitting for text elements one request at a time on the UI thread, through a
 * shared singleton. Enqueue adds a request and, only when no run is active, sets _isRunning and
 * schedules ProcessNext. ProcessNext handles one request, then either reschedules itself or clears
 * the flag once the queue is empty, so at most one callback chain is pending.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

public sealed class FontSizeQueue 
{
	private Queue<FontSizeRequest> _queue = new Queue<FontSizeRequest>();
    
    public FontSizeQueue() { }
    
    private static FontSizeQueue _singleton = new FontSizeQueue();
    
    public static FontSizeQueue GetInstance()
    {
        return _singleton;
    }
    
	private bool _isRunning;
	
	public void Enqueue(FrameworkElement element, VisualKit.FontSettings settings, double desiredHeight) 
	{
		_queue.Enqueue(new FontSizeRequest{Element = element, Formatter = settings, TargetHeight = desiredHeight});
        if (_isRunning == false)
        {
            _isRunning = true;
            ClientHelpers.BeginOnUiThread(ProcessNext);
        }
	}

	private void ProcessNext() 
	{
        // Reached only through the chain that Enqueue starts; if the flag is not set it throws.
        if (_isRunning == false) throw new Exception();
        if (_queue.Count != 0)
        {
            FontSizeRequest param = _queue.Dequeue();
            // The queued element must be a TextBlock; any other type throws here.
            TextBlock child = param.Element.CastOrThrow<TextBlock>();

            param.Formatter.ApplyTo(child);
            
            child.Measure(new Size(double.MaxValue, double.MaxValue));
            child.Arrange(new Rect());
            
            child.FontSize = param.TargetHeight / child.ActualHeight;
        }
        if (_queue.Count == 0)
        {
            _isRunning = false;
            return;
        }
        else
        {
            ClientHelpers.BeginOnUiThread(ProcessNext);
        }
	}

    internal struct FontSizeRequest
    {
        internal FrameworkElement Element;
        internal VisualKit.FontSettings Formatter;
        internal double TargetHeight;
    }
}
