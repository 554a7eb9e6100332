using System.Collections.Generic;

namespace Cylevo.Sys.Collections.Specialized
{
	/// <summary>
	/// Коллекция символов (например, символов, ввод которых не закрывает подсказку поля).
	/// </summary>
	public class CharCollection : List<char>
	{
	}
}
