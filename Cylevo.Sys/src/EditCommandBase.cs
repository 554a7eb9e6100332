using System;

namespace Cylevo.Sys
{
	/// <summary>
	/// Команда редактирования, которую можно отменить: наследник выполняет изменение в Execute
	/// и возвращает прежнее состояние в Cancel.
	/// </summary>
	public abstract class EditCommandBase : CommandBase
	{
		public event EventHandler BeforeExecute;
		public event EventHandler BeforeCancel;
		public event EventHandler Canceled;

		/// <summary>
		/// Отменяет изменения, сделанные командой.
		/// </summary>
		protected abstract void Cancel();

		protected virtual void OnBeforeExecute()
		{
			if (BeforeExecute != null)
			{
				BeforeExecute(this, EventArgs.Empty);
			}
		}

		protected virtual void OnBeforeCancel()
		{
			if (BeforeCancel != null)
			{
				BeforeCancel(this, EventArgs.Empty);
			}
		}

		protected virtual void OnCanceled()
		{
			if (Canceled != null)
			{
				Canceled(this, EventArgs.Empty);
			}
		}
	}
}
