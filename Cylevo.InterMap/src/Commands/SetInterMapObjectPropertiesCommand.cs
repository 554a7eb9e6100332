using System;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда установки общих свойств объекта InterMap (имя, описание, доступность, папка)
	/// с возможностью отмены. Наследники добавляют свои свойства, переопределяя
	/// StoreProperties, SetProperties и RestoreProperties.
	/// </summary>
	public class SetInterMapObjectPropertiesCommand : EditCommandBase
	{
		private InterMapObject interMapObject;

		private string oldName = string.Empty;
		private string oldDescription = string.Empty;
		private bool oldEnabled;
		private string oldFolder = string.Empty;

		/// <summary>
		/// Изменяемый объект. Новые значения свойств заполняются его текущими значениями.
		/// </summary>
		public InterMapObject InterMapObject
		{
			get { return interMapObject; }
			set
			{
				interMapObject = value;
				NewName = value.Name;
				NewDescription = value.Description;
				NewEnabled = value.Enabled;
				NewFolder = value.Folder;
			}
		}

		/// <summary>Новое имя.</summary>
		public string NewName { get; set; } = string.Empty;

		/// <summary>Новое описание.</summary>
		public string NewDescription { get; set; } = string.Empty;

		/// <summary>Новый признак доступности.</summary>
		public bool NewEnabled { get; set; } = true;

		/// <summary>Новая папка.</summary>
		public string NewFolder { get; set; } = string.Empty;

		/// <summary>
		/// Запомнить исходные свойства.
		/// </summary>
		protected virtual void StoreProperties()
		{
			oldName = interMapObject.Name;
			oldDescription = interMapObject.Description;
			oldEnabled = interMapObject.Enabled;
			oldFolder = interMapObject.Folder;
		}

		/// <summary>
		/// Установить требуемые свойства.
		/// </summary>
		protected virtual void SetProperties()
		{
			interMapObject.Name = NewName;
			interMapObject.Description = NewDescription;
			interMapObject.Enabled = NewEnabled;
			interMapObject.Folder = NewFolder;
		}

		/// <summary>
		/// Восстановить исходные свойства.
		/// </summary>
		protected virtual void RestoreProperties()
		{
			interMapObject.Name = oldName;
			interMapObject.Description = oldDescription;
			interMapObject.Enabled = oldEnabled;
			interMapObject.Folder = oldFolder;
		}

		/// <summary>
		/// Выполнить команду.
		/// </summary>
		public override void Execute()
		{
			OnBeforeExecute();
			try
			{
				StoreProperties();
				SetProperties();
				OnExecuted();
			}
			catch (Exception ex)
			{
				RestoreProperties();
				OnError(ex);
			}
		}

		/// <summary>
		/// Отменить команду.
		/// </summary>
		protected override void Cancel()
		{
			OnBeforeCancel();
			try
			{
				RestoreProperties();
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}
	}
}
