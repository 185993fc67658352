// Stand-in for Silverlight's System.Windows.Automation, .Automation.Peers and .Automation.Provider:
// the files import these namespaces but use none of their types; each holds one real type.
using System;

namespace System.Windows.Automation {
	public enum ToggleState { }
}

namespace System.Windows.Automation.Peers {
	public abstract class AutomationPeer : DependencyObject {
	}
}

namespace System.Windows.Automation.Provider {
	public interface IInvokeProvider {
	}
}
