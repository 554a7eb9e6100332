namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;

	/// <summary>
	/// Базовая коллекция типов объектов.
	/// </summary>
	[Serializable]
	public sealed class ObjectClasses : InterMapCollection, IEnumerable<ObjectClass>
	{

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private ObjectClasses(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		public ObjectClasses()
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
		/// Доступ к типу объектов по его идентификатору.
		/// </summary>
		public ObjectClass this[Guid id]
		{
			get
			{
				return (ObjectClass)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к типу объектов по его индексу в коллекции.
		/// </summary>
		public ObjectClass this[int index]
		{
			get
			{
				return (ObjectClass)(base[index]);
			}
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Object classes live under a layer, and the project is taken from that layer.
				if (Parent != null && Parent is Layer)
				{
					return (Parent as Layer).OwnerProject;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к типу объектов по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new ObjectClass[] FindByName(string name)
		{
			// Name lookup goes through the base collection, so it is not filtered by read rights,
			// unlike enumeration.
			InterMapObject[] res = base.FindByName(name);
			List<ObjectClass> resList = new List<ObjectClass>(res.Length);
			foreach (ObjectClass obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<ObjectClass> GetEnumerator()
		{
			// Enumeration yields only object classes the current user may read.
			return new InterMapEnumerator<ObjectClass>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к типам объектов.
		/// </summary>
		/// <returns></returns>
		public ObjectClass[] ToArray()
		{
			// The result may be shorter than Count when some items are not readable.
			List<ObjectClass> result = new List<ObjectClass>();
			foreach (ObjectClass interMapObject in List)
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
