/*
 * Undoable command that gives every layer in ThematicLayers the same NewMinScale and NewMaxScale.
 * Execute records each layer's previous minimum and maximum in two dictionaries before writing.
 * Cancel and a failed Execute copy those values back to every layer.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда установки масштба слоёв.
	/// </summary>
	public class SetThematicLayersScaleRangeCommand: Sys.EditCommandBase
	{
		private ThematicLayer[] thematicLayers;
		/// <summary>
		/// Коллекция изменяемых слоёв.
		/// </summary>
		public ThematicLayer[] ThematicLayers
		{
			get { return thematicLayers; }
			set { thematicLayers = value; }
		} 
		
		private Scale newMinScale;
		/// <summary>
		/// Новый минимальный масштаб.
		/// </summary>
		public Scale NewMinScale
		{
			get { return newMinScale; }
			set { newMinScale = value; }
		}

		private Scale newMaxScale;
		/// <summary>
		/// Новый максимальный масштаб.
		/// </summary>
		public Scale NewMaxScale
		{
			get { return newMaxScale; }
			set { newMaxScale = value; }
		}

		/// <summary>
		/// Both dictionaries are keyed by layer instance and rebuilt on every Execute, so they
		/// always describe the latest run.
		/// </summary>
		private Dictionary<ThematicLayer, Scale> oldMinScales;
		private Dictionary<ThematicLayer, Scale> oldMaxScales;

		private void StoreProperties()
		{
			oldMinScales = new Dictionary<ThematicLayer, Scale>();
			oldMaxScales = new Dictionary<ThematicLayer, Scale>();
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				oldMinScales.Add(thematicLayer, thematicLayer.MinScale);
				oldMaxScales.Add(thematicLayer, thematicLayer.MaxScale);
			}
		}

		private void SetProperties()
		{
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				// Minimum is written before maximum for each layer. If a setter throws, the catch
				// in Execute restores every layer from the snapshot, including layers that were
				// not changed yet.
				thematicLayer.MinScale = newMinScale;
				thematicLayer.MaxScale = newMaxScale;
			}
		}

		private void RestoreProperties()
		{
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				// The lookup is by layer instance, so ThematicLayers must still hold the same
				// layers as when Execute ran.
				thematicLayer.MinScale = oldMinScales[thematicLayer];
				thematicLayer.MaxScale = oldMaxScales[thematicLayer];
			}
		}

		/// <summary>
		/// Выполнить команду.
		/// </summary>
		public override void Execute()
		{
			OnBeforeExecute();
			try
			{
				StoreProperties();
				SetProperties();
				OnExecuted();
			}
			catch (Exception ex)
			{
				RestoreProperties();
				OnError(ex);
			}
		}

		/// <summary>
		/// Отменить команду.
		/// </summary>
		protected override void Cancel()
		{
			OnBeforeCancel();
			try
			{
				RestoreProperties();
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}
	}
}
