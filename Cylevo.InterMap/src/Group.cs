using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Класс группы учетных записей.
    /// </summary>
    [Serializable]
    public sealed class Group :
        InterMapObject
    {
        #region + Поля и свойства:

        #region Privilegies : Privilegy[] - возвращает привилегии группы.
        /// <summary>
        /// Возвращает привилегии группы.
        /// </summary>
        internal Privilegy[] Privilegies
        {
            get
            {
                // Returns a copy; privileges change only through AddPrivilegy and RemovePrivilegy,
                // which demand Administrating.
                return privilegies.ToArray();
            }
        }
        private List<Privilegy> privilegies;
        #endregion
        #region Id : Guid - идентификатор объекта.
        /// <summary>
        /// Возвращает или задает идентификатор объекта.
        /// </summary>
        public Guid Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                // Administrating is demanded only when the value actually changes.
                if (value != base.Id)
                {
                    // Проверка прав.
                    SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                    // Сохранение данных.
                    base.Id = value;
                }
            }
        }
        #endregion
        #region Name : string - название группы.
        /// <summary>
        /// Возвращает имя группы.
        /// </summary>
        public string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                if (value != base.Name)
                {
                    // Проверка прав.
                    SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                    // Сохранение данных.
                    base.Name = value;
                }
            }
        }
        #endregion
        #region Description : string - краткое описание группы.
        /// <summary>
        /// Возвращает или задает краткое описание группы.
        /// </summary>
        public string Description
        {
            get
            {
                return base.Description;
            }
            set
            {
                if (base.Description != value)
                {
                    // Проверка прав.
                    SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                    // Сохранение данных.
                    base.Description = value;
                }
            }
        }
        #endregion
        #region OwnerProject : MapApplication - коллекция, которой принадлежит объект.
        /// <summary>
        /// Возвращает коллекцию, которой принадлежит объект.
        /// </summary>
        public override Project OwnerProject
        {
            get
            {
                // A group is owned either by a Groups collection, which supplies the project, or
                // directly by a Project; any other parent yields null.
                return Parent == null ? null :
                    (Parent as Groups)?.OwnerProject ??
                    (Parent as Project);
            }
        }
        #endregion
        #endregion

        #region + Конструкторы:
        /// <summary>
        /// Конструктор для десериализации объекта.
        /// </summary>
        /// <param name="information">Информация, необходимая для сериализации объекта.</param>
        /// <param name="context">Контекст сериализации.</param>
        private Group(SerializationInfo information, StreamingContext context) :
            base(information, context)
        {
            // Read failures are reported to ProjectManager and not thrown; if "Privilegies" is not
            // a List<Privilegy>, the cast gives null.
            try
            {
                // Получение привилегий группы.
                privilegies = information.GetValue(
                    "Privilegies", typeof(List<Privilegy>)) as List<Privilegy>;
            }
            catch (Exception ex)
            {
                // Reporting here, and not rethrowing, lets the rest of the project load.
                ProjectManager.OnDeserializationError(this, ex);
            }
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса Group по умолчанию.
        /// </summary>
        public Group()
        {
            IsConstructingOrCloning = true;
            // The list must exist before any privilege check runs on the new group.
            privilegies = new List<Privilegy>();
            Name = ObjectNames.STR_Grup_Name;
            IsConstructingOrCloning = false;
        }
        #endregion

        #region + Методы:

        #region CreatePreview(Size) : Bitmap - создает иконку объекта.

        /// <summary>
        /// Создает иконку объекта.
        /// </summary>
        /// <param name="size">Размер требуемой иконки.</param>
        protected override Bitmap CreatePreview(Size size)
        {
            // Groups have no icon.
            throw new NotSupportedException();
        }
        #endregion
        #region GetChildren() : InterMapObject[] - возвращает дочерние объекты.
        /// <summary>
        /// Возвращает дочерние объекты.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            // A group has no children; accounts list their groups themselves.
            return new InterMapObject[] { };
        }
        #endregion
        #region CreateClone() : InterMapObject - создает копию объекта.
        /// <summary>
        /// Создает копию объекта.
        /// </summary>
        public override InterMapObject CreateClone()
        {
            // Groups cannot be cloned.
            throw new NotSupportedException();
        }
        #endregion
        #region GetObjectData(SerializationInfo, StreamingContext) : void - вызывается при сериализации объекта.
        /// <summary>
        /// Вызывается при сериализации объекта.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Saved as a List<Privilegy>, the same type the deserialization constructor casts to.
            info.AddValue("Privilegies", privilegies);
        }
        #endregion
        #region HasPrivilegy(Privilegy) : bool - возвращает значение, имеет ли данная группа необходимую привилегию.
        /// <summary>
        /// Возвращает значение, имеет ли данная группа необходимую привилегию.
        /// </summary>
        /// <param name="privilegy">Проверяемая привилегия.</param>
        public bool HasPrivilegy(Privilegy privilegy)
        {
            // Системный администритор имеет наибольшие привилегии.
            if (privilegies.Contains(Privilegy.Administrating))
                return true;
            // Проверка наличия необходимой привилегии.
            if (privilegies.Contains(privilegy))
                return true;
            // Если привилегии нет.
            return false;
        }
        #endregion
        #region AddPrivilegy(Privilegy) : void - добавляет привилегию.
        /// <summary>
        /// Добавляет привилегию для группы.
        /// </summary>
        /// <param name="privilegy">Привилегия, добавляемая для группы.</param>
        internal void AddPrivilegy(Privilegy privilegy)
        {
            // Если привилегии нет.
            if (!privilegies.Contains(privilegy))
            {
                // Проверка прав.
                SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                // Добавление группы.
                privilegies.Add(privilegy);
            }
        }
        #endregion
        #region RemovePrivilegy(Privilegy) : void - удаляет привилегию.
        /// <summary>
        /// Удаляет привилегию для группы.
        /// </summary>
        /// <param name="privilegy">Привилегия, удаляемая у группы.</param>
        internal void RemovePrivilegy(Privilegy privilegy)
        {
            // Если привилегия содержится.
            if (privilegies.Contains(privilegy))
            {
                // Проверка прав.
                SecurityManager.Demand(OwnerProject, Privilegy.Administrating); 

                // Если удаляется привилегия администрирования.
                bool error = false;
                // Перебор групп, в которые входит текущая учетная запсиь.
                foreach (Group g in OwnerProject.CurrentAccount.Groups)
                {
                    // Если есть права администрирования на группу.
                    if (g != this && g.HasPrivilegy(Privilegy.Administrating))
                    {
                        // Here error means "the current account has another group with
                        // Administrating"; only groups other than this one count.
                        error = true;
                        break;
                    }
                }
                // Если нет привилегий администратора.
                if (!error && privilegy == Privilegy.Administrating)
                {
                    // The message is formatted with the current account, whose ToString includes
                    // the locked marker when it is disabled.
                    string text = String.Format(Exceptions.Str_RemovePrivilegy_Errror,
                        OwnerProject.CurrentAccount);
                    throw new Exception(text);
                }
                // Удаление группы.
                privilegies.Remove(privilegy);
            }
        }
        #endregion
        #endregion
    }
}
