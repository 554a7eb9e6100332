using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Common.Helpers
{
	/// <summary>
	/// Вспомогательные функции к интерфейсу IEnumarable
	/// </summary>
	public static class EnumerableHelper
	{
		/// <summary>
		/// Поиск минимального элемента для нестандартно сравнимых объектов
		/// </summary>
		/// <typeparam name="T">Тип элементов</typeparam>
		/// <param name="enumerable">Коллекция элементов</param>
		/// <param name="selector">Метод выбора сравниваемого свойства</param>
		/// <returns></returns>
		public static T MinItem<T>(this IEnumerable<T> enumerable, Func<T, double> selector)
		{
			// On an empty sequence this returns default(T). The strict comparison keeps the first
			// of equal minima, and items whose value is NaN are never chosen.
			double min = double.MaxValue;
			T result = default(T);
			foreach (T item in enumerable)
			{
				double val = selector(item);
				if(min > val)
				{
					min = val;
					result = item;
				}
			}
			return result;
		}

	}
}
