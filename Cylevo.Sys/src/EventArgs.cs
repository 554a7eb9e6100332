using System;
using System.ComponentModel;

namespace Cylevo.Sys
{
	/// <summary>
	/// Аргументы события хода выполнения команды. Обработчик может прервать выполнение, установив Cancel.
	/// </summary>
	public class ProgressEventArgs : CancelEventArgs
	{
		private int fullCount;
		private int count;
		private string description;

		public ProgressEventArgs(int fullCount, int count, string description)
		{
			this.fullCount = fullCount;
			this.count = count;
			this.description = description;
		}

		/// <summary>
		/// Полное число шагов.
		/// </summary>
		public int FullCount
		{
			get
			{
				return fullCount;
			}
		}

		/// <summary>
		/// Число выполненных шагов.
		/// </summary>
		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				count = value;
			}
		}

		/// <summary>
		/// Описание текущего шага.
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
	}

	/// <summary>
	/// Аргументы события ошибки. Обработчик может установить Cancel, чтобы отменить действие, вызвавшее ошибку.
	/// </summary>
	public class ErrorEventArgs : CancelEventArgs
	{
		private Exception exception;

		public ErrorEventArgs(Exception exception)
		{
			this.exception = exception;
		}

		/// <summary>
		/// Возникшее исключение.
		/// </summary>
		public Exception Exception
		{
			get
			{
				return exception;
			}
		}
	}

	/// <summary>
	/// Аргументы события, которое должно быть обработано: обработчик устанавливает Handled,
	/// а при отказе пользователя ещё и Cancel.
	/// </summary>
	public class NeedHandlerEventArgs : CancelEventArgs
	{
		private bool handled;

		/// <summary>
		/// Событие обработано.
		/// </summary>
		public bool Handled
		{
			get
			{
				return handled;
			}
			set
			{
				handled = value;
			}
		}
	}

	/// <summary>
	/// Вопрос команды пользователю: выбор одного из значений перечисления EnumType.
	/// </summary>
	public class QuestionEventArgs : NeedHandlerEventArgs
	{
		private string message;
		private Type enumType;
		private object selectedEnum;
		private bool usingInIterations;
		private bool applyToAll;

		public QuestionEventArgs(string message, Type enumType, object defaultValue)
		{
			this.message = message;
			this.enumType = enumType;
			this.selectedEnum = defaultValue;
		}

		/// <summary>
		/// Текст вопроса.
		/// </summary>
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		/// <summary>
		/// Тип перечисления, из значений которого выбирается ответ.
		/// </summary>
		public Type EnumType
		{
			get
			{
				return enumType;
			}
		}

		/// <summary>
		/// Выбранное значение; до ответа равно значению по умолчанию.
		/// </summary>
		public object SelectedEnum
		{
			get
			{
				return selectedEnum;
			}
			set
			{
				selectedEnum = value;
			}
		}

		/// <summary>
		/// Вопрос задаётся в цикле, и ответ можно применить ко всем следующим шагам.
		/// </summary>
		public bool UsingInIterations
		{
			get
			{
				return usingInIterations;
			}
			set
			{
				usingInIterations = value;
			}
		}

		/// <summary>
		/// Пользователь применил ответ ко всем следующим шагам.
		/// </summary>
		public bool ApplyToAll
		{
			get
			{
				return applyToAll;
			}
			set
			{
				applyToAll = value;
			}
		}
	}

	/// <summary>
	/// Ответ на вопрос о пропуске: выполнить для текущего элемента или для всех.
	/// </summary>
	public enum SkipEnum
	{
		Yes,
		YesToAll
	}
}
