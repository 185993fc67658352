// Stand-in for Silverlight's System.Windows.Browser: the browser page that hosts the plug-in.
// The host stand-in (stubs/Host) fills in the page address, the query string and the script
// functions; nothing is opened or evaluated in a real browser.
using System;
using System.Net;

namespace System.Windows.Browser {
	public static class HttpUtility {
		public static string UrlEncode(string s) { return WebUtility.UrlEncode(s); }
		public static string UrlDecode(string s) { return WebUtility.UrlDecode(s); }
		public static string HtmlEncode(string s) { return WebUtility.HtmlEncode(s); }
		public static string HtmlDecode(string s) { return WebUtility.HtmlDecode(s); }
	}
}
