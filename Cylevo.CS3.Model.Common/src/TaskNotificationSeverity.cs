namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Типы сообщений
	/// </summary>
	public enum TaskNotificationSeverity
	{
		/// <summary>
		/// Информация (синий)
		/// </summary>
		Information,
		/// <summary>
		/// Предупреждение (желтый)
		/// </summary>
		Warning,
		/// <summary>
		/// Ошибка (красный)
		/// </summary>
		Error
	}
}
