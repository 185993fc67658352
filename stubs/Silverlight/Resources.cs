// Stand-in for Silverlight's System.Windows.Resources: a resource is a stream and its content type.
using System;
using System.IO;

namespace System.Windows.Resources {
	public class StreamResourceInfo {
		public StreamResourceInfo(Stream stream, string contentType) {
			Stream = stream;
		}

		public Stream Stream { get; private set; }
	}
}
