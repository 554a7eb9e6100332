namespace Cylevo.InterMap
{
	using System;

	using Cylevo.InterMap.Resources;

	/// <summary>
	/// Исключение: учетная запись не найдена в коллекции.
	/// </summary>
	public class AccountNotFoundException : Exception
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		public AccountNotFoundException(string accountName)
		{
			// Message is built from this name on every read, so a null name yields an empty gap in
			// the text.
			this.accountName = accountName;
		}
		/// <summary>
		/// Имя создаваемой учетной записи.
		/// </summary>
		public string AccountName
		{
			get
			{
				return accountName;
			}
		}
		/// <summary>
		/// Defaults to empty so AccountName never returns null unless null was passed in.
		/// </summary>
		private string accountName = string.Empty;

		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public override string Message
		{
			get
			{
				return string.Format(Exceptions.AccountNameNotFound, accountName);
			}
		}
	}

	/// <summary>
	/// Исключение: неверный пароль учетной записи.
	/// </summary>
	public class WrongAccountPasswordException : Exception
	{
		#region Constructors

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		public WrongAccountPasswordException(string accountName, string password)
		{
			this.accountName = accountName;
			// The password is kept as given and exposed through Password, but Message only shows
			// the account name.
			this.password = password;
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		public WrongAccountPasswordException(string accountName)
			:
		this(accountName, string.Empty)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Имя создаваемой учетной записи.
		/// </summary>
		public string AccountName
		{
			get
			{
				return accountName;
			}
		}
		private string accountName = string.Empty;

		/// <summary>
		/// Пароль учетной записи.
		/// </summary>
		public string Password
		{
			get
			{
				return this.password;
			}
		}
		private string password = string.Empty;
		#endregion

		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public override string Message
		{
			get
			{
				// The message text is formatted from the resource string with the account name as
				// its only argument.
				return string.Format(Exceptions.WrongAccountPassword, accountName);
			}
		}
	}

	/// <summary>
	/// Исключение: запрещен вход для учетной записи.
	/// </summary>
	public class AccountDisabledException : Exception
	{
		#region Constructors

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		public AccountDisabledException(string accountName)
		{
			this.accountName = accountName;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Имя создаваемой учетной записи.
		/// </summary>
		public string AccountName
		{
			get
			{
				return accountName;
			}
		}
		private string accountName = string.Empty;


		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public override string Message
		{
			get
			{
				// This uses the same resource string as AccountNotFoundException, so both messages
				// read the same.
				return string.Format(Exceptions.AccountNameNotFound, accountName);
			}
		}
		#endregion
	}

}
