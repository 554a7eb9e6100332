/*
 * Provides a base for commands that report their lifecycle through events. Each protected On*
 * helper raises the instance event first and then its static Command* counterpart, so a global
 * listener sees the same notifications from every command. Subclasses implement Execute and call
 * these helpers in whatever order their work needs. ExecuteAsync runs Execute on a new background
 * thread, so handlers run on that thread rather than the caller's.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace Cylevo.Sys
{
	public class InfoEventArgs: EventArgs
	{
		private string message;
		public string Message
		{
			get
			{
				return message;
			}
		}
		public InfoEventArgs(string messageText)
		{
			message = messageText;
		}
	}
	public abstract class CommandBase
	{
		public static event EventHandler CommandStart;
		public static event EventHandler<ProgressEventArgs> CommandProgress;
		public static event EventHandler CommandFinish;
		public static event EventHandler<ErrorEventArgs> CommandError;
		public static event EventHandler<QuestionEventArgs> CommandQuestion;
		public static event EventHandler CommandExecuted;
		public static event EventHandler<InfoEventArgs> CommandInfo;

		public event EventHandler EnabledChanged;
		public event EventHandler Start;
		public event EventHandler<ProgressEventArgs> Progress;
		public event EventHandler Finish;
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<QuestionEventArgs> Question;
		public event EventHandler AfterExecute;
		public event EventHandler<InfoEventArgs> Info;
		public event EventHandler UserBreak;
		private bool isEnabled;

		public virtual bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				// EnabledChanged fires only on an actual change, so assigning the current value
				// again raises nothing.
				if (isEnabled != value)
				{
					isEnabled = value;
					OnEnabledChanged();
				}
			}
		}

		public virtual string Description
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual string Caption
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual System.Drawing.Bitmap Image
		{
			get
			{
				return null;
			}
		}
		public abstract void Execute();
		public void ExecuteAsync()
		{
			// Any exception escaping Execute is not caught here and ends on this thread, outside
			// the caller's try blocks.
			Thread thread = new Thread(new ThreadStart(Execute));
			thread.Name = ToString();
			// As a background thread it does not keep the process alive when foreground threads
			// end.
			thread.IsBackground = true;
			thread.Start();
		}
		/// <summary>
		/// Only the instance event is raised here, and an override can replace or suppress it.
		/// </summary>
		protected virtual void OnEnabledChanged()
		{
			if (EnabledChanged != null)
			{
				EnabledChanged(this, EventArgs.Empty);
			}
		}
		protected void OnStart()
		{
			if (Start != null)
			{
				Start(this, EventArgs.Empty);
			}
			if (CommandStart != null)
			{
				CommandStart(this, EventArgs.Empty);
			}
		}
		protected virtual void OnProgress(ProgressEventArgs progressEventArgs)
		{
			if (Progress != null)
			{
				Progress(this, progressEventArgs);
			}
			if (CommandProgress != null)
			{
				CommandProgress(this, progressEventArgs);
			}
		}
		protected void OnFinish()
		{
			if (Finish != null)
			{
				Finish(this, EventArgs.Empty);
			}
			if (CommandFinish != null)
			{
				CommandFinish(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Each event gets its own ErrorEventArgs, so the two sets of handlers do not share one
		/// instance.
		/// </summary>
		protected void OnError(Exception exception)
		{
			if (Error != null)
			{
				Error(this, new ErrorEventArgs(exception));
			}
			if (CommandError != null)
			{
				CommandError(this, new ErrorEventArgs(exception));
			}
		}
		protected const string EVENT_QUESTION = "Question";
		protected void OnQuestion(QuestionEventArgs args)
		{
			if (Question != null)
			{
				Question(this, args);
			}
			if (CommandQuestion != null)
			{
				CommandQuestion(this, args);
			}
			// Both events have run, so a question nobody answered, including one with no
			// subscribers, throws instead of returning an unset answer.
			if (!args.Handled)
			{
				throw new Exception(String.Format(Sys.Strings.EventNotHandled, EVENT_QUESTION, this));
			}
		}
		protected virtual void OnExecuted()
		{
			if (AfterExecute != null)
			{
				AfterExecute(this, EventArgs.Empty);
			}
			if (CommandExecuted != null)
			{
				CommandExecuted(this, EventArgs.Empty);
			}
		}
		protected void OnInfo(InfoEventArgs args)
		{
			if (Info != null)
			{
				Info(this, args);
			}
			if (CommandInfo != null)
			{
				CommandInfo(this, args);
			}
		}
		/// <summary>
		/// UserBreak has no static counterpart, so only subscribers of this instance are told.
		/// </summary>
		protected void OnUserBreak(EventArgs e)
		{
			if (UserBreak != null)
			{
				UserBreak(this, e);
			}
		}
	}
}
