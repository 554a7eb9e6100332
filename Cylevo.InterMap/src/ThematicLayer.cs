using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Тематический слой: класс объектов, отображаемый на тематической карте в заданном
	/// диапазоне масштабов, со слоями, подписи которых не должны перекрывать его объекты.
	/// </summary>
	[Serializable]
	public sealed class ThematicLayer : ProtectedObject
	{
		ObjectClass _objectClass;
		Scale _minScale;
		Scale _maxScale;
		string _toolTipRule = string.Empty;
		string _popupTemplate;
		string _wmsCapabilities;
		PlacerElements _placerElements;
		int _placerColor = ThematicMap.START_COLOR;

		#region serialization

		ThematicLayer(SerializationInfo information, StreamingContext context) : base(information, context)
		{
			try
			{
				_objectClass = information.GetValue("ObjectClass", typeof(ObjectClass)) as ObjectClass;
				_minScale = information.GetValue("MinScale", typeof(Scale)) as Scale;
				_maxScale = information.GetValue("MaxScale", typeof(Scale)) as Scale;
				information.TryGetValue("ToolTipRule", ref _toolTipRule);
				information.TryGetValue("PopupTemplate", ref _popupTemplate);
				information.TryGetValue("WmsCapabilities", ref _wmsCapabilities);
				AdditionalFilter = information.TryGetValue("AdditionalFilter", (string)null);
				DrawOrderCriteria = information.TryGetValue("DrawOrderCriteria", (string)null);
				information.TryGetValue("PlacerElements", ref _placerElements);
			}
			catch (Exception exc)
			{
				ProjectManager.OnDeserializationError(this, exc);
			}
		}

		/// <summary>
		/// Сериализует тематический слой. Цвет в маске расстановщика не сохраняется: он
		/// вычисляется по порядку слоя после загрузки.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("ObjectClass", _objectClass);
			info.AddValue("MinScale", _minScale);
			info.AddValue("MaxScale", _maxScale);
			info.AddValue("ToolTipRule", _toolTipRule);
			info.AddValue("PopupTemplate", _popupTemplate);
			info.AddValue("WmsCapabilities", _wmsCapabilities);
			info.AddValue("AdditionalFilter", AdditionalFilter);
			info.AddValue("DrawOrderCriteria", DrawOrderCriteria);
			info.AddValue("PlacerElements", _placerElements);
		}

		#endregion

		/// <summary>
		/// Создаёт тематический слой, видимый в диапазоне масштабов новой карты (от 1:10 до 1:1e9).
		/// </summary>
		public ThematicLayer()
		{
			IsConstructingOrCloning = true;

			Name = ObjectNames.STR_ThematicLayer_Name;
			_minScale = new Scale { Value = Scale.MAX_SCALE };
			_maxScale = new Scale { Value = Scale.MIN_SCALE };
			_placerElements = new PlacerElements();

			IsConstructingOrCloning = false;
		}

		/// <summary>
		/// Тематическая карта, которой принадлежит слой.
		/// </summary>
		public ThematicMap ThematicMap => Parent as ThematicMap ?? Parent?.Parent as ThematicMap;

		/// <summary>
		/// Проект-владелец слоя.
		/// </summary>
		public override Project OwnerProject => ThematicMap?.OwnerProject;

		/// <summary>
		/// Отображаемый класс объектов.
		/// </summary>
		public ObjectClass ObjectClass
		{
			get { return _objectClass; }
			internal set
			{
				if (_objectClass == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_objectClass = value;
				OnPropertyChanged("ObjectClass");
			}
		}

		/// <summary>
		/// Наименьший масштаб (наибольший знаменатель), при котором слой ещё отображается.
		/// </summary>
		public Scale MinScale
		{
			get { return _minScale; }
			internal set
			{
				if (_minScale == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_minScale = value;
				OnPropertyChanged("MinScale");
			}
		}

		/// <summary>
		/// Наибольший масштаб (наименьший знаменатель), с которого слой отображается.
		/// </summary>
		public Scale MaxScale
		{
			get { return _maxScale; }
			internal set
			{
				if (_maxScale == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_maxScale = value;
				OnPropertyChanged("MaxScale");
			}
		}

		/// <summary>
		/// Правило формирования всплывающей подсказки.
		/// </summary>
		public string ToolTipRule
		{
			get { return _toolTipRule; }
			internal set
			{
				if (_toolTipRule == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_toolTipRule = value;
				OnPropertyChanged(false, "ToolTipRule");
			}
		}

		/// <summary>
		/// Шаблон всплывающего окна объекта.
		/// </summary>
		public string PopupTemplate
		{
			get { return _popupTemplate; }
			internal set
			{
				if (_popupTemplate == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_popupTemplate = value;
				OnPropertyChanged(false, "PopupTemplate");
			}
		}

		/// <summary>
		/// Описание слоя для WMS (GetCapabilities).
		/// </summary>
		public string WmsCapabilities
		{
			get { return _wmsCapabilities; }
			internal set
			{
				if (_wmsCapabilities == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_wmsCapabilities = value;
				OnPropertyChanged(false, "WmsCapabilities");
			}
		}

		/// <summary>
		/// Дополнительный фильтр объектов слоя (объединяется с фильтром класса объектов через AND).
		/// </summary>
		public string AdditionalFilter { get; set; }

		/// <summary>
		/// Порядок отрисовки объектов: "Поле", "Поле ASC" или "Поле DESC".
		/// </summary>
		public string DrawOrderCriteria { get; set; }

		/// <summary>
		/// Порядковый номер слоя в тематической карте (-1, если слой не принадлежит карте).
		/// </summary>
		public int Order
		{
			get
			{
				ThematicMap thematicMap = ThematicMap;
				return thematicMap == null ? -1 : thematicMap.ThematicLayers.IndexOf(this);
			}
		}

		/// <summary>
		/// Цвет слоя в маске расстановщика подписей (ARGB).
		/// </summary>
		public int PlacerColor
		{
			get { return _placerColor; }
			internal set { _placerColor = value; }
		}

		/// <summary>
		/// Слои, подписи этого слоя не должны перекрывать их объекты.
		/// </summary>
		public ThematicLayer[] PlacerObjects
		{
			get
			{
				ThematicLayer[] result = new ThematicLayer[_placerElements.Count];
				_placerElements.CopyTo(result, 0);
				return result;
			}
		}

		/// <summary>
		/// Маска цветов слоёв <see cref="PlacerObjects"/> (индекс — младшие 16 бит цвета).
		/// </summary>
		public bool[] PlacerObjectsMaskArray
		{
			get { return _placerElements.MaskArray; }
		}

		internal void AddPlacerObject(ThematicLayer thematicLayer)
		{
			if (_placerElements.Contains(thematicLayer))
				return;

			SecurityManager.Demand(this, ActionType.Edit);
			_placerElements.Add(thematicLayer);
			OnPropertyChanged("PlacerObjects");
		}

		internal void RemovePlacerObject(ThematicLayer thematicLayer)
		{
			if (!_placerElements.Contains(thematicLayer))
				return;

			SecurityManager.Demand(this, ActionType.Edit);
			_placerElements.Remove(thematicLayer);
			OnPropertyChanged("PlacerObjects");
		}

		/// <summary>
		/// Пересчитывает маску цветов после изменения цветов слоёв.
		/// </summary>
		internal void RecalcPlacerObjects()
		{
			_placerElements.RecalcPlacerElements();
		}

		/// <summary>
		/// Создаёт список слоёв расстановщика, если он не был загружен.
		/// </summary>
		internal void CreatePlacerElements()
		{
			if (_placerElements == null)
				_placerElements = new PlacerElements();
		}

		/// <summary>
		/// Клонирование тематического слоя не поддерживается.
		/// </summary>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}

		///<inheritdoc />
		protected override Bitmap CreatePreview(Size size)
		{
			if (_objectClass != null && _objectClass.Symbol != null)
				return CreateBitmapForTreeView(_objectClass.Symbol, size);
			return Images.Type_ThematicObject;
		}
	}
}
