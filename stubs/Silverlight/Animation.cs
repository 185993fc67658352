// Stand-in for Silverlight's System.Windows.Media.Animation: a storyboard sets its animations' end
// values when it is begun and raises Completed on the dispatcher queue; nothing moves over time.
using System;
using System.Collections.Generic;

namespace System.Windows.Media.Animation {
	public abstract class Timeline : DependencyObject {
		internal DependencyObject Target;
		internal PropertyPath TargetProperty;
		public Duration Duration { get; set; }
		public event EventHandler Completed;
		internal void OnCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
	}

	public sealed class TimelineCollection : PresentationFrameworkCollection<Timeline> {
	}

	public interface IEasingFunction {
	}

	public enum EasingMode { EaseOut, EaseIn }

	public abstract class EasingFunctionBase : DependencyObject, IEasingFunction {
		public EasingMode EasingMode { get; set; }
	}

	public class PowerEase : EasingFunctionBase {
		public double Power { get; set; } = 2;
	}

	public class DoubleAnimation : Timeline {
		public double? From { get; set; }
		public double? To { get; set; }
		public IEasingFunction EasingFunction { get; set; }
	}

	public sealed class Storyboard : Timeline {
		private int run;

		public TimelineCollection Children { get; set; } = new TimelineCollection();

		public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
		public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

		/// <summary>Sets each animation's target property to its To value at once; Completed follows
		/// on the dispatcher queue unless the storyboard is stopped or begun again first.</summary>
		public void Begin() {
			foreach (Timeline child in Children) {
				DoubleAnimation a = child as DoubleAnimation;
				DependencyObject target = child.Target ?? Target;
				PropertyPath path = child.TargetProperty ?? TargetProperty;
				if (a != null && a.To.HasValue && target != null && path != null) target.SetValue(path.Property, a.To.Value);
			}
			int mine = ++run;
			Dispatcher.BeginInvoke(() => {
				if (run != mine) return;
				foreach (Timeline child in Children) child.OnCompleted();
				OnCompleted();
			});
		}

		public void Stop() { run++; }
	}
}
