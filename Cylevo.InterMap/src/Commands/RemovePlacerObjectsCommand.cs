/*
 * Undoable edit command that detaches each layer in PlacerObjectsToRemove from the target
 * ThematicLayer. Execute records every layer it has removed. Cancel, or a failure partway through
 * Execute, re-attaches exactly those layers through AddPlacerObject before the base class events
 * report the outcome.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда удаления полигонов картоидов их картоида.
	/// </summary>
	public class RemovePlacerObjectsCommand : Cylevo.Sys.EditCommandBase
	{
		/// <summary>
		/// Only Execute fills this list, so Cancel relies on Execute having run first.
		/// </summary>
		private List<ThematicLayer> removedPlacerObjects;

		private ThematicLayer[] placerObjects;
		/// <summary>
		/// Коллекция удаляемых плейсер объектов.
		/// </summary>
		public ThematicLayer[] PlacerObjectsToRemove
		{
			get { return placerObjects; }
			set { placerObjects = value; }
		}

		private ThematicLayer thematicLayer;
		/// <summary>
		/// Тематический слой из которого удаляетятся.
		/// </summary>
		public ThematicLayer ThematicLayer
		{
			get { return thematicLayer; }
			set { thematicLayer = value; }
		}

		private void AddRemoved()
		{
			foreach (ThematicLayer tl in removedPlacerObjects)
			{
				thematicLayer.AddPlacerObject(tl);
			}
		}
		protected override void Cancel()
		{
			OnBeforeCancel();
			try
			{
				AddRemoved();
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}
		public override void Execute()
		{
			OnBeforeExecute();
			try
			{
				removedPlacerObjects = new List<ThematicLayer>();
				foreach (ThematicLayer tl in placerObjects)
				{
					thematicLayer.RemovePlacerObject(tl);
					removedPlacerObjects.Add(tl);
				}
				OnExecuted();
			}
			catch (Exception ex)
			{
				// Re-attaches only the layers removed before the failure. The layer whose
				// RemovePlacerObject threw was never recorded.
				AddRemoved();
				OnError(ex);
			}
		}
	}
}
