namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets renderer properties command.</summary>
	public class SetRenderer_Point_DynamicTextPropertiesCommand : SetRendererPropertiesCommand
	{
		private Renderer_Point_DynamicText renderer;
		private float newDistance;
		private float oldDistance;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Point_DynamicText Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				base.Renderer = value;
				// Setting Renderer resets NewDistance to the renderer's current distance, so
				// assign the renderer before NewDistance.
				newDistance = value.Distance;
			}
		}

		/// <summary>Gets or sets the new distance.</summary>
		/// <value>The new distance.</value>
		public float NewDistance
		{
			get { return newDistance; }
			set { newDistance = value; }
		}

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			base.StoreProperties();
			// This is the value that undo puts back, captured just before the new distance is
			// applied.
			oldDistance = renderer.Distance;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			renderer.Distance = newDistance;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			renderer.Distance = oldDistance;
		}
	}
}
