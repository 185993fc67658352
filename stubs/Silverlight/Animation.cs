// Stand-in for Silverlight's System.Windows.Media.Animation: a storyboard sets its animations'
// end values and raises Completed when it is begun; nothing moves over time.
using System;
using System.Collections.Generic;

namespace System.Windows.Media.Animation {
	public abstract class Timeline : DependencyObject {
		public event EventHandler Completed;
		protected void OnCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
	}
}
