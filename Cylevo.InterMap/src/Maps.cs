namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;
	using Cylevo.InterMap.Geometry;

	/// <summary>
	/// Базовая коллекция карт.
	/// </summary>
	[Serializable]
	public sealed class Maps : InterMapCollection, IEnumerable<Map>
	{

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Maps(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		public Maps()
			: base()
		{
		}

		/// <summary>
		/// Не используется.
		/// </summary>
		/// <returns></returns>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод возвращает карту с минимально возможным масштабом и минимальным допустимым регионом.
		/// </summary>
		/// <param name="extent">Экстент, в который должна быть вписана карта.</param>
		/// <returns>Карта с минимально возможным масштабом и минимальным допустимым регионом, также учитываются права доступа.</returns>
		public Map FindOptimalMap(ExtentF extent)
		{
			Map result = null;
			// Only maps the current user may read are considered, because enumeration filters by
			// read right.
			foreach (Map map in this)
			{
				ExtentF permissibleExtent = map.PermissibleRegion.Extent;
				if (extent.IsInside(permissibleExtent))
				{
					// When two regions overlap without either containing the other, the earlier
					// map in collection order is kept.
					if ((result == null) || (permissibleExtent.IsInside(result.PermissibleRegion.Extent)))
					{
						result = map;
					}
				}
			}
			// Null when no readable map's region contains the extent.
			return result;
		}

		/// <summary>
		/// Доступ к карте по ее идентификатору.
		/// </summary>
		public Map this[Guid id]
		{
			get
			{
				return (Map)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к карте по ее индексу в коллекции.
		/// </summary>
		public Map this[int index]
		{
			get
			{
				return (Map)(base[index]);
			}
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Maps are owned directly by the project.
				if (Parent != null)
				{
					return Parent as Project;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к карте по ее имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Map[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Map> resList = new List<Map>(res.Length);
			foreach (Map obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Map> GetEnumerator()
		{
			// Enumeration is a filtered copy; unreadable maps are skipped.
			return new InterMapEnumerator<Map>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к картам.
		/// </summary>
		/// <returns></returns>
		public Map[] ToArray()
		{
			// The cast in the loop header means a non-Map item throws InvalidCastException instead
			// of being skipped.
			List<Map> result = new List<Map>();
			foreach (Map interMapObject in List)
			{
				if (SecurityManager.HasPermission(interMapObject, ActionType.Read))
				{
					result.Add(interMapObject);
				}
			}
			return result.ToArray();
		}

	}
}
