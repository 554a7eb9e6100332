using System.Drawing;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
	/// <summary>Set rotate settings properties command.</summary>
	public class SetRotateSettingsPropertiesCommand : EditCommandBase
	{
		/// <summary>
		/// This command works on a RotateSettings object rather than a renderer, so it derives from
		/// EditCommandBase directly rather than the renderer command base.
		/// </summary>
		private Renderer.RotateSettings rotateSettings;
		private PointF oldCenter = new PointF(0f, 0f);
		private string oldAngleValue  = null;
		private PointF newCenter = new PointF(0, 0);
		private string newAngleValue;

		/// <summary>Gets or sets the new angle value.</summary>
		/// <value>The new angle value.</value>
		public string NewAngleValue
		{
			get { return newAngleValue; }
			set { newAngleValue = value; }
		}

		/// <summary>Gets or sets the new center.</summary>
		/// <value>The new center.</value>
		public PointF NewCenter
		{
			get { return newCenter; }
			set { newCenter = value; }
		}

		/// <summary>Gets or sets the rotate settings.</summary>
		/// <value>The rotate settings.</value>
		public Renderer.RotateSettings RotateSettings
		{
			get { return rotateSettings; }
			set
			{
				rotateSettings = value;
				// Setting RotateSettings resets NewCenter and NewAngleValue to its current values,
				// so assign it before them.
				newCenter = rotateSettings.Center;
				newAngleValue = rotateSettings.AngleValue;
			}
		}

		/// <summary>Stores the properties to be used during execution.</summary>
		private void StoreProperties()
		{
			oldCenter = rotateSettings.Center;
			oldAngleValue = rotateSettings.AngleValue;
		}

		/// <summary>Sets the properties in rotate settings.</summary>
		private void SetProperties()
		{
			rotateSettings.Center = newCenter;
			rotateSettings.AngleValue = newAngleValue;
		}

		/// <summary>Restores the modified properties.</summary>
		private void RestoreProperties()
		{
			rotateSettings.Center = oldCenter;
			rotateSettings.AngleValue = oldAngleValue;
		}

		/// <summary>Cancels this instance.</summary>
		protected override void Cancel()
		{
			RestoreProperties();
		}

		/// <summary>Executes this command. Store properties to be modified in other protected method.</summary>
		public override void Execute()
		{
			try
			{
				// Storing comes before setting, so Cancel can still restore the old values if
				// SetProperties throws partway through.
				OnBeforeExecute();
				StoreProperties();
				SetProperties();
				OnExecuted();
			}
			catch (System.Exception exception)
			{
				// The error is reported first, and then Cancel restores both values, so a failure
				// leaves the settings as they were.
				OnError(exception);
				Cancel();
			}
		}
	}
}
