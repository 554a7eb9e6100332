using System;

namespace Cylevo.InterMap
{

	/// <summary>
	/// Исключение модуля <see cref="T:InterMap.ProjectionEngine"/>.
	/// </summary>
	public class ProjectionEngineException : System.Exception
	{
		#region Конструкторы
		/// <summary>
		/// Конструктор исключения <see cref="T:InterMap.ProjectionEngine"/> с сообщением по умолчанию.
		/// </summary>
		public ProjectionEngineException() : base("Исключение в модуле преобразования координат Cylevo.InterMap.ProjectionEngine")
		{
		}

		/// <summary>
		/// Keeps the given message as is, unlike the parameterless constructor, which always
		/// supplies the fixed module text.
		/// </summary>
		public ProjectionEngineException(String message) : base(message)
		{
		}
		
		/// <summary>
		/// Reuses the wrapped exception's message as its own; innerException must not be null, or
		/// reading its Message throws NullReferenceException.
		/// </summary>
		public ProjectionEngineException(Exception innerException) : base(innerException.Message, innerException)
		{
		}

		/// <summary>
		/// Конструктор исключения <see cref="T:InterMap.ProjectionEngine"/>.
		/// </summary>
		/// <param name="message">Текст, описывающий проблему.</param>
		/// <param name="innerException">Внутренне исключение.</param>
		public ProjectionEngineException(String message, System.Exception innerException) : base(message, innerException)
		{
		}
		#endregion
	}
}
