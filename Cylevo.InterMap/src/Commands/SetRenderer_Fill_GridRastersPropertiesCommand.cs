/*
 * Changes the settings of a Renderer_Fill_GridRasters in a form that can be undone: the extent
 * field name, the image field name and the transparent color. Assigning Renderer passes it to the
 * base command as well and copies the renderer's current values into the New* fields, so untouched
 * settings are written back unchanged. StoreProperties copies the live values into the old*
 * fields, SetProperties applies the New* values, and RestoreProperties writes the old* values
 * back. Each hook calls its base version first. Store has to run before Set so that the values it
 * saves are the original ones.
 */
using System.Drawing;
using System.Xml.Serialization;
using Cylevo.Sys;
using Cylevo.InterMap;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда для установки свойств растровой заливки.
	/// </summary>
	public class SetRenderer_Fill_GridRastersPropertiesCommand : SetRendererPropertiesCommand
	{
		//--------------------------------------------------------------------
		// Свойства
		//--------------------------------------------------------------------
		private Renderer_Fill_GridRasters renderer;
		//Рендерер
		public Renderer_Fill_GridRasters Renderer
		{
			get
			{
				return this.renderer;
			}
			
			set
			{
				// The base Renderer has to be set too, because the base command's own hooks work
				// on that reference.
				this.renderer = value;
				base.Renderer = value;
				this.newExtentFieldName = value.ExtentFieldName;
				this.newImageFieldName = value.ImageFieldName;
				// Seeding from the renderer means a caller that changes only one New* property
				// leaves the others as they were.
				this.newTransparentColor = value.TransparentColor;
			}
		}
					
		//
		// PropertyGroup
		//
		private string newExtentFieldName = string.Empty;
		public string NewExtentFieldName
		{
			get
			{
				return this.newExtentFieldName;
			}
			
			set
			{
				this.newExtentFieldName = value;
			}
		}
		
		private string newImageFieldName = string.Empty;
		public string NewImageFieldName
		{
			get
			{
				return this.newImageFieldName;
			}
			
			set
			{
				this.newImageFieldName = value;
			}
		}

		/// <summary>
		/// Color.Empty is only a default until Renderer is assigned and overwrites it.
		/// </summary>
		private Color newTransparentColor = Color.Empty;
		public Color NewTransparentColor
		{
			get
			{
				return this.newTransparentColor;
			}
			set
			{ 
				this.newTransparentColor = value;
			}
		}

				
		//--------------------------------------------------------------------
        // Storage
		//--------------------------------------------------------------------
		private string oldExtentFieldName = string.Empty;
		private string oldImageFieldName = string.Empty;
		/// <summary>
		/// Filled by StoreProperties; until then they hold these defaults.
		/// </summary>
		private Color oldTransparentColor = Color.Empty;

		//--------------------------------------------------------------------
		// Методы
		//--------------------------------------------------------------------
		//Сохранить свойства
		protected override void StoreProperties()
		{
			//Обязательный вызов
			base.StoreProperties();
			
			// Snapshot taken from the renderer itself, not from the New* fields, so the values can
			// be restored after SetProperties.
			oldExtentFieldName = this.renderer.ExtentFieldName;
			oldImageFieldName = this.renderer.ImageFieldName;
			oldTransparentColor = this.renderer.TransparentColor;
		}
			
		//Установить свойства
		protected override void SetProperties()
		{
			//Обязательный вызов
			base.SetProperties();

			// Assigned in the same order as they were stored and as they are restored.
			this.renderer.ExtentFieldName = this.newExtentFieldName;
			this.renderer.ImageFieldName = this.newImageFieldName;
			this.renderer.TransparentColor = this.newTransparentColor;
		}
			
		//Восстановить свойства
		protected override void RestoreProperties()
		{
			//Обязательный вызов
			base.RestoreProperties();

			this.renderer.ExtentFieldName = this.oldExtentFieldName;
			this.renderer.ImageFieldName = this.oldImageFieldName;
			this.renderer.TransparentColor = this.oldTransparentColor;
		}
	}
}
