namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	/// <summary>
	/// Базовая коллекция условных знаков.
	/// </summary>
	[Serializable]
	public sealed class Symbols : InterMapCollection, IEnumerable<Symbol>
	{
		/// <summary>
		/// Конструктор класса поумолчанию (без параметров) предназначен для сериализации.
		/// </summary>
		/// <remarks>Методы, вызываемые в рамках закрытого доступа, запрещено запускать в публичных конструкторах, 
		/// чтобы не нарушать чистоту кода (не нарушать прицип "Pure Constructors".</remarks>
		public Symbols()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private Symbols(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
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

		/// <summary>
		/// Добавить в коллекцию перечисление условных знаков.
		/// </summary>
		/// <param name="symbols">Перечисление добавляемых условных знаков.</param>
		public void AddRange(IEnumerable<Symbol> symbols)
		{
			// The whole range is added in one step and raises a single change event carrying all
			// added symbols.
			Demand();
			bool isChanged = false;
			List<InterMapObject> _list = new List<InterMapObject>();
			foreach (Symbol symbol in symbols)
			{
				_list.Add(symbol);
			}
			InterMapObject[] values = _list.ToArray();
			// An empty input changes nothing and raises no event.
			if (values.Length > 0)
			{
				// Duplicates are not filtered, so a symbol already present is added again.
				this.List.AddRange(values);
				isChanged = true;
			}
			if (isChanged)
			{
				OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, values));
			}
		}

		/// <summary>
		/// Удалить из коллекции перечисление условных знаков.
		/// </summary>
		/// <param name="symbols">Перечисление удаляемых условных знаков.</param>
		public void RemoveRange(IEnumerable<Symbol> symbols)
		{
			Demand();
			bool isChanged = false;
			List<InterMapObject> _list = new List<InterMapObject>();
			foreach (Symbol symbol in symbols)
			{
				_list.Add(symbol);
			}
			InterMapObject[] values = _list.ToArray();
			// The event below carries the full input, including symbols that were not in the
			// collection.
			foreach (Symbol value in values)
			{
				// Symbols not present are skipped; if none were present no event is raised.
				if (this.List.Contains(value))
				{
					// Only the first occurrence of a duplicated symbol is removed.
					this.List.Remove(value);
					isChanged = true;
				}
			}
			if (isChanged)
			{
				OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, values));
			}
		}

		/// <summary>
		/// Доступ к условному символу по его идентификатору.
		/// </summary>
		public Symbol this[Guid id]
		{
			get
			{
				return (Symbol)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к условному символу по его индексу в коллекции.
		/// </summary>
		public Symbol this[int index]
		{
			get
			{
				return (Symbol)(base[index]);
			}
		}

		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				if (Parent != null)
				{
					return Parent as Project;
				}
				return null;
			}
		}

		/// <summary>
		/// Доступ к условному знаку по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new Symbol[] FindByName(string name)
		{
			// The name must match exactly; partial matching is off.
			return FindByName(name, false);
		}

		/// <summary>
		/// Доступ к условному знаку по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <param name="partial">Использование частичного имени.</param>
		/// <returns></returns>
		public new Symbol[] FindByName(string name, bool partial)
		{
			InterMapObject[] res = base.FindByName(name, partial);
			List<Symbol> resList = new List<Symbol>(res.Length);
			foreach (Symbol obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<Symbol> GetEnumerator()
		{
			return new InterMapEnumerator<Symbol>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив.
		/// </summary>
		/// <returns></returns>
		public Symbol[] ToArray()
		{
			List<Symbol> result = new List<Symbol>();
			foreach (InterMapObject interMapObject in List)
			{
				// Non-Symbol items become null entries.
				result.Add(interMapObject as Symbol);
			}
			return result.ToArray();
		}

		#endregion
	}
}
