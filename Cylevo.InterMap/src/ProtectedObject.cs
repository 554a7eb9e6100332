using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Объект проекта, доступ к которому ограничивается разрешениями групп учетных записей.
    /// </summary>
    [Serializable]
    public abstract class ProtectedObject : InterMapObject, IDeserializationCallback
    {
        private List<Permission> _permissions = new List<Permission>();

        protected ProtectedObject()
        {
        }

        /// <summary>
        /// Разрешения, сохранённые без списка (старые данные), дают пустой список.
        /// </summary>
        protected ProtectedObject(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            foreach (SerializationEntry entry in information)
            {
                if (entry.Name == "Permissions")
                    _permissions = entry.Value as List<Permission> ?? new List<Permission>();
            }
        }

        /// <summary>
        /// Разрешения групп на этот объект (копия списка).
        /// </summary>
        public Permission[] Permissions
        {
            get { return _permissions.ToArray(); }
        }

        internal void AddPermission(Permission permission)
        {
            permission.ProtectedObject = this;
            _permissions.Add(permission);
            OnPropertyChanged(false, nameof(Permissions));
        }

        internal void RemovePermission(Permission permission)
        {
            if (_permissions.Remove(permission))
                OnPropertyChanged(false, nameof(Permissions));
        }

        /// <summary>
        /// Возвращает значение, имеет ли группа разрешение заданного типа на этот объект.
        /// </summary>
        public bool HasPermission(Group group, ActionType actionType)
        {
            return _permissions.Any(permission => permission.Group == group && permission.ActionType >= actionType);
        }

        /// <summary>
        /// Дочерние объекты защищенного объекта - его разрешения.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            return _permissions.Cast<InterMapObject>().ToArray();
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Permissions", _permissions);
        }

        /// <summary>
        /// Разрешение не сохраняет свой объект, поэтому после загрузки он назначается здесь.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            foreach (Permission permission in _permissions)
                permission.ProtectedObject = this;
        }
    }
}
