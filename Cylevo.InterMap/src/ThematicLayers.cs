namespace Cylevo.InterMap
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	using Cylevo.InterMap.Managers;
	using Cylevo.InterMap.Resources;

	/// <summary>
	/// Базовая коллекция тематических слоёв.
	/// </summary>
	[Serializable]
	public sealed class ThematicLayers : InterMapCollection, IEnumerable<ThematicLayer>
	{
		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		internal ThematicLayers()
			: base()
		{
		}

		/// <summary>
		/// Конструктор класса. 
		/// </summary>
		/// <remarks>Для внутреннего пользования.</remarks>
		private ThematicLayers(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
			try
			{
				// An empty stream needs no parent fix-up.
				if (this.Count <= 0)
				{
					return;
				}

				// The slot array is indexed by position in the collection, so each layer keeps its
				// place.
				ThematicLayer[] layers = new ThematicLayer[Count];
				// All layers are visited, readable or not, so every slot is filled.
				foreach (ThematicLayer layer in List)
				{
					// Change notifications are paused so assigning the parent during loading does
					// not fire property changes.
					layer.SupressPropertyChanged();
					// Each layer gets the collection's parent, which is expected to be its
					// thematic map.
					layer.Parent = this.Parent;
					layer.ResumePropertyChanged();

					int index = IndexOf(layer);
					layers[index] = layer;
				}

				// Writes each slot back by index, from last to first.
				for (int index = Count - 1; index >= 0; index--)
				{
					base[index] = layers[index];
				}
			}
			catch (Exception e)
			{
				ProjectManager.OnDeserializationError(this, e);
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
		/// Метод, выполняемый при сериализации.
		/// </summary>
		/// <param name="info">Информация о сериализации</param>
		/// <param name="context">Контекст</param>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Вставить тематический слой по указанному индексу в коллекции.
		/// </summary>
		public void InsertAt(int index, ThematicLayer thematicLayer)
		{
			Demand();

			// An index past the end is reached by padding with null entries up to and including
			// that index, e.g. Count 2 and index 4 adds three nulls, then fills slot 4.
			if (index >= Count)
			{
				for (int i = Count; i <= index; i++)
				{
					Add(null);
				}
			}
			else
			{
				List.Insert(index, null);
			}
			base[index] = thematicLayer;
		}


		/// <summary>
		/// Доступ к тематическому слою по его имени.
		/// </summary>
		/// <param name="name">Имя элемента коллекции.</param>
		/// <returns></returns>
		public new ThematicLayer[] FindByName(string name)
		{
			InterMapObject[] res = base.FindByName(name);
			List<ThematicLayer> resList = new List<ThematicLayer>(res.Length);
			foreach (ThematicLayer obj in res)
			{
				resList.Add(obj);
			}
			return resList.ToArray();
		}

		internal bool Remove(ThematicLayer thematicLayer)
		{
			// _Remove already takes the layer out of the list; the base call then only reports
			// whether it was still present.
			_Remove(thematicLayer);
			return base.Remove(thematicLayer);
		}

		/// <summary>
		/// Перечислитель элементов коллекции.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<ThematicLayer> GetEnumerator()
		{
			return new InterMapEnumerator<ThematicLayer>(this.ToArray());
		}

		/// <summary>
		/// Метод преобразует коллекцию в массив, с учетом прав доступа к тематическим слоям.
		/// </summary>
		/// <returns></returns>
		public ThematicLayer[] ToArray()
		{
			List<ThematicLayer> result = new List<ThematicLayer>();
			foreach (ThematicLayer interMapObject in List)
			{
				if (SecurityManager.HasPermission(interMapObject, ActionType.Read))
				{
					result.Add(interMapObject);
				}
			}
			return result.ToArray();
		}

		#region Методы IMovableCollection

		internal void SetThematicLayersOrder(IDictionary<ThematicLayer, int> order)
		{
			Demand();
			SortedDictionary<int, ThematicLayer> sortedList = new SortedDictionary<int, ThematicLayer>();
			// Each layer is placed by the position given in the dictionary; two layers with the
			// same position make SortedDictionary throw.
			foreach (ThematicLayer thematLayer in order.Keys)
			{
				sortedList.Add(order[thematLayer], thematLayer);
			}

			// Layers missing from the dictionary are dropped from the collection when it is
			// rebuilt.
			List.Clear();
			foreach (int index in sortedList.Keys)
			{
				List.Add(sortedList[index]);
			}
		}

		internal void MoveThematicLayer(ThematicLayer thematicLayer, int shift)
		{
			Demand();

			int currentIndex = this.List.IndexOf(thematicLayer);
			int newIndex = currentIndex + shift;

			// The layer is removed first, so the target index refers to the shortened list.
			this.List.Remove(thematicLayer);
			if (shift > 0)
			{
				// A shift past either end is clamped, so the layer ends up last or first, e.g.
				// index 1 with shift 10 in four layers goes to index 3.
				newIndex = Math.Min(newIndex, this.Count);
				this.List.Insert(newIndex, thematicLayer);
			}
			else
			{
				newIndex = Math.Max(newIndex, 0);
				this.List.Insert(newIndex, thematicLayer);
			}
		}

		internal void RecalcColors()
		{
			foreach (ThematicLayer thematicLayer in this)
			{
				if (thematicLayer != null)
				{
					// Each layer's placer color follows its order, offset by
					// ThematicMap.START_COLOR.
					thematicLayer.PlacerColor = thematicLayer.Order + ThematicMap.START_COLOR;
				}
			}
			foreach (ThematicLayer placerLayer in this)
			{
				// Walks backwards because placer objects are removed during the loop.
				for (int i = placerLayer.PlacerObjects.Length - 1; i >= 0; i--)
				{
					ThematicLayer inLayer = placerLayer.PlacerObjects[i];
					// A layer may only place objects from layers with an order no higher than its
					// own; others are dropped.
					if (inLayer.Order > placerLayer.Order)
					{
						placerLayer.RemovePlacerObject(inLayer);
					}
				}
				placerLayer.RecalcPlacerObjects();
			}
		}

		/// <summary>
		/// Удалить тематический слой по индексу в коллекции.
		/// </summary>
		/// <param name="index">Индекс тематического слоя.</param>
		public override void RemoveAt(int index)
		{
			// The layer is looked up through the indexer, so the index counts all items, not only
			// readable ones.
			_Remove(this[index]);
		}

		private void _Remove(object value)
		{
			Demand();
			ThematicLayer thematicLayer = value as ThematicLayer;
			// Every other layer first stops referring to the removed layer as a placer object.
			foreach (ThematicLayer pl in this)
			{
				pl.RemovePlacerObject(thematicLayer);
			}

			// The thematic map is taken before removal so it can still be notified afterwards.
			ThematicMap thematicMap = thematicLayer.ThematicMap;
			base.Remove(thematicLayer);

			// Colors and placer links depend on order, so they are recomputed once the layer is
			// gone.
			RecalcColors();

			thematicMap.OnPropertyChanged("_Remove");
		}
		#endregion

		#region IInterMapCollection Members
		/// <summary>
		/// Проект-владелец коллекции.
		/// </summary>
		public override Project OwnerProject
		{
			get
			{
				// Thematic layers belong to a thematic map and take their project from it.
				if (Parent != null && Parent is ThematicMap)
				{
					return (Parent as ThematicMap).OwnerProject;
				}
				return null;
			}
		}
		/// <summary>
		/// Доступ к тематическому слою по его идентификатору.
		/// </summary>
		public ThematicLayer this[Guid id]
		{
			get
			{
				return (ThematicLayer)(base[id]);
			}
		}

		/// <summary>
		/// Доступ к тематическому слою по его индексу в коллекции.
		/// </summary>
		public ThematicLayer this[int index]
		{
			get
			{
				return (ThematicLayer)(base[index]);
			}
		}


		#endregion
	}
}
