// Stand-in for Silverlight's System.Windows.Browser: the browser page that hosts the plug-in.
// The host stand-in (stubs/Host) sets the page address (HtmlPage.Document.DocumentUri, whose query
// gives QueryString) and the script side (ScriptObject functions); Navigate opens nothing and Eval
// runs no script.
using System;
using System.Collections.Generic;
using System.Net;

namespace System.Windows.Browser {
	public static class HttpUtility {
		public static string UrlEncode(string s) { return WebUtility.UrlEncode(s); }
		public static string UrlDecode(string s) { return WebUtility.UrlDecode(s); }
		public static string HtmlEncode(string s) { return WebUtility.HtmlEncode(s); }
		public static string HtmlDecode(string s) { return WebUtility.HtmlDecode(s); }
	}

	public static class HtmlPage {
		public static HtmlWindow Window { get; } = new HtmlWindow();
		public static HtmlDocument Document { get; } = new HtmlDocument();
		public static IDictionary<string, object> ScriptableObjects { get; } = new Dictionary<string, object>();

		public static void RegisterScriptableObject(string scriptKey, object instance) { ScriptableObjects[scriptKey] = instance; }
	}

	public sealed class HtmlDocument {
		public Uri DocumentUri { get; set; }

		/// <summary>The name=value pairs of the address's query, decoded.</summary>
		public IDictionary<string, string> QueryString {
			get {
				Dictionary<string, string> pairs = new Dictionary<string, string>();
				if (DocumentUri == null) return pairs;
				foreach (string pair in DocumentUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
					int eq = pair.IndexOf('=');
					pairs[HttpUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : HttpUtility.UrlDecode(pair.Substring(eq + 1));
				}
				return pairs;
			}
		}
	}

	public sealed class HtmlWindow {
		public void Navigate(Uri navigateToUri, string target) { }

		/// <summary>There is no script engine: the answer is null.</summary>
		public object Eval(string code) { return null; }
	}

	/// <summary>A script function: InvokeSelf calls the delegate the host stand-in gave it.</summary>
	public class ScriptObject {
		private readonly Func<object[], object> function;
		public ScriptObject(Func<object[], object> function) { this.function = function; }
		public object InvokeSelf(params object[] args) { return function(args); }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public sealed class ScriptableMemberAttribute : Attribute {
	}
}
