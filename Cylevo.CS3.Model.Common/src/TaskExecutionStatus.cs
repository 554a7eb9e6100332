namespace Cylevo.CS3.Model.Common
{
    /// <summary>
	/// Статус выполнения задачи
	/// </summary>
    public enum TaskExecutionStatus 
    {
        /// <summary>
		/// Не определен
		/// </summary>
        Undefined = 0,
        /// <summary>
		/// Ожидание начала выполнения задачи
		/// </summary>
        WaitSatrt = 1,
        /// <summary>
		/// Задача выполняется
		/// </summary>
        Started = 2,
        /// <summary>
		/// Задача отменена
		/// </summary>
        Canceled = 3,
        /// <summary>
		/// Задача завершилась ошибкой
		/// </summary>
        Faulted = 4,
        /// <summary>
		/// Задача выполнена
		/// </summary>
        Complited
    }
}
