// Stand-in for Silverlight's System.Windows.Threading: BeginInvoke and timer ticks go onto one
// queue, which the host stand-in (or a test) runs with Dispatcher.Run until it is empty. Each run
// gives every started timer one tick, so a timer that is never stopped does not keep a run going.
using System;
using System.Collections.Generic;

namespace System.Windows.Threading {
	public class DispatcherOperation {
	}

	public sealed class Dispatcher {
		private static readonly Dispatcher current = new Dispatcher();
		private readonly Queue<Action> queue = new Queue<Action>();
		internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

		public static Dispatcher Current { get { return current; } }

		public DispatcherOperation BeginInvoke(Action a) {
			lock (queue) queue.Enqueue(a);
			return new DispatcherOperation();
		}

		public bool CheckAccess() {
			return true;
		}

		/// <summary>Gives each started timer one tick, then runs the queue until it is empty.</summary>
		public void Run() {
			foreach (DispatcherTimer timer in Timers.ToArray()) BeginInvoke(timer.OnTick);
			while (true) {
				Action next;
				lock (queue) {
					if (queue.Count == 0) return;
					next = queue.Dequeue();
				}
				next();
			}
		}
	}

	public class DispatcherTimer {
		public TimeSpan Interval { get; set; }
		public event EventHandler Tick;

		public void Start() {
			if (!Dispatcher.Current.Timers.Contains(this)) Dispatcher.Current.Timers.Add(this);
		}

		internal void OnTick() {
			if (Tick != null) Tick(this, EventArgs.Empty);
		}
	}
}

namespace System.Windows {
	public sealed class Deployment : DependencyObject {
		private static readonly Deployment current = new Deployment();

		public static Deployment Current { get { return current; } }
	}

	public partial class DependencyObject {
		public System.Windows.Threading.Dispatcher Dispatcher { get { return System.Windows.Threading.Dispatcher.Current; } }
	}
}
