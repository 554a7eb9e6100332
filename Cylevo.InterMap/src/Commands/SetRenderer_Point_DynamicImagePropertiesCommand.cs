/*
 * Changes a Renderer_Point_DynamicImage in a form that can be undone. It covers image and size
 * settings (change size, field name, take from data row, image, lock aspect ratio, target size,
 * max distance) and clustering settings (enabled flag, radius, priority field name). Assigning
 * Renderer passes it to the base command and copies all ten current values into the New* members.
 * StoreProperties snapshots the same ten values from the renderer, SetProperties writes the New*
 * values, and RestoreProperties writes the snapshot back, each after calling its base version.
 * Store has to come before Set, because the snapshot is read from the live renderer.
 */
using System.Drawing;
using System.Xml.Serialization;
using Cylevo.Sys;
using Cylevo.InterMap;
using Cylevo.InterMap.BaseRenderers;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда для установки свойств динамического рендерера.
	/// </summary>
	public class SetRenderer_Point_DynamicImagePropertiesCommand : SetRendererPropertiesCommand
	{
		//--------------------------------------------------------------------
		// Свойства
		//--------------------------------------------------------------------
		private Renderer_Point_DynamicImage renderer;
		//Рендерер
		public Renderer_Point_DynamicImage Renderer
		{
			get
			{
				return this.renderer;
			}
			
			set
			{
				// Kept in both this typed field and the base Renderer, because the base hooks use
				// the base reference.
				this.renderer = value;
				base.Renderer = value;
				this.newChangeSize = value.ChangeSize;
				this.newFieldName = value.FieldName;
				this.newFromDataRow = value.FromDataRow;
				this.newImage = value.Image;
				this.newLockAspectRatio = value.LockAspectRatio;
				this.newTargetSize = value.TargetSize;
				this.newMaxDistance = value.MaxDistance;
				// The clustering values are seeded through auto-properties rather than backing
				// fields, but the effect is the same: untouched settings are reapplied unchanged.
				this.NewIsClusteringEnabled = value.IsClusteringEnabled;
				this.NewClusteringRadius = value.ClusteringRadius;
				this.NewPriorityFieldName = value.PriorityFieldName;

            }
		}
					
		//
		// PropertyGroup
		//
		private bool newChangeSize;
		public bool NewChangeSize
		{
			get
			{
				return this.newChangeSize;
			}
			
			set
			{
				this.newChangeSize = value;
			}
		}
		
		private string newFieldName = string.Empty;
		public string NewFieldName
		{
			get
			{
				return this.newFieldName;
			}
			
			set
			{
				this.newFieldName = value;
			}
		}
		
		private bool newFromDataRow;
		public bool NewFromDataRow
		{
			get
			{
				return this.newFromDataRow;
			}
			
			set
			{
				this.newFromDataRow = value;
			}
		}
		
		/// <summary>
		/// The image is held by reference; SetProperties gives the renderer this same object.
		/// </summary>
		private Image newImage;
		public Image NewImage
		{
			get
			{
				return this.newImage;
			}
			
			set
			{
				this.newImage = value;
			}
		}
		
		private bool newLockAspectRatio;
		public bool NewLockAspectRatio
		{
			get
			{
				return this.newLockAspectRatio;
			}
			
			set
			{
				this.newLockAspectRatio = value;
			}
		}
		
		/// <summary>
		/// Size.Empty stays only until Renderer is assigned.
		/// </summary>
		private Size newTargetSize = Size.Empty;
		public Size NewTargetSize
		{
			get
			{
				return this.newTargetSize;
			}
			
			set
			{
				this.newTargetSize = value;
			}
		}
		
		private int newMaxDistance;
		public int NewMaxDistance
		{
			get
			{
				return this.newMaxDistance;
			}
			
			set
			{
				this.newMaxDistance = value;
			}
		}

		
		//--------------------------------------------------------------------
        // Storage
		//--------------------------------------------------------------------
		private bool oldChangeSize;
		private string oldFieldName = string.Empty;
		private bool oldFromDataRow;
		/// <summary>
		/// Holds the renderer's image reference from store time, and restore puts back that same
		/// object.
		/// </summary>
		private Image oldImage;
		private bool oldLockAspectRatio;
		private Size oldTargetSize = Size.Empty;
		private int oldMaxDistance;
        //--------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------
		public double NewClusteringRadius { get; set; }
		public bool NewIsClusteringEnabled { get; set; }
        public string NewPriorityFieldName { get; set; }

        //--------------------------------------------------------------------
        // Storage
        //--------------------------------------------------------------------
        private double _oldClusteringRadius;
        private bool _oldIsClusteringEnabled;
        /// <summary>
        /// Filled by StoreProperties with the clustering values, next to the old* fields above.
        /// </summary>
        private string _oldPriorityFieldName;
        //--------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------
        protected override void StoreProperties()
		{
			//Обязательный вызов
			base.StoreProperties();

			// All ten values are captured before SetProperties changes any of them; a value left
			// out here would keep its new setting after a restore.
			oldChangeSize = this.renderer.ChangeSize;
			oldFieldName = this.renderer.FieldName;
			oldFromDataRow = this.renderer.FromDataRow;
			oldImage = this.renderer.Image;
			oldLockAspectRatio = this.renderer.LockAspectRatio;
			oldTargetSize = this.renderer.TargetSize;
			oldMaxDistance = this.renderer.MaxDistance;
			this._oldIsClusteringEnabled = this.renderer.IsClusteringEnabled;
			this._oldClusteringRadius = this.renderer.ClusteringRadius;
			this._oldPriorityFieldName = this.renderer.PriorityFieldName;
        }
			
		//Установить свойства
		protected override void SetProperties()
		{
			//Обязательный вызов
			base.SetProperties();

			// Writes all ten settings at once, so every one the caller did not change is reapplied
			// with its seeded value.
			this.renderer.ChangeSize = this.newChangeSize;
			this.renderer.FieldName = this.newFieldName;
			this.renderer.FromDataRow = this.newFromDataRow;
			this.renderer.Image = this.newImage;
			this.renderer.LockAspectRatio = this.newLockAspectRatio;
			this.renderer.TargetSize = this.newTargetSize;
			this.renderer.MaxDistance = this.newMaxDistance;
			this.renderer.IsClusteringEnabled = this.NewIsClusteringEnabled;
			this.renderer.ClusteringRadius = this.NewClusteringRadius;
			this.renderer.PriorityFieldName = this.NewPriorityFieldName;
        }
			
		//Восстановить свойства
		protected override void RestoreProperties()
		{
			//Обязательный вызов
			base.RestoreProperties();

			// Restores exactly the ten values saved in StoreProperties, in the same order.
			this.renderer.ChangeSize = this.oldChangeSize;
			this.renderer.FieldName = this.oldFieldName;
			this.renderer.FromDataRow = this.oldFromDataRow;
			this.renderer.Image = this.oldImage;
			this.renderer.LockAspectRatio = this.oldLockAspectRatio;
			this.renderer.TargetSize = this.oldTargetSize;
			this.renderer.MaxDistance = this.oldMaxDistance;
			this.renderer.IsClusteringEnabled = this._oldIsClusteringEnabled;
			this.renderer.ClusteringRadius = this._oldClusteringRadius;
			this.renderer.PriorityFieldName = this._oldPriorityFieldName;
        }
	}
}
