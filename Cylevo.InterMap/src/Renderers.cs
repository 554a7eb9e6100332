namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Базовая коллекция элементов изображений условных знаков.
	/// </summary>
	[Serializable]
	public sealed class Renderers : InterMapCollection, IEnumerable<Renderer>
	{
		internal Renderers(InterMapObject parent)
			: base()
		{
			// The flag is raised only while the parent is assigned, and is dropped again before
			// the constructor returns.
			this.IsConstructingOrCloning = true;
			this.Parent = parent;
			this.IsConstructingOrCloning = false;
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Renderers(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Renderers belong to a symbol; with any other parent there is no owner project.
				if (Parent != null && Parent is Symbol)
				{
					return (Parent as Symbol).OwnerProject;
				}
				return null;
			}
		}

		/// <summary>
		/// Добавляет элемент в коллекцию.
		/// </summary>
		/// <param name="interMapObject">Связанный объект.</param>
		public void Add(InterMapObject interMapObject)
		{
			base.Add(interMapObject);
		}
		#region IInterMapObject members

		/// <summary>
		/// Копирует коллекцию элементов изображения условных знаков. 
		/// </summary>
		/// <returns>Копия коллекции элементов изображения условных знаков.</returns>
		public override InterMapObject CreateClone()
		{
			// The clone keeps the same parent as the source rather than being detached.
			Renderers result = new Renderers(this.Parent);
			try
			{
				// The flag is set while copying and reset in finally, so a failed copy still
				// leaves the clone out of that mode.
				result.IsConstructingOrCloning = true;
				result.CopyPropertiesFrom(this);
			}
			finally
			{
				result.IsConstructingOrCloning = false;
			}
			return result;
		}

		/// <summary>
		/// Доступ к элементу изображения условного знака по его идентификатору.
		/// </summary>
		public Renderer this[Guid id]
		{
			get
			{
				return (Renderer)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к элементу изображения условного знака по его индексу в коллекции.
		/// </summary>
		public Renderer this[int index]
		{
			get
			{
				return (Renderer)(base[index]);
			}
		}

		/// <summary>
		/// Доступ к элементу коллекции по имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Renderer[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Renderer> resList = new List<Renderer>(res.Length);
			foreach (Renderer obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Renderer> GetEnumerator()
		{
			return new InterMapEnumerator<Renderer>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Renderer[] ToArray()
		{
			List<Renderer> result = new List<Renderer>();
			foreach (InterMapObject interMapObject in List)
			{
				// Items that are not Renderer appear as null in the array.
				result.Add(interMapObject as Renderer);
			}
			return result.ToArray();
		}
		#endregion
	}
}
