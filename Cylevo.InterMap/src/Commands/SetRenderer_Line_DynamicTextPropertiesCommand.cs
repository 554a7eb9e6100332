using Cylevo.InterMap;

namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets renderer line dynamic text properties command.</summary>
	public class SetRenderer_Line_DynamicTextPropertiesCommand : SetRendererPropertiesCommand
	{
		private Renderer_Line_DynamicText renderer;
		private float newDistance;
		private PolylineLabelAlignment newAlignment;
		/// <summary>
		/// LeftToRight is only the starting value; assigning Renderer replaces it with the
		/// renderer's current direction.
		/// </summary>
		private PolylineLabelDirection newDirection = PolylineLabelDirection.LeftToRight;
		private float oldDistance;
		private PolylineLabelAlignment oldAlignment;
		private PolylineLabelDirection oldDirection = PolylineLabelDirection.LeftToRight;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Line_DynamicText Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				base.Renderer = value;
				// Distance, alignment and direction are all seeded from the renderer, so
				// SetProperties writes back unchanged any of them the caller left alone.
				newDistance = value.Distance;
				newAlignment = value.Alignment;
				newDirection = value.Direction;
			}
		}

		/// <summary>Gets or sets the new distance.</summary>
		/// <value>The new distance.</value>
		public float NewDistance
		{
			get { return newDistance; }
			set { newDistance = value; }
		}

		/// <summary>Gets or sets the new alignment.</summary>
		/// <value>The new alignment.</value>
		public PolylineLabelAlignment NewAlignment
		{
			get { return newAlignment; }
			set { newAlignment = value; }
		}

		/// <summary>Gets or sets the new direction.</summary>
		/// <value>The new direction.</value>
		public PolylineLabelDirection NewDirection
		{
			get { return newDirection; }
			set { newDirection = value; }
		}

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			base.StoreProperties();
			// All three values are captured before SetProperties runs, so undo puts each one back
			// exactly.
			oldDistance = renderer.Distance;
			oldAlignment = renderer.Alignment;
			oldDirection = renderer.Direction;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			// All three values are always written, including any still equal to the renderer's own
			// values.
			renderer.Distance = newDistance;
			renderer.Alignment = newAlignment;
			renderer.Direction = newDirection;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			renderer.Distance = oldDistance;
			renderer.Alignment = oldAlignment;
			renderer.Direction = oldDirection;
		}
	}
}
