using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Linq;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Класс учетной записи.
    /// </summary>
    [Serializable]
    public sealed class Account :
        InterMapObject
    {
        #region + Поля и свойства:

        #region PasswordHash : string - возвращает или задает хэш пароля.
        /// <summary>
        /// The field stores only a hash, computed by SecurityManager.HashOf, and never the password
        /// itself; a new account gets a hash before any password is assigned.
        /// </summary>
        private string passwordHash = SecurityManager.HashOf(string.Empty);
        /// <summary>
        /// Возвращает или задает хэш пароля.
        /// </summary>
        [Browsable(false)]
        public string PasswordHash
        {
            get
            {
                return passwordHash;
            }
            internal set
            {
                // The rights check runs only on a real change: assigning the current hash again
                // needs no Administrating privilege and raises no PropertyChanged event.
                if (passwordHash != value)
                {
                    // Проверка прав доступа.
                    SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                    // Сохранение значения.
                    passwordHash = value;
                    // Событие - свойство изменено.
                    OnPropertyChanged("PasswordHash");
                }
            }
        }
        #endregion
        #region Groups : Group[] - возвращает группы, в которые входит пользователь.
        /// <summary>
        /// Возвращает группы, в которые входит пользователь.
        /// </summary>
        public Group[] Groups
        {
            get
            {
                // Returns a copy, so changing the array does not change membership; membership
                // changes go through AddToGroup and RemoveFromGroup, which demand Administrating.
                return groups.ToArray();
            }
        }
        /// <summary>
        /// Holds the groups the account belongs to; all privilege and permission checks on the
        /// account walk this list.
        /// </summary>
        private List<Group> groups;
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
                // As with the other setters, Administrating is demanded only when the value
                // actually changes.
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
        #region Name : string - название учеьной записи.
        /// <summary>
        /// Возвращает или задает название учеьной записи.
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
        #region Description : string - краткое описание учетной записи.
        /// <summary>
        /// Возвращает или задает краткое описание учетной записи.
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
                // An account is owned either directly by a Project or by an Accounts collection,
                // which supplies the project; any other parent yields null, and then the setters
                // pass a null project to SecurityManager.Demand.
                return Parent == null ? null :
                    (Parent as Project ??
                    (Parent as Accounts)?.OwnerProject);
            }
        }
        #endregion
        #region CurrentAccountChanged : EventHandler - возникает, когда изменяется текущая учетная запись.

        /// <summary>
        /// Возникает, когда изменяется текущая учетная запись.
        /// </summary>
		[field: NonSerialized]
        public static event EventHandler CurrentAccountChanged;
        #endregion
        #region Enabled : bool - значение, указывающее, работает ли учетная запись.
        /// <summary>
        /// Возвращает или задает значение, указывающее, работает ли учетная запись.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // The rights check comes before the self-lock check, so a user without
                // Administrating gets the security failure, not the lock message.
                if (base.Enabled != value)
                {
                    // Проверка прав.
                    SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                    // Проверка на блокировку собственной учетной записи.
                    if (OwnerProject.CurrentAccount == this)
                        throw new Exception(Messages.Str_Account_LockError);
                    // Сохранение
                    base.Enabled = value;
                }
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
        private Account(SerializationInfo information, StreamingContext context) :
            base(information, context)
        {
            // Read failures are passed to ProjectManager.OnDeserializationError instead of being
            // thrown, so a broken entry does not stop the whole project from loading; the fields
            // read after the failure keep their defaults.
            try
            {
                // Получение хэша.
                passwordHash = information.GetString("PasswordHash");
                // Получение групп.
                Group[] array =
                    information.GetValue("Groups", typeof(Group[])) as Group[];
                // If "Groups" is missing or is not a Group[], array is null and the List
                // constructor throws; the catch block reports this, and groups stays null.
                groups = new List<Group>(array);
            }
            catch (Exception ex)
            {
                // Reporting here, and not rethrowing, is what lets the object still be created
                // after a bad read.
                ProjectManager.OnDeserializationError(this, ex);
            }
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Account"/>
        /// </summary>
        public Account()
        {
            // The flag is raised only while the default name is assigned and is cleared at once,
            // so every later assignment runs with it cleared.
            IsConstructingOrCloning = true;
            // The list must exist before any member that walks groups can run.
            groups = new List<Group>();
            Name = ObjectNames.STR_Account_Name;
            IsConstructingOrCloning = false;
        }
        #endregion

        #region + Методы:

        #region RemoveFromGroup(Group) : void - удаляет учетную запись из группы.
        /// <summary>
        /// Удаляет учетную запись из группы.
        /// </summary>
        /// <param name="group">Группа, из которой удаляется учетная запись.</param>
        internal void RemoveFromGroup(Group group)
        {
            // Если группа содержится.
            if (groups.Contains(group))
            {
                // Проверка уровня доступа.
                SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

                // Если удаляются привилегии текущей учетной записи.
                if (this == OwnerProject.CurrentAccount)
                {
                    // Флаг: есть ли у учетной записи другие привилегии администрирования.
                    bool error = false;
                    // Перебор остальных групп.
                    foreach (Group g in groups)
                        if (g != group)
                            // Перебор привилегий группы.
                            foreach (Privilegy p in g.Privilegies)
                                if (p == Privilegy.Administrating)
                                {
                                    {
                                        // Here error means "another group still grants
                                        // Administrating", so the removal may go ahead; the break
                                        // leaves only the privilege loop, but the flag stays set.
                                        error = true;
                                        break;
                                    }
                                }
                    // Если нет других привилегий.
                    if (!error)
                        throw new Exception(
                            string.Format(Exceptions.Str_RemovePrivilegy_Errror, this));
                }
                // Удаление группы.
                groups.Remove(group);
            }
        }
        #endregion
        #region InGroup(Group) : bool - возвращает значение, указывающее, входит ли пользователь в группу.
        /// <summary>
        /// Возвращает значение, указывающее, входит ли пользователь в группу.
        /// </summary>
        public bool InGroup(Group group)
        {
            // Membership is tested by List.Contains, so equality is whatever Group.Equals defines.
            return groups.Contains(group);
        }
        #endregion
        #region AddToGroup(Group) : void - добавляет учетную запись в группу.
        /// <summary>
        /// Добавляет учетную запись в группу.
        /// </summary>
        /// <param name="group">Группа, в некоторую которую добавляется пользователь.</param>
        internal void AddToGroup(Group group)
        {
            // Adding an existing group is a no-op and demands no rights, so duplicates never enter
            // the list.
            if (!groups.Contains(group))
            {
                // Проверка уровня доступа.
                SecurityManager.Demand(OwnerProject, Privilegy.Administrating);
                // Добавление группы.
                groups.Add(group);
            }
        }
        #endregion
        #region HasPrivilegy(Privilegy) : bool -  возвращает значение, указывающее, имеет ли учетная запись указанную привилегию.
        /// <summary>
        /// Возвращает значение, указывающее, имеет ли учетная запись указанную привилегию.
        /// </summary>
        /// <param name="privilegy">
        /// Привилегия, проверяемая на наличие.</param>
        public bool HasPrivilegy(Privilegy privilegy)
        {
            // A disabled account has no privileges at all, whatever its groups hold. Because
            // Group.HasPrivilegy returns true for every privilege when Administrating is present,
            // one admin group grants everything.
            if (!Enabled)
                return false;
            // Перебор групп.
            foreach (Group g in groups)
            {
                // Если привилегия содержится х-либо в группе.
                if (g.HasPrivilegy(privilegy))
                    return true;
            }
            // Возврат результата в случае, если привилегия отсутствовала 
            return false;
        }
        #endregion
        #region CreatePreview(Size) : Bitmap - создает иконку объекта.

        /// <summary>
        /// Создает иконку объекта.
        /// </summary>
        /// <param name="size">Размер требуемой иконки.</param>
        protected override Bitmap CreatePreview(Size size)
        {
            // Accounts have no icon; callers must not request a preview.
            throw new NotSupportedException();
        }
        #endregion
        #region GetChildren() : InterMapObject[] - возвращает дочерние объекты.
        /// <summary>
        /// Возвращает дочерние объекты.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            // The result lists each group followed by that group's children; Group.GetChildren
            // returns an empty array, so the result is in effect just the groups.
            List<InterMapObject> objs = new List<InterMapObject>();
            foreach (Group group in groups)
            {
                objs.Add(group);
                objs.AddRange(group.GetChildren());
            }
            return objs.ToArray();
        }
        #endregion
        #region CreateClone() : InterMapObject - создает копию объекта.
        /// <summary>
        /// Создает копию объекта.
        /// </summary>
        public override InterMapObject CreateClone()
        {
            // Accounts cannot be cloned.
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
            // The keys "PasswordHash" and "Groups" must match the ones read in the deserialization
            // constructor; Groups is saved as a Group[] copy, which is the type the constructor
            // asks for.
            base.GetObjectData(info, context);
            // Сохранение хэша пароля.
            info.AddValue("PasswordHash", passwordHash);
            // Сохранение групп.
            info.AddValue("Groups", Groups);
        }
        #endregion
        #region ToString() : string - возвращает строку, описывающую объект.
        /// <summary>
        /// Возвращает строку, описывающую объект.
        /// </summary>
        public override string ToString()
        {
            // A disabled account is shown with the locked marker after its base text.
            string res = base.ToString();
            if (!Enabled)
                res += string.Format(" ({0})", Messages.Str_Account_Locked);
            return res;
        }
        #endregion
        #region HasPermission(ProtectedObject, ActionType) : bool
        /// <summary>
        /// Проверяет наличие соответствующего разрешения у данной учетной записи.
        /// </summary>
        /// <param name="obj"> Проверяемый объект.</param>
        /// <param name="permissionType"> Требуемый тип разрешения.</param>
        /// <returns>
        /// Возвращает значение, указывающее, имеет ли учетная запись соответсвующее разрешение.</returns>
        internal bool HasPermission(ProtectedObject obj, ActionType permissionType)
        {
            // As in HasPrivilegy, a disabled account has no permission, whatever its groups hold.
            if (!Enabled)
                return false;
            // Permission is granted if any one group of the account has it on obj; there is no
            // deny rule, so one allowing group is enough.
            foreach (Group group in Groups)
                if (obj.HasPermission(group, permissionType))
                    return true;
            return false;
        }
        #endregion
#endregion
    }
}
