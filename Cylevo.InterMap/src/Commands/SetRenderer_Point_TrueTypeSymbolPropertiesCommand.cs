using Cylevo.InterMap;
using System.Drawing.Drawing2D;


namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets renderer true type symbol properties command.</summary>
	public class SetRenderer_Point_TrueTypeSymbolPropertiesCommand : SetRendererPropertiesCommand
	{
		private Renderer_Point_TrueTypeSymbol renderer;
		private int newCharNumber;
		private Matrix newTransform;
		/// <summary>
		/// The rotate settings are held by reference, so changing their center or angle through a
		/// SetRotateSettingsPropertiesCommand also changes what this command restores.
		/// </summary>
		private Renderer.RotateSettings newRotateSettings;
		private int oldCharNumber;
		private Matrix oldTransform;
		private Renderer.RotateSettings oldRotateSettings;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Point_TrueTypeSymbol Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				base.Renderer = value;
				// The char number, transform and rotate settings are copied from the renderer, so
				// execute changes only the ones the caller overrides.
				newCharNumber = value.CharNumber;
				newTransform = value.Transform;
				newRotateSettings = value.RotateSettings;
			}
		}

		/// <summary>Gets or sets the new char number.</summary>
		/// <value>The new char number.</value>
		public int NewCharNumber
		{
			get { return newCharNumber; }
			set { newCharNumber = value; }
		}

		/// <summary>Gets or sets the new transform.</summary>
		/// <value>The new transform.</value>
		public Matrix NewTransform
		{
			get { return newTransform; }
			set { newTransform = value; }
		}

		/// <summary>Gets or sets the new rotate settings.</summary>
		/// <value>The new rotate settings.</value>
		public Renderer.RotateSettings NewRotateSettings
		{
			get { return newRotateSettings; }
			set { newRotateSettings = value; }
		}

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			base.StoreProperties();
			oldCharNumber = renderer.CharNumber;
			// Transform is a Matrix reference, so undo restores the same object; any change made
			// to it in place is not reverted.
			oldTransform = renderer.Transform;
			oldRotateSettings = renderer.RotateSettings;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			renderer.CharNumber = newCharNumber;
			// The renderer gets the very Matrix instance held in newTransform, so later changes to
			// that instance also change the renderer.
			renderer.Transform = newTransform;
			renderer.RotateSettings = newRotateSettings;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			renderer.CharNumber = oldCharNumber;
			renderer.Transform = oldTransform;
			renderer.RotateSettings = oldRotateSettings;
		}
	}
}
