// Stand-in for Silverlight's System.Windows.Threading: BeginInvoke and timer ticks go onto one
// queue, which the host stand-in (or a test) runs with Dispatcher.Run until it is empty. Each run
// gives every started timer one tick, so a timer that is never stopped does not keep a run going.
// The UI thread is the one that runs the queue (before a run, the one that created it). As on
// Silverlight's UI thread, the queue is the synchronization context there, so a BackgroundWorker
// started from the queue raises RunWorkerCompleted on it, and a run goes on (waiting for work)
// until every such worker has ended.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading {
	public class DispatcherOperation {
	}

	public sealed class Dispatcher {
		private static readonly Dispatcher current = new Dispatcher();
		private readonly Queue<Action> queue = new Queue<Action>();
		private readonly QueueContext context;
		private Thread thread = Thread.CurrentThread;
		private int workers;
		internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

		private Dispatcher() { context = new QueueContext(this); }

		public static Dispatcher Current { get { return current; } }

		public DispatcherOperation BeginInvoke(Action a) {
			lock (queue) {
				queue.Enqueue(a);
				Monitor.Pulse(queue);
			}
			return new DispatcherOperation();
		}

		/// <summary>Whether the calling thread is the UI thread.</summary>
		public bool CheckAccess() {
			return Thread.CurrentThread == thread;
		}

		/// <summary>Gives each started timer one tick, then runs the queue on the calling thread until
		/// it is empty and no worker started from it is still running.</summary>
		public void Run() {
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(context);
			foreach (DispatcherTimer timer in Timers.ToArray()) BeginInvoke(timer.OnTick);
			while (true) {
				Action next;
				lock (queue) {
					while (queue.Count == 0) {
						if (workers == 0) return;
						Monitor.Wait(queue);
					}
					next = queue.Dequeue();
				}
				next();
			}
		}

		/// <summary>The UI thread's context: what is posted goes onto the queue, and the operations
		/// that a BackgroundWorker begins and ends are counted.</summary>
		private sealed class QueueContext : SynchronizationContext {
			private readonly Dispatcher dispatcher;

			public QueueContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

			public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }

			public override void OperationStarted() { lock (dispatcher.queue) dispatcher.workers++; }

			public override void OperationCompleted() {
				lock (dispatcher.queue) {
					dispatcher.workers--;
					Monitor.Pulse(dispatcher.queue);
				}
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
