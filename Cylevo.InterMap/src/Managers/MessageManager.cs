/*
 * Keeps messages for the output window in a static list and raises OnMessageAdded and OnClear as
 * the list changes. The static constructor registers a trace listener, so Error, Critical and
 * Warning trace events anywhere in the process also become messages. AddMessage(Exception) turns
 * an exception and its inner exceptions into one details text. OutputEventArgs carries each
 * message's text, details and icon, and never changes after construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер сообщений для окна вывода
	/// </summary>
	public static class MessageManager
	{
		/// <summary>
		/// Returns a copy, so callers cannot change the stored list.
		/// </summary>
		public static OutputEventArgs[] AllMessages
		{
			get
			{
				return messages.ToArray();
			}
		}

		static List<OutputEventArgs> messages = new List<OutputEventArgs>();
		static MessageManager()
		{
			// The listener is added once, on first use of the class; trace events written before
			// then are not captured.
			OnMessageAdded = null;
			OnClear = null;
			MessageTraceListner log = new MessageTraceListner();
			System.Diagnostics.Trace.Listeners.Add(log);
		}

		private class MessageTraceListner : System.Diagnostics.TraceListener
		{
			public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id)
			{
				base.TraceEvent(eventCache, source, eventType, id);
			}

			/// <summary>
			/// Formats the text and hands it to the string overload, which decides by event type.
			/// </summary>
			public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args)
			{
				base.TraceEvent(eventCache, source, eventType, id, format, args);
				TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
			}

			/// <summary>
			/// Other event types, such as Information or Verbose, add no message.
			/// </summary>
			public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string message)
			{
				switch (eventType)
				{
					case System.Diagnostics.TraceEventType.Error:
					case System.Diagnostics.TraceEventType.Critical:
						AddMessage(message, string.Empty, MessageBoxIcon.Error);
						break;
					case System.Diagnostics.TraceEventType.Warning:
						AddMessage(message, string.Empty, MessageBoxIcon.Warning);
						break;
				}
			}

			/// <summary>
			/// Plain Write and WriteLine text is dropped, so only TraceEvent calls reach the list.
			/// </summary>
			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
			}
		}

		public static event EventHandler<OutputEventArgs> OnMessageAdded;
		public static event EventHandler OnClear;

		/// <summary>
		/// ToString already holds the inner exceptions and stack trace; each inner message and
		/// stack trace is then appended again, and leading and trailing newline characters are
		/// trimmed.
		/// </summary>
		public static void AddMessage(Exception exc)
		{
			string details = string.Empty;
			details = exc.ToString();
			if (!string.IsNullOrEmpty(exc.StackTrace))
			{
				details += Environment.NewLine + "StackTrace:" + exc.StackTrace + Environment.NewLine;
			}
			Exception iex = exc.InnerException;
			while (iex != null)
			{
				details = details + Environment.NewLine + "InnerException:" + Environment.NewLine + iex.Message;
				if (!string.IsNullOrEmpty(iex.StackTrace))
				{
					details += Environment.NewLine + "StackTrace:" + iex.StackTrace + Environment.NewLine;
				}
				iex = iex.InnerException;
			}
			AddMessage(exc.Message, details.Trim(Environment.NewLine.ToCharArray()), MessageBoxIcon.Error);
		}

		public static void AddMessage(string message)
		{
			AddMessage(message, string.Empty, MessageBoxIcon.None);
		}

		public static void AddMessage(string message, string details, MessageBoxIcon icon)
		{
			var args = new OutputEventArgs(message, details, icon);
			messages.Add(args);
			// Sender is null because the class is static.
			OnMessageAdded?.Invoke(null, args);
		}

		public static void Clear()
		{
			// Subscribers are told to clear their own view after the list is emptied.
			messages.Clear();
			OnClear?.Invoke(null, EventArgs.Empty);
		}
	}

	public class OutputEventArgs : EventArgs
	{
		public OutputEventArgs(string message, string details, MessageBoxIcon icon)
		{
			this.message = message;
			this.details = details;
			this.icon = icon;
		}

		private string message = string.Empty;
		public string Message
		{
			get
			{
				return message;
			}
		}

		private string details = string.Empty;
		public string Details
		{
			get
			{
				return details;
			}
		}

		private MessageBoxIcon icon;
		public MessageBoxIcon Icon
		{
			get
			{
				return icon;
			}
		}
	}
}
