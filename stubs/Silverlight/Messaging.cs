// Stand-in for Silverlight's System.Windows.Messaging: messages go in-process to the listening
// receiver of the sender's receiver name, raised on the dispatcher queue.
using System;
using System.Collections.Generic;

namespace System.Windows.Messaging {
	public enum ReceiverNameScope { Global }

	public sealed class MessageReceivedEventArgs : EventArgs {
		internal MessageReceivedEventArgs(string message) { Message = message; }
		public string Message { get; private set; }
	}

	public sealed class LocalMessageReceiver {
		private static readonly Dictionary<string, LocalMessageReceiver> listening = new Dictionary<string, LocalMessageReceiver>();
		public static readonly IEnumerable<string> AnyDomain = new[] { "*" };

		public LocalMessageReceiver(string receiverName, ReceiverNameScope nameScope, IEnumerable<string> allowedSenderDomains) { ReceiverName = receiverName; }

		public string ReceiverName { get; private set; }
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// A second receiver listening under the same name replaces the first here; Silverlight's
		/// Listen fails with ListenFailedException when the name is taken.
		/// </summary>
		public void Listen() { lock (listening) listening[ReceiverName] = this; }

		internal static void Deliver(string receiverName, string message) {
			LocalMessageReceiver receiver;
			lock (listening) listening.TryGetValue(receiverName, out receiver);
			if (receiver != null && receiver.MessageReceived != null) receiver.MessageReceived(receiver, new MessageReceivedEventArgs(message));
		}
	}

	public sealed class LocalMessageSender {
		public LocalMessageSender(string receiverName, string receiverDomain) { ReceiverName = receiverName; }

		public string ReceiverName { get; private set; }

		public void SendAsync(string message) {
			Deployment.Current.Dispatcher.BeginInvoke(() => LocalMessageReceiver.Deliver(ReceiverName, message));
		}
	}
}
