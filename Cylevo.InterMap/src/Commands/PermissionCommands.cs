using System;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Команда установки свойств разрешения: тип действия, группа и защищенный объект.
	/// </summary>
	public class SetPermissionPropertiesCommand : SetInterMapObjectPropertiesCommand
	{
		private Permission permission;

		private ActionType oldActionType;
		private Group oldGroup;
		private ProtectedObject oldProtectedObject;

		/// <summary>
		/// Изменяемое разрешение. Новые значения заполняются его текущими значениями.
		/// </summary>
		public Permission Permission
		{
			get { return permission; }
			set
			{
				permission = value;
				InterMapObject = value;
				NewActionType = value.ActionType;
				NewGroup = value.Group;
				NewProtectedObject = value.ProtectedObject;
			}
		}

		/// <summary>Новый тип действия.</summary>
		public ActionType NewActionType { get; set; }

		/// <summary>Новая группа.</summary>
		public Group NewGroup { get; set; }

		/// <summary>Новый защищенный объект.</summary>
		public ProtectedObject NewProtectedObject { get; set; }

		/// <summary>Помещать ли команду в стек отмены.</summary>
		public bool PlaceInStack { get; set; } = true;

		protected override void StoreProperties()
		{
			base.StoreProperties();
			oldActionType = permission.ActionType;
			oldGroup = permission.Group;
			oldProtectedObject = permission.ProtectedObject;
		}

		protected override void SetProperties()
		{
			base.SetProperties();
			permission.ActionType = NewActionType;
			permission.Group = NewGroup;
			permission.ProtectedObject = NewProtectedObject;
		}

		protected override void RestoreProperties()
		{
			base.RestoreProperties();
			permission.ActionType = oldActionType;
			permission.Group = oldGroup;
			permission.ProtectedObject = oldProtectedObject;
		}
	}

	/// <summary>
	/// Команда добавления разрешения защищенному объекту.
	/// </summary>
	public class AddPermissionCommand : EditCommandBase
	{
		/// <summary>Добавляемое разрешение.</summary>
		public Permission Permission { get; set; }

		/// <summary>Защищенный объект.</summary>
		public ProtectedObject ProtectedObject { get; set; }

		/// <summary>Помещать ли команду в стек отмены.</summary>
		public bool PlaceInStack { get; set; } = true;

		/// <summary>
		/// Выполнить команду.
		/// </summary>
		public override void Execute()
		{
			OnBeforeExecute();
			try
			{
				ProtectedObject.AddPermission(Permission);
				OnExecuted();
			}
			catch (Exception ex)
			{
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
				ProtectedObject.RemovePermission(Permission);
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}
	}

	/// <summary>
	/// Команда удаления всех разрешений защищенного объекта.
	/// </summary>
	public class ClearPermissionCommand : EditCommandBase
	{
		private Permission[] removedPermissions = new Permission[0];

		/// <summary>Защищенный объект.</summary>
		public ProtectedObject ProtectedObject { get; set; }

		/// <summary>
		/// Выполнить команду.
		/// </summary>
		public override void Execute()
		{
			OnBeforeExecute();
			try
			{
				removedPermissions = ProtectedObject.Permissions;
				foreach (Permission permission in removedPermissions)
				{
					ProtectedObject.RemovePermission(permission);
				}
				OnExecuted();
			}
			catch (Exception ex)
			{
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
				foreach (Permission permission in removedPermissions)
				{
					ProtectedObject.AddPermission(permission);
				}
				OnCanceled();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}
	}
}
