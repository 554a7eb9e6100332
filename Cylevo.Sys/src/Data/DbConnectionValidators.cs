using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Cylevo.Sys.Data
{
	/// <summary>
	/// Проверка соединения с базой данных.
	/// </summary>
	public interface IDbConnectionValidator
	{
		/// <summary>
		/// Проверяет соединение; при неудаче причины доступны через GetErrors.
		/// </summary>
		bool Validate(IDbConnection connection);

		/// <summary>
		/// Исключения последней проверки.
		/// </summary>
		ICollection GetErrors();
	}

	/// <summary>
	/// Набор дополнительных проверок соединения.
	/// </summary>
	public class DbConnectionValidatorCollection : List<IDbConnectionValidator>
	{
	}

	/// <summary>
	/// Проверка по умолчанию: соединение открывается и закрывается.
	/// </summary>
	public class DefaultConnectionValidator : IDbConnectionValidator
	{
		private readonly ArrayList errors = new ArrayList();

		public bool Validate(IDbConnection connection)
		{
			errors.Clear();
			try
			{
				connection.Open();
				connection.Close();
			}
			catch (Exception ex)
			{
				errors.Add(ex);
			}
			return errors.Count == 0;
		}

		public ICollection GetErrors()
		{
			return errors;
		}
	}
}
