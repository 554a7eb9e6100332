/*
 * Changes a Renderer_Line_DynamicSymbol in a form that can be undone: the distance, the point
 * symbol and the alignment. Setting Renderer passes it to the base command and seeds the New*
 * fields from its current values. StoreProperties saves the live values, SetProperties applies the
 * New* values, and RestoreProperties puts the saved ones back, each after calling its base
 * version. The saved values come from the renderer at store time, so StoreProperties has to run
 * before SetProperties.
 */
using System.Xml.Serialization;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда для установки свойств рендерера линии динамическими символами.
	/// </summary>
	public class SetRenderer_Line_DynamicSymbolPropertiesCommand : SetRendererPropertiesCommand
	{
		//--------------------------------------------------------------------
		// Свойства
		//--------------------------------------------------------------------
		private Renderer_Line_DynamicSymbol renderer;
		//Рендерер
		public Renderer_Line_DynamicSymbol Renderer
		{
			get
			{
				return this.renderer;
			}
			
			set
			{
				this.renderer = value;
				base.Renderer = value;
				// Seeding means any New* property the caller leaves alone is reapplied with the
				// value the renderer already had.
				newDistance = value.Distance;
				newPointSymbol = value.PointSymbol;
				newAlignment = value.Alignment;
			}
		}
					
		//
		// PropertyGroup
		//
		private float newDistance = 0;
		public float NewDistance
		{
			get
			{
				return this.newDistance;
			}
			
			set
			{
				this.newDistance = value;
			}
		}
		
		/// <summary>
		/// Stays null until Renderer is assigned; a null here is passed to the renderer as it is.
		/// </summary>
		private PointSymbol newPointSymbol = null;
		public PointSymbol NewPointSymbol
		{
			get
			{
				return this.newPointSymbol;
			}		
			set
			{
				this.newPointSymbol = value;
			}
		}

		/// <summary>
		/// The enum's zero value; it is replaced as soon as Renderer is set.
		/// </summary>
		private PolylineLabelAlignment newAlignment = 0; 
		public PolylineLabelAlignment NewAlignment 
		{ 
			get
			{
				return this.newAlignment;
			}	
			set
			{
				this.newAlignment = value;
			}
		}

		
		//--------------------------------------------------------------------
        // Storage
		//--------------------------------------------------------------------
		private float oldDistance = 0;
		/// <summary>
		/// Holds the same symbol reference the renderer had. Restore assigns that reference back,
		/// so changes made inside that symbol object are not undone.
		/// </summary>
		private PointSymbol oldPointSymbol = null;
		private PolylineLabelAlignment oldAlignment = 0;

		//--------------------------------------------------------------------
        // Methods
		//--------------------------------------------------------------------
		//Сохранить свойства
		protected override void StoreProperties()
		{
			//Обязательный вызов
			base.StoreProperties();

			// Read from the renderer and not from the New* fields, so these are the values from
			// before SetProperties.
			oldDistance = this.renderer.Distance;
			oldPointSymbol = this.renderer.PointSymbol;
			oldAlignment = this.renderer.Alignment;
		}
			
		//Установить свойства
		protected override void SetProperties()
		{
			//Обязательный вызов
			base.SetProperties();
				
			// Overwrites all three settings together, including any the caller did not change.
			this.renderer.Distance = this.newDistance;		
			this.renderer.PointSymbol = this.newPointSymbol;
			this.renderer.Alignment = this.newAlignment;
		}
			
		//Восстановить свойства
		protected override void RestoreProperties()
		{
			//Обязательный вызов
			base.RestoreProperties();

			//Установить старые значения свойств
			this.renderer.Distance =this.oldDistance;		
			// Restores in the same order as SetProperties applies.
			this.renderer.PointSymbol = this.oldPointSymbol;
			this.renderer.Alignment = this.oldAlignment;
		}
	}
}
