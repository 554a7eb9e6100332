/*
 * Undoable command that sets Enabled on every layer in ThematicLayers to NewEnable. Execute
 * snapshots each layer's previous Enabled value into oldEnables before changing any. Cancel and a
 * failed Execute both write those snapshots back.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда установки видимости слоёв.
	/// </summary>
	public class SetThematicLayersEnableCommand: Sys.EditCommandBase
	{
		private ThematicLayer[] thematicLayers;
		/// <summary>
		/// Коллекция переключаемых слоёв.
		/// </summary>
		public ThematicLayer[] ThematicLayers
		{
			get { return thematicLayers; }
			set { thematicLayers = value; }
		}


		/// <summary>
		/// Enables layers unless the caller sets NewEnable to false.
		/// </summary>
		private bool newEnable = true;
		/// <summary>
		/// Новое значения видимости слоёв.
		/// </summary>
		public bool NewEnable
		{
			get { return newEnable; }
			set { newEnable = value; }
		}


		/// <summary>
		/// Keyed by layer instance and rebuilt on every Execute.
		/// </summary>
		private Dictionary<ThematicLayer, bool> oldEnables;

		private void StoreProperties()
		{
			oldEnables = new Dictionary<ThematicLayer, bool>();
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				oldEnables.Add(thematicLayer, thematicLayer.Enabled);
			}
		}

		private void SetProperties()
		{
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				thematicLayer.Enabled = newEnable;
			}
		}

		private void RestoreProperties()
		{
			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				// The lookup is by layer instance, so ThematicLayers must still hold the same
				// layers as when Execute ran.
				thematicLayer.Enabled = oldEnables[thematicLayer];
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
