/*
 * Changes a project's file password in a form that can be undone, through the StoreProperties,
 * SetProperties and RestoreProperties hooks of the base command. Assigning Project also hands the
 * project to the base class as InterMapObject and seeds NewFilePassword from it, so the caller
 * edits only what should change. Each hook calls its base version first and then handles the
 * password.
 */
using System.Xml.Serialization;
using Cylevo.Sys;
using Cylevo.InterMap;
namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда для установки свойств проекта.
	/// </summary>
	public class SetProjectPropertiesCommand : SetInterMapObjectPropertiesCommand
	{
		//--------------------------------------------------------------------
		// Свойства
		//--------------------------------------------------------------------
		private Project project;
		//Проект
		public Project Project
		{
			get
			{
				return project;
			}
			
			set
			{
				project = value;
				InterMapObject = value;
				// Seeding with the current password makes the command a no-op for the password
				// unless NewFilePassword is changed. Assigning null throws here.
				NewFilePassword = value.FilePassword;
			}
		}
					
		//
		// PropertyGroup
		//

		//--------------------------------------------------------------------
        // Storage
		//--------------------------------------------------------------------
		private string oldFilePassword  = string.Empty;
		//--------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------
        public string NewFilePassword { get; set; } = string.Empty;
		//--------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------
		//Сохранить свойства
		protected override void StoreProperties()
		{
			//Обязательный вызов
			base.StoreProperties();
			
			// Must be captured before SetProperties overwrites the password, or RestoreProperties
			// would write back the new value.
			oldFilePassword = project.FilePassword;			
		}
			
		//Установить свойства
		protected override void SetProperties()
		{
			//Обязательный вызов
			base.SetProperties();
				
			project.FilePassword = NewFilePassword;
		}
			
		//Восстановить свойства
		protected override void RestoreProperties()
		{
			//Обязательный вызов
			base.RestoreProperties();

			// Puts back the password captured in StoreProperties.
			project.FilePassword = oldFilePassword ;
		}
	}
}
