/*
 * Extends the generic object-properties command with four layer fields: minimum and maximum scale,
 * tooltip rule and object class. Assigning ThematicLayer seeds every New* value from the layer's
 * current state, so callers change only the fields they set afterwards. Each override calls its
 * base first and then stores, applies or restores the same four fields on the layer.
 */
using System;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда установки тематического слоя.
	/// </summary>
	public class SetThematicLayerPropertiesCommand : SetInterMapObjectPropertiesCommand
	{
		private ThematicLayer thematicLayer;
		/// <summary>
		/// Тематический слой.
		/// </summary>
		public ThematicLayer ThematicLayer
		{
			get { return thematicLayer; }
			// Set ThematicLayer before any New* property, because this setter overwrites all four
			// with the layer's current values. A null value fails on the first read.
			set
			{
				thematicLayer = value;
				InterMapObject = value;

				newMinScale = value.MinScale;
				newMaxScale = value.MaxScale;
				newToolTipRule = value.ToolTipRule;
				newObjectClass = value.ObjectClass;
			}
		}

		private Scale newMinScale;
		/// <summary>
		/// Минимальный масштаб.
		/// </summary>
		public Scale NewMinScale
		{
			get { return newMinScale; }
			set { newMinScale = value; }
		}

		private Scale newMaxScale;
		/// <summary>
		/// Максимальный масштаб.
		/// </summary>
		public Scale NewMaxScale
		{
			get { return newMaxScale; }
			set { newMaxScale = value; }
		}

		private string newToolTipRule = String.Empty;
		/// <summary>
		/// Правило ToolTip.
		/// </summary>
		public string NewToolTipRule
		{
			get { return newToolTipRule; }
			set { newToolTipRule = value; }
		}

		private ObjectClass newObjectClass;
		/// <summary>
		/// Класс фич.
		/// </summary>
		public ObjectClass NewObjectClass
		{
			get { return newObjectClass; }
			set { newObjectClass = value;}
		}


		private Scale oldMinScale;
		private Scale oldMaxScale;
		private string oldToolTipRule = String.Empty;
		private ObjectClass oldObjectClass;

		/// <summary>
		/// Запомнить исходные свойства.
		/// </summary>
		protected override void StoreProperties()
		{
			// The old values must be captured before SetProperties runs, because RestoreProperties
			// writes them back.
			base.StoreProperties();
			oldMinScale = thematicLayer.MinScale;
			oldMaxScale = thematicLayer.MaxScale;
			oldToolTipRule = thematicLayer.ToolTipRule;
			oldObjectClass = thematicLayer.ObjectClass;
		}
		/// <summary>
		/// Установить требуемые свойства.
		/// </summary>
		protected override void SetProperties()
		{	
			base.SetProperties();
			// All four fields are written in the same order as RestoreProperties writes them.
			thematicLayer.MinScale = newMinScale;
			thematicLayer.MaxScale = newMaxScale;
			thematicLayer.ToolTipRule = newToolTipRule;
			thematicLayer.ObjectClass = newObjectClass;
		}
		/// <summary>
		/// Восстановить исходные свойства.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			thematicLayer.MinScale = oldMinScale;
			thematicLayer.MaxScale = oldMaxScale;
			thematicLayer.ToolTipRule = oldToolTipRule;
			thematicLayer.ObjectClass = oldObjectClass;
		}
	}
}
