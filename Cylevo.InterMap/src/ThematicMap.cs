using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Тематическая карта: упорядоченный набор тематических слоёв карты с цветами фона и подсветки.
	/// </summary>
	[Serializable]
	public sealed class ThematicMap : ProtectedObject
	{
		/// <summary>
		/// Цвет маски расстановщика для слоя с порядковым номером 0; слой с номером n рисуется в
		/// маску цветом START_COLOR + n (непрозрачный, младшие 16 бит — номер слоя).
		/// </summary>
		public const int START_COLOR = -16777216;

		readonly ThematicLayers _thematicLayers;
		Color _backColor = Color.White;
		Color _highlightColor = Color.Magenta;
		bool _translateToTranslit;

		#region serialization

		ThematicMap(SerializationInfo information, StreamingContext context) : base(information, context)
		{
			try
			{
				_thematicLayers = information.GetValue("ThematicLayers", typeof(ThematicLayers)) as ThematicLayers;
				_thematicLayers.Parent = this;
				information.TryGetValue("BackColor", ref _backColor);
				information.TryGetValue("HighlightColor", ref _highlightColor);
				information.TryGetValue("TranslateToTranslit", ref _translateToTranslit);
			}
			catch (Exception exc)
			{
				ProjectManager.OnDeserializationError(this, exc);
			}
		}

		/// <summary>
		/// Сериализует тематическую карту.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("BackColor", _backColor);
			info.AddValue("HighlightColor", _highlightColor);
			info.AddValue("TranslateToTranslit", _translateToTranslit);
			info.AddValue("ThematicLayers", _thematicLayers);
		}

		#endregion

		/// <summary>
		/// Создаёт пустую тематическую карту.
		/// </summary>
		public ThematicMap()
		{
			IsConstructingOrCloning = true;

			Name = ObjectNames.STR_ThematicMap_Name;
			_thematicLayers = new ThematicLayers { Parent = this };

			IsConstructingOrCloning = false;
		}

		/// <summary>
		/// Карта, которой принадлежит тематическая карта.
		/// </summary>
		public Map Map => Parent as Map ?? Parent?.Parent as Map;

		/// <summary>
		/// Проект-владелец тематической карты.
		/// </summary>
		public override Project OwnerProject => Map?.OwnerProject;

		/// <summary>
		/// Тематические слои в порядке отрисовки.
		/// </summary>
		public ThematicLayers ThematicLayers
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _thematicLayers;
			}
		}

		/// <summary>
		/// Цвет фона карты.
		/// </summary>
		public Color BackColor
		{
			get { return _backColor; }
			internal set
			{
				if (_backColor == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_backColor = value;
				OnPropertyChanged("BackColor");
			}
		}

		/// <summary>
		/// Цвет подсветки выделенных объектов.
		/// </summary>
		public Color HighlightColor
		{
			get { return _highlightColor; }
			internal set
			{
				if (_highlightColor == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_highlightColor = value;
				OnPropertyChanged("HighlightColor");
			}
		}

		/// <summary>
		/// Выводить подписи транслитом.
		/// </summary>
		public bool TranslateToTranslit
		{
			get { return _translateToTranslit; }
			internal set
			{
				if (_translateToTranslit == value)
					return;

				SecurityManager.Demand(this, ActionType.Edit);
				_translateToTranslit = value;
				OnPropertyChanged("TranslateToTranslit");
			}
		}

		/// <summary>
		/// Клонирование тематической карты не поддерживается.
		/// </summary>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}

		internal override InterMapObject[] GetChildren()
		{
			List<InterMapObject> list = new List<InterMapObject>(base.GetChildren());
			foreach (ThematicLayer thematicLayer in _thematicLayers)
			{
				list.Add(thematicLayer);
				list.AddRange(thematicLayer.GetChildren());
			}
			return list.ToArray();
		}

		///<inheritdoc />
		protected override Bitmap CreatePreview(Size size)
		{
			return Images.Type_ThematicMap;
		}
	}
}
