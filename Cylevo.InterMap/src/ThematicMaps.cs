namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;

	/// <summary>
	/// Базовая коллекция тематических карт.
	/// </summary>
	[Serializable]
	public sealed class ThematicMaps : InterMapCollection, IEnumerable<ThematicMap>
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		internal ThematicMaps()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private ThematicMaps(SerializationInfo information, StreamingContext context)
			: base(information, context)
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
		/// Доступ к тематической карте по ее идентификатору Guid.
		/// </summary>
		public ThematicMap this[Guid id]
		{
			get
			{
				return (ThematicMap)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к тематической карте по ее индексу в коллекции.
		/// </summary>
		public ThematicMap this[int index]
		{
			get
			{
				return (ThematicMap)(base[index]);
			}
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Any parent other than a Map yields no owner project.
				Map map = Parent as Map;
				if (map != null)
				{
					return map.OwnerProject;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к тематической карте по ее имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new ThematicMap[] FindByName(string name)
		{
			// Name lookup is not filtered by read rights, unlike enumeration.
			InterMapObject[] res = base.FindByName(name);
			List<ThematicMap> resList = new List<ThematicMap>(res.Length);
			foreach (ThematicMap obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<ThematicMap> GetEnumerator()
		{
			// Enumeration yields only thematic maps the current user may read.
			return new InterMapEnumerator<ThematicMap>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к тематическим картам.
		/// </summary>
		/// <returns></returns>
		public ThematicMap[] ToArray()
		{
			// Unreadable thematic maps are left out, so the array can be shorter than Count.
			List<ThematicMap> result = new List<ThematicMap>();
			foreach (ThematicMap interMapObject in List)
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
