using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets filling properties command.</summary>
	public class SetRenderer_FillPropertiesCommand : SetRendererPropertiesCommand
	{		
		/// <summary>
		/// The renderer is both the source of the initial new values and the target that
		/// StoreProperties, SetProperties and RestoreProperties read and write, so it must be
		/// assigned before the command runs.
		/// </summary>
		private Renderer_Fill renderer;
		private Color newBrushColor = Color.Empty;
		private bool newDoFillLines;
		private bool newDoFillSymbols;
		private Size newSpace = Size.Empty;
		private Matrix newFillMatrix;
		private LineSymbol newLineSymbol;
		private PointSymbol newPointSymbol;
		private bool newRandom;
		private float newRandomRatio;
		private float newStrokeDistance;
		private LineSymbol newStrokeSymbol;

		private Color oldBrushColor = Color.Empty;
		private string oldBrushColorFieldName;
		private bool oldDoFillLines;
		private bool oldDoFillSymbols;
		private Size oldSpace = Size.Empty;
		private Matrix oldFillMatrix;
		private LineSymbol oldLineSymbol;
		private PointSymbol oldPointSymbol;
		private bool oldRandom;
		private float oldRandomRatio;
		private float oldStrokeDistance;
		private LineSymbol oldStrokeSymbol;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Fill Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				// The base class is given the same instance so its own stored and restored
				// properties apply to this renderer too.
				base.Renderer = value;
				// Seeding every new value from the renderer means any property the caller leaves
				// alone is written back unchanged by SetProperties.
				newBrushColor = value.BrushColor;
				NewBrushColorFieldName = value.FillColorFieldName;
				newDoFillLines = value.DoFillLines;
				newDoFillSymbols = value.DoFillSymbols;
				// Matrix is a reference type, so the new and old fields hold the renderer's own
				// matrix object; changing that object in place would also change what undo
				// restores.
				newFillMatrix = value.FillMatrix;
				newLineSymbol = value.LineSymbol;
				newPointSymbol = value.PointSymbol;
				newRandom = value.Random;
				newRandomRatio = value.RandomRatio;
				newSpace = value.Space;
				newStrokeDistance = value.StrokeDistance;
				newStrokeSymbol = value.StrokeSymbol;
			}
		}

		/// <summary>Gets or sets the new brush color.</summary>
		/// <value>The new color of the brush.</value>
		public Color NewBrushColor
		{
			get { return newBrushColor; }
			set { newBrushColor = value; }
		}

		/// <summary>Gets or sets a value indicating whether [new do fill lines].</summary>
		/// <value>
		/// <c>true</c> if [new do fill lines]; otherwise, <c>false</c>.</value>
		public bool NewDoFillLines
		{
			get { return newDoFillLines; }
			set { newDoFillLines = value; }
		}

		/// <summary>Gets or sets a value indicating whether [new do fill symbols].</summary>
		/// <value>
		/// <c>true</c> if [new do fill symbols]; otherwise, <c>false</c>.</value>
		public bool NewDoFillSymbols
		{
			get { return newDoFillSymbols; }
			set { newDoFillSymbols = value; }
		}

		/// <summary>Gets or sets the new fill matrix.</summary>
		/// <value>The new fill matrix.</value>
		public Matrix NewFillMatrix
		{
			get { return newFillMatrix; }
			set { newFillMatrix = value; }
		}

		/// <summary>Gets or sets the new line symbol.</summary>
		/// <value>The new line symbol.</value>
		public LineSymbol NewLineSymbol
		{
			get { return newLineSymbol; }
			set { newLineSymbol = value; }
		}

		/// <summary>Gets or sets the new point symbol.</summary>
		/// <value>The new point symbol.</value>
		public PointSymbol NewPointSymbol
		{
			get { return newPointSymbol; }
			set { newPointSymbol = value; }
		}

		/// <summary>Gets or sets a value indicating whether [new random].</summary>
		/// <value>
		/// <c>true</c> if [new random]; otherwise, <c>false</c>.</value>
		public bool NewRandom
		{
			get { return newRandom; }
			set { newRandom = value; }
		}

		/// <summary>Gets or sets the new random ratio.</summary>
		/// <value>The new random ratio.</value>
		public float NewRandomRatio
		{
			get { return newRandomRatio; }
			set { newRandomRatio = value; }
		}

		/// <summary>Gets or sets the new space.</summary>
		/// <value>The new space.</value>
		public Size NewSpace
		{
			get { return newSpace; }
			set { newSpace = value; }
		}

		/// <summary>Gets or sets the new stroke distance in mapping units.</summary>
		/// <value>The new stroke distance.</value>
		public float NewStrokeDistance
		{
			get { return newStrokeDistance; }
			set { newStrokeDistance = value; }
		}

		/// <summary>Gets or sets the new stroke symbol.</summary>
		/// <value>The new stroke symbol.</value>
		public LineSymbol NewStrokeSymbol
		{
			get { return newStrokeSymbol; }
			set { newStrokeSymbol = value; }
		}

		/// <summary>Gets or sets the new fill brush color field name.</summary>
		/// <value>The name of the new fill brush color field.</value>
		public string NewBrushColorFieldName { get; set; }

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			// The base properties are captured first, so the base snapshot and this class's
			// snapshot are taken from the same renderer state.
			base.StoreProperties();
			oldBrushColor = renderer.BrushColor;
			// The field name is captured and restored alongside the color, so undo brings back
			// whichever of the two the renderer was using.
			oldBrushColorFieldName = renderer.FillColorFieldName;
			oldDoFillLines = renderer.DoFillLines;
			oldDoFillSymbols = renderer.DoFillSymbols;
			oldFillMatrix = renderer.FillMatrix;
			oldLineSymbol = renderer.LineSymbol;
			oldPointSymbol = renderer.PointSymbol;
			oldRandom = renderer.Random;
			oldRandomRatio = renderer.RandomRatio;
			oldSpace = renderer.Space;
			oldStrokeDistance = renderer.StrokeDistance;
			oldStrokeSymbol = renderer.StrokeSymbol;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			// Every property is written, not only the changed ones, so the values seeded from the
			// renderer are written back as they were.
			renderer.BrushColor = newBrushColor;
			renderer.FillColorFieldName = NewBrushColorFieldName;
			renderer.DoFillLines = newDoFillLines;
			renderer.DoFillSymbols = newDoFillSymbols;
			renderer.FillMatrix = newFillMatrix;
			renderer.LineSymbol = newLineSymbol;
			renderer.PointSymbol = newPointSymbol;
			renderer.Random = newRandom;
			renderer.RandomRatio = newRandomRatio;
			renderer.Space = newSpace;
			renderer.StrokeDistance = newStrokeDistance;
			renderer.StrokeSymbol = newStrokeSymbol;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			// Old values come from StoreProperties; if that has not run, the field initializers
			// and defaults are written to the renderer instead.
			renderer.BrushColor = oldBrushColor;
			renderer.FillColorFieldName = oldBrushColorFieldName;
			renderer.DoFillLines = oldDoFillLines;
			renderer.DoFillSymbols = oldDoFillSymbols;
			renderer.FillMatrix = oldFillMatrix;
			renderer.LineSymbol = oldLineSymbol;
			renderer.PointSymbol = oldPointSymbol;
			renderer.Random = oldRandom;
			renderer.RandomRatio = oldRandomRatio;
			renderer.Space = oldSpace;
			renderer.StrokeDistance = oldStrokeDistance;
			renderer.StrokeSymbol = oldStrokeSymbol;
		}
	}
}
