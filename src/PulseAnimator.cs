using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

/// <summary>
/// The highlight pulse of a word: its overlay grows from one scale to another when played forward
/// and shrinks back when played in reverse, turned by the word's rotation about its centre.
/// </summary>
public sealed class PulseAnimator
{
	private readonly CompositeTransform transform;
	private readonly Storyboard story = new Storyboard();
	private readonly DoubleAnimation growX = new DoubleAnimation();
	private readonly DoubleAnimation growY = new DoubleAnimation();
	private readonly double from;
	private readonly double to;
	private Action completed;

	public PulseAnimator(Grid overlay, FrameworkElement text, Border box, double from, double to, int rotation)
	{
		this.from = from;
		this.to = to;
		this.transform = new CompositeTransform { ScaleX = from, ScaleY = from, Rotation = rotation };
		overlay.RenderTransform = this.transform;
		this.Add(this.growX, CompositeTransform.ScaleXProperty);
		this.Add(this.growY, CompositeTransform.ScaleYProperty);
		this.story.Completed += new EventHandler(this.OnCompleted);
	}

	private void Add(DoubleAnimation animation, DependencyProperty property)
	{
		animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
		Storyboard.SetTarget(animation, this.transform);
		Storyboard.SetTargetProperty(animation, new PropertyPath(property));
		this.story.Children.Add(animation);
	}

	/// <summary>Grows (forward) or shrinks the overlay; completed, when given, runs at the end.</summary>
	public void Play(bool forward, Action completed)
	{
		this.story.Stop();
		this.growX.From = this.growY.From = forward ? this.from : this.to;
		this.growX.To = this.growY.To = forward ? this.to : this.from;
		this.completed = completed;
		this.story.Begin();
	}

	public void SetRotation(int rotation)
	{
		this.transform.Rotation = rotation;
	}

	private void OnCompleted(object sender, EventArgs e)
	{
		Action action = this.completed;
		this.completed = null;
		if (action != null)
		{
			action();
		}
	}
}
