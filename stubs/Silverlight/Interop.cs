// Stand-in for Silverlight's System.Windows.Interop: the plug-in host. The host stand-in fills in
// InitParams (Application.Current.Host.InitParams = ...).
using System;
using System.Collections.Generic;

namespace System.Windows.Interop {
	public sealed class SilverlightHost {
		public Content Content { get; } = new Content();
		public IDictionary<string, string> InitParams { get; set; } = new Dictionary<string, string>();
	}

	public sealed class Content {
		public bool IsFullScreen { get; set; }
	}
}
