/*
 * Defines the two exceptions the table code throws: one for malformed table resources and one for
 * search branches treated as impossible, each with a default message.
 */
using System;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	[Serializable]
	internal class TableFormatException : Exception
	{
		public TableFormatException()
			: this("Ошибка в данных таблицы")
		{
		}
		
		public TableFormatException(string message)
			: base(message)
		{
		}
	}

	[Serializable]
	internal class InvalidCaseException : Exception
	{
		public InvalidCaseException()
			: this("Выполнено условие, которое не должно выполняться никогда")
		{
		}
		
		public InvalidCaseException(string message)
			: base(message)
		{
		}
	}
}
