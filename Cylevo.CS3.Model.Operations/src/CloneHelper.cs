/*
 * Produces item-by-item copies of lists for Operation.CopyPropertiesFrom, so a cloned operation
 * gets its own ForcesAndEquipment, Resources and Suboperations lists. Items are copied through
 * their own Clone: Operation items are copied deeply, while ResourceAmount items get memberwise
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Model.Operations
{
    /// <summary>
    /// Вспомогательный класс для клонирования операций
    /// </summary>
    internal static class CloneHelper
    {
        /// <summary>
        /// Клонирует список
        /// </summary>
        /// <typeparam name="T">Тип элементов списка</typeparam>
        /// <param name="source">Клонируемый список</param>
        /// <returns>Клон списка</returns>
        public static IList<T> Clone<T>(this IList<T> source) where T : ICloneable
        {
            // A null list stays null in the clone rather than becoming empty.
            if (source == null)
            {
                return null;
            }
            if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
            {
                // The result keeps the source's shape, so an array comes back as an array and any
                // other list as a List<T>.
                if (source is T[])
                {
                    return source.Select(item => (T)item.Clone()).ToArray();
                }
                else
                {
                    return source.Select(item => (T)item.Clone()).ToList();
                }
            }
            else
            {
                if (source is T[])
                {
                    return (T[])((T[])source).Clone();
                }
                else
                {
                    return new List<T>(source);
                }
            }
        }
    }
}
