/*
 * Undoable edit command that attaches each layer in PlacerObjectsToAdd to the target ThematicLayer
 * through AddPlacerObject. Execute records every layer it has attached. Cancel, or a failure
 * partway through Execute, uses that record to detach exactly those layers again before the base
 * class events report the outcome.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда добавления полигона картоида в картоид.
	/// </summary>
	public class AddPlacerObjectsCommand: Sys.EditCommandBase
	{
		/// <summary>
		/// Only Execute fills this list, so RemoveAdded and Cancel rely on Execute having run
		/// first.
		/// </summary>
		private List<ThematicLayer> addedPlacerObjects;

		private ThematicLayer[] placerObjects;
		/// <summary>
		/// Коллекция добавляемых плейсер объектов.
		/// </summary>
		public ThematicLayer[] PlacerObjectsToAdd
		{
			get { return placerObjects; }
			set { placerObjects = value; }
		}

		private ThematicLayer thematicLayer;
		/// <summary>
		/// Тематический слой в который добавляюется.
		/// </summary>
		public ThematicLayer ThematicLayer
		{
			get { return thematicLayer; }
			set { thematicLayer = value; }
		}

		private void RemoveAdded()
		{
			foreach (ThematicLayer tl in addedPlacerObjects)
			{
				thematicLayer.RemovePlacerObject(tl);
			}
		}
		protected override void Cancel()
		{
			OnBeforeCancel();
			try
			{
				RemoveAdded();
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
				addedPlacerObjects = new List<ThematicLayer>();
				foreach (ThematicLayer tl in placerObjects)
				{
					thematicLayer.AddPlacerObject(tl);
					addedPlacerObjects.Add(tl);
				}
				OnExecuted();
			}
			catch (Exception ex)
			{
				// Rolls back only the layers attached before the failure. The layer whose
				// AddPlacerObject threw never reached the list.
				RemoveAdded();
				OnError(ex);
			}
		}
	}
}
