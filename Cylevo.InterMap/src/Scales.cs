namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Resources;
	using Cylevo.InterMap.Managers;

	/// <summary>
	/// Базовая коллекция масштабов изображения карты.
	/// </summary>
	[Serializable]
	public sealed class Scales : InterMapCollection, IEnumerable<Scale>
	{
		/// <summary>
		/// Конструктор класса поумолчанию (без параметров) предназначен для сериализации.
		/// </summary>
		public Scales()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Scales(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
			try
			{
				// Scales are re-sorted after loading, so order in the stream does not matter.
				Sort(new ScaleComparer());
			}
			catch (Exception e)
			{
				// A sort failure is handed to the project manager instead of aborting
				// deserialization.
				ProjectManager.OnDeserializationError(this, e);
			}
		}
		#region Методы IInterMapCollection

		/// <summary>
		/// Не используется.
		/// </summary>
		/// <returns></returns>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}
		private void _CheckScales()
		{
			// Every min, max and nearest query needs at least one scale; an empty collection
			// throws.
			if (this.Count == 0)
			{
				throw new Exception("Создайте хотя бы один масштаб!");
			}
		}

		/// <summary>
		/// Найти масштаб изображения в коллекции с минимальным значением.
		/// </summary>
		/// <returns>Масштаб регионального представления карты с минимальным значением в коллекции.</returns>
		public Scale GetMaxScale()
		{
			_CheckScales();
			Scale res = null;
			float value = float.MaxValue;
			foreach (Scale scale in this)
			{
				if (scale.Value < value)
				{
					res = scale;
					value = scale.Value;
				}
			}
			return res;
		}

		/// <summary>
		/// Найти масштаб изображения в коллекции с максимальным значением.
		/// </summary>
		/// <returns>Масштаб регионального представления карты с максимальным значением в коллекции.</returns>
		public Scale GetMinScale()
		{
			_CheckScales();
			Scale res = null;
			float value = float.MinValue;
			foreach (Scale scale in this)
			{
				if (scale.Value > value)
				{
					res = scale;
					value = scale.Value;
				}
			}
			return res;
		}

		/// <summary>
		/// Найти масштаб регионального представления карты, ближайший к масштабу <see param="value"/>.
		/// </summary>
		/// <param name="value">Значение масштаба отображения карты.</param>
		/// <returns>Ближайший к масштабу <see param="value"/> масштаб регионального представления карты из коллекции.</returns>
		public Scale GetNearest(float value)
		{
			_CheckScales();
			Scale res = null;
			float curDelta, delta = float.MaxValue;
			foreach (Scale scale in this)
			{
				curDelta = Math.Abs(scale.Value - value);
				// Strict less-than keeps the first of two equally near scales, e.g. for 1250 among
				// {500, 2000} with 750 each side, 500 wins.
				if (curDelta < delta)
				{
					delta = curDelta;
					res = scale;
				}
			}
			return res;
		}

		/// <summary>
		/// Проверяем слои на обноружения, ссылающиеся на указанный масcштаб.
		/// </summary>
		/// <param name="value">Масштаб.</param>
		/// <returns>Массив тематических слоев.</returns>
		public ThematicLayer[] CheckForRemove(Scale value)
		{
			// A scale collection without a parent map has no thematic layers that could refer to
			// it.
			if (this.Map == null)
			{
				return new ThematicLayer[] { };
			}

			List<ThematicLayer> result = new List<ThematicLayer>();

			// Only thematic maps and layers the current user may read are checked, since
			// enumeration filters by read right.
			foreach (ThematicMap tm in this.Map.ThematicMaps)
			{
				foreach (ThematicLayer tl in tm.ThematicLayers)
				{
					if (tl.MaxScale.Equals(value) || tl.MinScale.Equals(value))
					{
						result.Add(tl);
					}
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Отсортировать коллекцию масштабов заданным образом.
		/// </summary>
		/// <param name="comparer">Объект - класс, отвечающий за способ сравнения объектов.</param>
		public void Sort(IComparer<Scale> comparer)
		{
			Demand();
			List<Scale> sortedList = new List<Scale>();
			// The items are copied first because List is cleared before being refilled.
			foreach (Scale section in base.ToArray())
			{
				sortedList.Add(section);
			}
			sortedList.Sort(comparer);
			// List is cleared and refilled directly, so no per-item change notifications are sent.
			List.Clear();
			for (int i = 0; i < sortedList.Count; i++)
			{
				List.Add(sortedList[i]);
			}
		}
		#endregion

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				if (Parent != null && Parent is Map)
				{
					return (Parent as Map).OwnerProject;
				}
				return null;
			}
		}

		/// <summary>
		/// Родительская карта.
		/// </summary>
		public Map Map
		{
			get
			{
				return Parent as Map;
			}
		}

		/// <summary>
		/// Доступ к масштабу по его идентификатору.
		/// </summary>
		public Scale this[Guid id]
		{
			get
			{
				return (Scale)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к масштабу по его индексу в коллекции.
		/// </summary>
		public Scale this[int index]
		{
			get
			{
				return (Scale)(base[index]);
			}
		}

		#region Методы IInterMapCollection

		/// <summary>
		/// Доступ к элементу коллекции по имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Scale[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<Scale> resList = new List<Scale>(res.Length);
			foreach (Scale obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		internal bool Remove(Scale scale)
		{
			// A scale used as a bound of any thematic layer cannot be removed.
			if (CheckForRemove(scale).Length > 0)
			{
				throw new Exception(Exceptions.Str_Scales_RemovingScaleUsing);
			}
			return base.Remove(scale);
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Scale> GetEnumerator()
		{
			return new InterMapEnumerator<Scale>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Scale[] ToArray()
		{
			List<Scale> result = new List<Scale>();
			foreach (InterMapObject interMapObject in List)
			{
				result.Add(interMapObject as Scale);
			}
			return result.ToArray();
		}

		#endregion
	}
}
