using System;
using System.Security.Policy;
using System.Runtime.Remoting;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Controls;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Представляет менеджер для получения типов различного рода.
	/// </summary>
	public abstract class TypesManager
	{
		/// <summary>
		/// Возвращает типы, связанные с менеджером.
		/// </summary>
		/// <returns></returns>
		public abstract Type[] GetTypes();

		/// <summary>
		/// Допустимые расширения файлов сборок.
		/// </summary>
		public static readonly string[] AssemblyExtentions = { "dll", "exe" };
	}
}
