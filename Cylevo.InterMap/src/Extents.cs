namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Geometry;

	/// <summary>
	/// Базовая коллекция экстентов карты.
	/// </summary>
	[Serializable]
	public sealed class Extents : InterMapCollection, IEnumerable<Extent>
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Extents(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		public Extents()
			: base()
		{
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Extents belong to a map; under any other parent no owner project is reported.
				if (Parent != null && Parent is Map)
				{
					return (Parent as Map).OwnerProject;
				}
				return null;
			}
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
		/// Доступ к экстенту по его идентификатору.
		/// </summary>
		public Extent this[Guid id]
		{
			get
			{
				return (Extent)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к экстенту по его индексу в коллекции.
		/// </summary>
		public Extent this[int index]
		{
			get
			{
				return (Extent)(base[index]);
			}
		}
		#region Методы IInterMapCollection

		/// <summary>
		/// Доступ к элементу коллекции по имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Extent[] FindByName(string name)
		{
			// Each result is cast to Extent; an item of another type in the list throws
			// InvalidCastException here.
			InterMapObject[] res = base.FindByName(name);
			List<Extent> resList = new List<Extent>(res.Length);
			foreach (Extent obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Extent> GetEnumerator()
		{
			// Iteration runs over a copy, so changes during a loop do not affect it.
			return new InterMapEnumerator<Extent>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Extent[] ToArray()
		{
			// Items that are not Extent become null entries rather than being skipped.
			List<Extent> result = new List<Extent>();
			foreach (InterMapObject interMapObject in List)
			{
				result.Add(interMapObject as Extent);
			}
			return result.ToArray();
		}

		#endregion
	}
}
