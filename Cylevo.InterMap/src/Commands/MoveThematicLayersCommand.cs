using System;
using System.Collections.Generic;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{ 	
	/// <summary>
	/// Moves each listed layer by Shift within ThematicLayers. Undo restores the saved order of the
	/// whole collection.
	/// </summary>
	public class MoveThematicLayersCommand: Sys.EditCommandBase
	{
		private ThematicLayer[] thematicLayersToMove;
		/// <summary>
		/// Коллекция тематических слоёв для перемещения.
		/// </summary>
		public ThematicLayer[] ThematicLayersToMove
		{
			get { return thematicLayersToMove; }
			set { thematicLayersToMove = value; }
		}

		private int shift;
		/// <summary>
		/// Сдвиг слоёв. 
        /// Если &gt; 0 - вверх по списку,
		///  &lt; 0 - вниз.
		/// Если слои уже на краю, движение не осуществляется.
		/// </summary>
		public int Shift
		{
			get { return shift; }
			set { shift = value; }
		}

		private ThematicLayers thematicLayers;
		/// <summary>
		/// Коллекция тематических слоёв.
		/// </summary>
		public ThematicLayers ThematicLayers
		{
			get { return thematicLayers; }
			set { thematicLayers = value; }
		}

		private void MoveThematicLayers(int shift)
		{
			foreach (ThematicLayer tl in thematicLayersToMove)
			{
				thematicLayers.MoveThematicLayer(tl, shift);
			}
		}

		/// <summary>
		/// Holds the order of every layer in the collection, not only the moved ones, so undo does
		/// not depend on how each move affected the rest.
		/// </summary>
		private Dictionary<ThematicLayer, int> oldOrder;
		protected override void Cancel()
		{
			OnBeforeCancel();
			try
			{
				thematicLayers.SetThematicLayersOrder(oldOrder);
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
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
				// The snapshot is taken before any move, so both rollback and Cancel return to the
				// order that held before Execute.
				oldOrder = new Dictionary<ThematicLayer, int>();
				foreach (ThematicLayer thematicLayer in thematicLayers)
				{
					oldOrder.Add(thematicLayer, thematicLayer.Order);
				}

				MoveThematicLayers(shift);
				OnExecuted();
			}
			catch (Exception ex)
			{
				thematicLayers.SetThematicLayersOrder(oldOrder);
				OnError(ex);
			}
		}
	}
}
