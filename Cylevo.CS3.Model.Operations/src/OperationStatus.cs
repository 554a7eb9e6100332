using System;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Статус (категория) операции
	/// </summary>
	[Flags]
	public enum OperationStatus
	{
		/// <summary>
		/// Не указан
		/// </summary>
		None = 0x0,

		/// <summary>
		/// Обязательная операция
		/// </summary>
		Required = 0x1,

		/// <summary>
		/// Не обязательная операция
		/// </summary>
		Optional = 0x2,

		/// <summary>
		/// Вариант операции
		/// </summary>
		Variant = 0x4,

		/// <summary>
		/// Операция утверждена
		/// </summary>
		Approved = 0x8,

		/// <summary>
		/// Операция начата
		/// </summary>
		Started = 0x10,

		/// <summary>
		/// Операция выполнена
		/// </summary>
		Completed = 0x20,

		/// <summary>
		/// Операция отменена
		/// </summary>
		Cancelled = 0x40,

		Parallel = 0x80,

		subOperationsSerial = 0x100,

		UserDefined = 0x200
	}
}
