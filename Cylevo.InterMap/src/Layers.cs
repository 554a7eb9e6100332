namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;

	/// <summary>
	/// Базовая коллекция слоёв.
	/// </summary>
	[Serializable]
	public sealed class Layers : InterMapCollection, IEnumerable<Layer>
	{

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Layers(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		public Layers()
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
		/// Доступ к слою по его идентификатору.
		/// </summary>
		public Layer this[Guid id]
		{
			get
			{
				return (Layer)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к слою по его индексу в коллекции.
		/// </summary>
		public Layer this[int index]
		{
			get
			{
				return (Layer)(base[index]);
			}
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Layers take their project from the owning storage; any other parent yields null.
				if (Parent != null && Parent is Storage)
				{
					return (Parent as Storage).OwnerProject;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к слою по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Layer[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Layer> resList = new List<Layer>(res.Length);
			foreach (Layer obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Layer> GetEnumerator()
		{
			// Iteration only sees layers the current user may read.
			return new InterMapEnumerator<Layer>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к слоям.
		/// </summary>
		/// <returns></returns>
		public Layer[] ToArray()
		{
			// Because of the read-right filter, Count and this array can differ in length, and
			// indexes into List do not match indexes here.
			List<Layer> result = new List<Layer>();
			foreach (Layer interMapObject in List)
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
