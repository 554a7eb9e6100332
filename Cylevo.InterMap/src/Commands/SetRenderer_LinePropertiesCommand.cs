using System.Drawing.Drawing2D;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
	/// <summary>Sets renderer properties command.</summary>
	public class SetRenderer_LinePropertiesCommand : SetRendererPropertiesCommand
	{
		/// <summary>
		/// Assigning Renderer also copies its current values into the new fields, so callers set
		/// overrides after assigning it.
		/// </summary>
		private Renderer_Line renderer;
		private PointSymbol newFinishSymbol;
		private float newOffset;
		private PointSymbol newPointSymbol;
		private bool newRotateSymbols;
		private PointSymbol newStartSymbol;
		private float newSymbolFinishSpace;
		/// <summary>
		/// The pattern array is shared by reference with the renderer, so editing its elements in
		/// place bypasses undo.
		/// </summary>
		private float[] newSymbolPattern;
		private float newSymbolStartSpace;
		private float newSymbolStep;
		private PointSymbol oldFinishSymbol;
		private float oldOffset;
		private PointSymbol oldPointSymbol;
		private bool oldRotateSymbols;
		private PointSymbol oldStartSymbol;
		private float oldSymbolFinishSpace;
		private float[] oldSymbolPattern;
		private float oldSymbolStartSpace;
		private float oldSymbolStep;

		/// <summary>Gets or sets the Renderer.</summary>
		public Renderer_Line Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				base.Renderer = value;
				// Every new field starts at the renderer's current value, so an unchanged property
				// is written back unchanged on execute.
				newFinishSymbol = value.FinishSymbol;
				newOffset = value.Offset;
				newPointSymbol = value.PointSymbol;
				newRotateSymbols = value.RotateSymbols;
				newStartSymbol = value.StartSymbol;
				newSymbolFinishSpace = value.SymbolFinishSpace;
				newSymbolPattern = value.SymbolPattern;
				newSymbolStartSpace = value.SymbolStartSpace;
				newSymbolStep = value.SymbolStep;
			}
		}

		/// <summary>Gets or sets the new finish symbol.</summary>
		/// <value>The new finish symbol.</value>
		public PointSymbol NewFinishSymbol
		{
			get { return newFinishSymbol; }
			set { newFinishSymbol = value; }
		}

		/// <summary>Gets or sets the new offset in mapping units.</summary>
		/// <value>The new offset of symbols from polygon boundaries.</value>
		public float NewOffset
		{
			get { return newOffset; }
			set { newOffset = value; }
		}

		/// <summary>Gets or sets the new point symbol.</summary>
		/// <value>The new point symbol.</value>
		public PointSymbol NewPointSymbol
		{
			get { return newPointSymbol; }
			set { newPointSymbol = value; }
		}

		/// <summary>Gets or sets a value indicating whether to [new rotate symbols].</summary>
		/// <value>
		/// <c>true</c> if [new rotate symbols]; otherwise, <c>false</c>.</value>
		public bool NewRotateSymbols
		{
			get { return newRotateSymbols; }
			set { newRotateSymbols = value; }
		}

		/// <summary>Gets or sets the new start symbol.</summary>
		/// <value>The new start symbol.</value>
		public PointSymbol NewStartSymbol
		{
			get { return newStartSymbol; }
			set { newStartSymbol = value; }
		}

		/// <summary>Gets or sets the new symbol finish space.</summary>
		/// <value>The symbol finish space.</value>
		public float NewSymbolFinishSpace
		{
			get { return newSymbolFinishSpace; }
			set { newSymbolFinishSpace = value; }
		}

		/// <summary>
		/// Gets or sets the new symbol pattern.
		/// </summary>
		/// <value>
		/// The new symbol pattern.
		/// </value>
		public float[] NewSymbolPattern
		{
			get { return newSymbolPattern; }
			set { newSymbolPattern = value; }
		}

		/// <summary>
		/// Gets or sets the new symbol start space.
		/// </summary>
		/// <value>
		/// The new symbol start space.
		/// </value>
		public float NewSymbolStartSpace
		{
			get { return newSymbolStartSpace; }
			set { newSymbolStartSpace = value; }
		}

		/// <summary>
		/// Gets or sets the new symbol step.
		/// </summary>
		/// <value>
		/// The new symbol step.
		/// </value>
		public float NewSymbolStep
		{
			get { return newSymbolStep; }
			set { newSymbolStep = value; }
		}

		/// <summary>
		/// Stores the properties of the renderer.
		/// </summary>
		protected override void StoreProperties()
		{
			// The old values are captured here, before SetProperties overwrites them; reversing
			// that order would make undo restore the new values.
			base.StoreProperties();
			oldFinishSymbol = renderer.FinishSymbol;
			oldOffset = renderer.Offset;
			oldPointSymbol = renderer.PointSymbol;
			oldRotateSymbols = renderer.RotateSymbols;
			oldStartSymbol = renderer.StartSymbol;
			oldSymbolFinishSpace = renderer.SymbolFinishSpace;
			// Only the array reference is kept, so undo restores this same array object with its
			// contents as they are at that time.
			oldSymbolPattern = renderer.SymbolPattern;
			oldSymbolStartSpace = renderer.SymbolStartSpace;
			oldSymbolStep = renderer.SymbolStep;
		}

		/// <summary>
		/// Sets the properties in renderer;
		/// </summary>
		protected override void SetProperties()
		{
			base.SetProperties();
			renderer.FinishSymbol = newFinishSymbol;
			renderer.Offset = newOffset;
			renderer.PointSymbol = newPointSymbol;
			renderer.RotateSymbols = newRotateSymbols;
			renderer.StartSymbol = newStartSymbol;
			renderer.SymbolFinishSpace = newSymbolFinishSpace;
			renderer.SymbolPattern = newSymbolPattern;
			renderer.SymbolStartSpace = newSymbolStartSpace;
			renderer.SymbolStep = newSymbolStep;
		}

		/// <summary>
		/// Restores the modified properties.
		/// </summary>
		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			// The properties are restored in the same order they were set, after the base class
			// restores its own.
			renderer.FinishSymbol = oldFinishSymbol;
			renderer.Offset = oldOffset;
			renderer.PointSymbol = oldPointSymbol;
			renderer.RotateSymbols = oldRotateSymbols;
			renderer.StartSymbol = oldStartSymbol;
			renderer.SymbolFinishSpace = oldSymbolFinishSpace;
			renderer.SymbolPattern = oldSymbolPattern;
			renderer.SymbolStartSpace = oldSymbolStartSpace;
			renderer.SymbolStep = oldSymbolStep;
		}
	}
}
