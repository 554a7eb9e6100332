using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Represents converter for <see cref="Cylevo.InterMap.ActionType" /> property of the <see cref="Cylevo.InterMap.Permission" /> object.
	/// </summary>
	public class ActionTypeConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of the given <see cref="Cylevo.InterMap.ActionType" />, using the serream context or null if nothing is supported.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are compared to the localized resource names, so only display text in the
			// current UI language converts.
			return sourceType == typeof(string) || sourceType == typeof(int);
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || destinationType == typeof(int);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(int))
			{
				// An int target returns the enum's underlying number; any unlisted string, type or
				// enum value throws NotSupportedException.
				return (int)(ActionType)value;
			}

			if (destinationType == typeof(string))
			{
				switch ((ActionType)value)
				{
					case ActionType.Read:
						return Strings.ActionType_Read;

					case ActionType.Edit:
						return Strings.ActionType_Edit;

					case ActionType.None:
						return Strings.ActionType_None;
				}
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Converts the given value to the type of this <see cref="Cylevo.InterMap.ActionType" />, using the specified context and culture information.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is int)
			{
				return (ActionType)(int)value;
			}

			if (value is string)
			{
				string stringValue = (string)value;
				if (stringValue == Strings.ActionType_Read)
				{
					return ActionType.Read;
				}

				if (stringValue == Strings.ActionType_Edit)
				{
					return ActionType.Edit;
				}

				if (stringValue == Strings.ActionType_None)
				{
					return ActionType.None;
				}
			}

			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// This class represents access rights for the specific <see cref="Group" /> to the specific <see cref="ProtectedObject" />.
	/// </summary>
	[Serializable]
	public sealed class Permission : InterMapObject
	{
		Group group;
		ProtectedObject protectedObject;
		ActionType actionType = ActionType.Read;

		/// <summary>
		/// Initializes new instance of <see cref="Permission" />.
		/// </summary>
		public Permission()
		{
		}

        #region serialization

		private Permission(SerializationInfo information, StreamingContext context) : base(information, context)
		{
			try
			{
				actionType = (ActionType)information.GetValue("PermissionType", typeof(ActionType));
				// The protected object is not read here, so it stays null until it is assigned
				// again after loading.
				group = information.GetValue("Group", typeof(Group)) as Group;
			}
			catch (Exception exc)
			{
				ProjectManager.OnDeserializationError(this, exc);
			}
		}

        /// <summary>
        /// Serializes this <see cref="Permission"/> into SerializationInfo.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("PermissionType", actionType);
			info.AddValue("Group", group);
		}

        #endregion

        /// <summary>
        /// Gets <see cref="Project" /> that contains this <see cref="Permission" />.
        /// </summary>
        public override Project OwnerProject => ProtectedObject?.OwnerProject;

        /// <summary>
        /// Gets and sets <see cref="Cylevo.InterMap.ActionType" /> of this <see cref="Permission" />.
        /// </summary>
        public ActionType ActionType
		{
			get
			{
				return actionType;
			}
			internal set
			{
				if (actionType == value)
				{
					return;
				}

				// Changing a permission requires the Administrating privilege on the owner
				// project, not an edit right on the protected object.
				SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

				actionType = value;
				// The false argument is passed to every property change notice in this class.
				OnPropertyChanged(false, "ActionType");
			}
		}

        /// <summary>
        /// Gets and sets <see cref="Group" /> of this <see cref="Permission" />.
        /// </summary>
        public Group Group
		{
			get
			{
				return group;
			}
			internal set
			{
				if (group == value)
				{
					return;
				}

				SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

				group = value;
				OnPropertyChanged(false, "Group");
			}
		}

        /// <summary>
        /// Gets and sets <see cref="ProtectedObject" /> of this <see cref="Permission" />.
        /// </summary>
        public ProtectedObject ProtectedObject
		{
			get
			{
				return protectedObject;
			}
			internal set
			{
				// This setter has no equality check, so the Administrating demand runs on every
				// assignment; the demand uses the project of the protected object held before the
				// change.
				SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

				protectedObject = value;
			}
		}

		///<inheritdoc/>
		protected override Bitmap CreatePreview(Size size)
		{
			throw new NotSupportedException();
		}

		internal override InterMapObject[] GetChildren()
		{
			return new InterMapObject[0];
		}

		/// <summary>
		/// Cloning of <see cref="Permission" /> is not supported.
		/// </summary>
		/// <returns></returns>
		public override InterMapObject CreateClone()
		{
			throw new NotSupportedException();
		}

		///<inheritdoc/>
		public override string ToString()
		{
			if (ProtectedObject != null && group != null)
			{
				return ProtectedObject + " - " + group + ": " + actionType;
			}
			return base.ToString();
		}
	}
}
