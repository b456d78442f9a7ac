// Stand-in for the Firebase Cloud Messaging Unity SDK (Firebase.Messaging): push messaging. The
// device's registration token ("token-" + a GUID, made once a run) is handed to every handler that
// subscribes to TokenReceived, on the next frame. Messages arrive only when the host sends one with
// FirebaseMessaging.HostSendMessage.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public string Token { get; private set; }

		public TokenReceivedEventArgs(string token)
		{
			Token = token;
		}
	}

	public sealed class FirebaseMessage
	{
		public IDictionary<string, string> Data { get; private set; }
		/// <summary>Empty when the message came through without an error.</summary>
		public string Error { get; private set; }

		internal FirebaseMessage(IDictionary<string, string> data)
		{
			Data = data;
			Error = string.Empty;
		}
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; private set; }

		public MessageReceivedEventArgs(FirebaseMessage message)
		{
			Message = message;
		}
	}

	public static class FirebaseMessaging
	{
		static readonly object gate = new object();
		static EventHandler<TokenReceivedEventArgs> tokenReceived;
		static EventHandler<MessageReceivedEventArgs> messageReceived;
		static string token;

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			add
			{
				string current;
				lock (gate)
				{
					tokenReceived += value;
					if (token == null)
						token = "token-" + Guid.NewGuid().ToString("N");
					current = token;
				}
				UnityEngine.Engine.Post(() =>
				{
					if (IsSubscribed(value))
						value(null, new TokenReceivedEventArgs(current));
				});
			}
			remove
			{
				lock (gate)
					tokenReceived -= value;
			}
		}

		public static event EventHandler<MessageReceivedEventArgs> MessageReceived
		{
			add { lock (gate) messageReceived += value; }
			remove { lock (gate) messageReceived -= value; }
		}

		/// <summary>Host hook: a push message with these data pairs arrives on the next frame.</summary>
		public static void HostSendMessage(IDictionary<string, string> data)
		{
			var message = new FirebaseMessage(new Dictionary<string, string>(data));
			UnityEngine.Engine.Post(() =>
			{
				EventHandler<MessageReceivedEventArgs> handlers;
				lock (gate)
					handlers = messageReceived;
				if (handlers != null)
					handlers(null, new MessageReceivedEventArgs(message));
			});
		}

		static bool IsSubscribed(EventHandler<TokenReceivedEventArgs> handler)
		{
			lock (gate)
				return tokenReceived != null && Array.IndexOf(tokenReceived.GetInvocationList(), handler) >= 0;
		}
	}
}
