namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;

	/// <summary>
	/// Базовая коллекция источников данных картографических объектов. 
	/// </summary>
	[Serializable]
	public sealed class Storages : InterMapCollection, IEnumerable<Storage>
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Storages(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		public Storages()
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
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Storages are owned directly by the project.
				if (Parent != null)
				{
					return Parent as Project;
				}
				return null;
			}
		}

		#region Методы IInterMapCollection

		/// <summary>
		/// Доступ к источнику данных по его идентификатору.
		/// </summary>
		public Storage this[Guid id]
		{
			get
			{
				return (Storage)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к источнику данных по его индексу в коллекции.
		/// </summary>
		public Storage this[int index]
		{
			get
			{
				return (Storage)(base[index]);
			}
		}

		/// <summary>
		/// Доступ к источнику данных по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Storage[] FindByName(string name)
		{
			// Name lookup goes through the base collection and is not filtered by read rights.
			InterMapObject[] res = base.FindByName(name);
			List<Storage> resList = new List<Storage>(res.Length);
			foreach (Storage obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Storage> GetEnumerator()
		{
			// Enumeration is a copy limited to readable storages.
			return new InterMapEnumerator<Storage>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к источникам данных.
		/// </summary>
		/// <returns></returns>
		public Storage[] ToArray()
		{
			List<Storage> result = new List<Storage>();
			foreach (Storage interMapObject in List)
			{
				// Storages without read right are left out, so the array can be shorter than
				// Count.
				if (SecurityManager.HasPermission(interMapObject, ActionType.Read))
				{
					result.Add(interMapObject);
				}
			}
			return result.ToArray();
		}

		#endregion
	}
}
