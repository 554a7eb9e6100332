using System.Drawing;

using Cylevo.InterMap;

namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets point static text properties command.</summary>
	public class SetRenderer_Point_StaticTextPropertiesCommand : SetRendererPropertiesCommand
	{
		private Renderer_Point_StaticText renderer;
		private float newDistance;
		/// <summary>
		/// MiddleCenter is only a starting value; assigning Renderer overwrites it with the
		/// renderer's own alignment.
		/// </summary>
		private ContentAlignment newContentAlignment = ContentAlignment.MiddleCenter;
		private float oldDistance;
		private ContentAlignment oldContentAlignment = ContentAlignment.MiddleCenter;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Point_StaticText Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				base.Renderer = value;
				// Both values are copied from the renderer, so a caller changing only one of them
				// leaves the other as it was.
				newDistance = value.Distance;
				newContentAlignment = value.ContentAlignment;
			}
		}

		/// <summary>Gets or sets the new distance.</summary>
		/// <value>The new distance.</value>
		public float NewDistance
		{
			get { return newDistance; }
			set { newDistance = value; }
		}

		/// <summary>Gets or sets the new content alignment.</summary>
		/// <value>The new content alignment.</value>
		public ContentAlignment NewContentAlignment
		{
			get { return newContentAlignment; }
			set { newContentAlignment = value; }
		}

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			base.StoreProperties();
			// The distance and the alignment are captured together so that undo puts both back,
			// even if only one was changed.
			oldDistance = renderer.Distance;
			oldContentAlignment = renderer.ContentAlignment;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			renderer.Distance = newDistance;
			renderer.ContentAlignment = newContentAlignment;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			renderer.Distance = oldDistance;
			renderer.ContentAlignment = oldContentAlignment;
		}
	}
}
