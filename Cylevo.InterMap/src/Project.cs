/*
 * Holds a project's groups, accounts, symbols, storages and maps, and saves them to and restores
 * them from .NET serialization under matching string keys. The public constructor builds empty
 * collections parented to the project, and the serialization constructor reads back the values
 * that GetObjectData writes. GetAllObjects flattens the object tree into one list, which
 * MarkAllClean and GetAllProtectedObjects walk. Choosing the current account goes through account
 * lookup, permission checks or SecurityManager demands. Both constructors record the instance in
 * the static LastProject, and CreateClone builds a copy by reloading the provider's stored data
 * block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Проект с картами и его системными объектами.
    /// </summary>
    [Serializable]
    public sealed class Project : ProtectedObject, IDisposable
    {
        #region Data

        /// <summary>
        /// Both readonly collections are assigned only in the constructors, and each constructor
        /// sets their Parent to this project.
        /// </summary>
        private readonly Accounts _accounts;
        private readonly Groups _groups;
        private bool _changedWhileSuspend;
        private Account _currentAccount;
        private Maps _maps;
        /// <summary>
        /// The default constructor sets this flag and _changedWhileSuspend to false, and
        /// ProjectChangedSuspended exposes the flag read-only.
        /// </summary>
        private bool _projectChangedSuspended;
        private IProjectProvider _projectProvider;
        private Storages _storages;
        private Symbols _symbols;
        /// <summary>
        /// Starts empty for new projects; the serialization constructor replaces it with the stored
        /// "FilePassword" string.
        /// </summary>
        private string _filePassword = string.Empty;
        #endregion

        #region Constructors
        
        /// <summary>
        /// Reads the keys written by GetObjectData. Any exception thrown in the outer block goes to
        /// ProjectManager.OnDeserializationError instead of propagating, so the instance can be
        /// left partly filled.
        /// </summary>
        private Project(SerializationInfo information, StreamingContext context) : base(information, context)
        {
            try
            {
                // The `as` casts give null when a stored value has another type; later lines
                // dereference _groups, _accounts and _maps, so such a null throws and reaches the
                // outer catch.
                _symbols = information.GetValue("Symbols", typeof(Symbols)) as Symbols;
                _storages = information.GetValue("Storages", typeof(Storages)) as Storages;
                _maps = information.GetValue("Maps", typeof(Maps)) as Maps;

                // The manager is created before loading so that it exists even when the alias data
                // is absent or fails to load.
                AliasManager = new AliasManager(this);
                // This inner try keeps alias failures local: SerializationInfo.GetValue throws
                // when the key is missing, and the error is only logged while the rest of the
                // project still loads.
                try {
                    var array = (byte[])information.GetValue(AliasManager.ALIASMANAGER, typeof(byte[]));
                    if (array != null)
                    {
                        AliasManager.Load(array);
                    }
                }
                catch (Exception exception)
                {
                    exception.LogError("ALIAS LOAD EXCEPTION");
                }

                // Groups are stored under the key "Roles", which must stay the same as the key
                // used in GetObjectData.
                _groups = information.GetValue("Roles", typeof(Groups)) as Groups;
                _accounts = information.GetValue("Accounts", typeof(Accounts)) as Accounts;

                SecurityEnabled = information.GetBoolean("SecurityEnabled");

                _filePassword = information.GetString("FilePassword");

                // The collections come from the stream, so their owner link is restored here by
                // hand.
                _groups.Parent = this;
                _accounts.Parent = this;

                // Placer elements are rebuilt for every thematic layer of every map, and colors
                // are recalculated once per thematic map after all of its layers are done.
                foreach (Map map in _maps)
                {
                    foreach (var thematicMap in map.ThematicMaps)
                    {
                        foreach (var thematicLayer in thematicMap.ThematicLayers)
                        {
                            thematicLayer.CreatePlacerElements();
                        }

                        thematicMap.ThematicLayers.RecalcColors();
                    }
                }
                // Because this is inside the try, LastProject is updated only when loading gets
                // this far without an exception.
                LastProject = this;
            }
            catch (Exception e)
            { 
                
                ProjectManager.OnDeserializationError(this, e);

            }

        }

        /// <summary>
        /// Создает экземпляр проекта.
        /// </summary>
        public Project()
        {
            // Suppression brackets the whole setup so that assigning SecurityEnabled and Name
            // raises no change notifications; ResumeAllPropertyChanged at the end pairs with this
            // call.
            IsConstructingOrCloning = true;
            SupressAllPropertyChanged();
            _projectChangedSuspended = false;
            _changedWhileSuspend = false;
            _projectProvider = null;

			// Every collection gets this project as its Parent before anything walks the tree.
			_groups = new Groups { Parent = this };
            _accounts = new Accounts { Parent = this };
            _maps = new Maps { Parent = this };
            _storages = new Storages { Parent = this };
            _symbols = new Symbols { Parent = this };
            
            
            SecurityEnabled = false;
            // The name joins a localized resource string with the static counter. For example, the
            // first project built in a process gets counter value 1 and the second gets 2.
            // Deserialized projects don't advance the counter.
            Name = ObjectNames.STR_Project_Name + " " + _newProjectNumber;
            _newProjectNumber++;
            // Runs after all collections exist because MarkAllClean walks them through
            // GetAllObjects, so a fresh project starts with nothing marked changed.
            MarkAllClean();

            AliasManager = new AliasManager(this);
            LastProject = this;

            IsConstructingOrCloning = false;
            ResumeAllPropertyChanged();
            

        }

        #endregion

        #region Methods

        /// <summary>
        /// Создает копию (клон) текущего проекта.
        /// </summary>
        /// <returns>Новый объект (клон).</returns>
        public override InterMapObject CreateClone()
        {
            // The copy comes from a round trip through the provider's data block, so a provider
            // must be set; with a null provider this line throws NullReferenceException.
            var project = ProjectManager.FromDataBlock(ProjectProvider.LoadDataBlock(), null);
            // The clone shares the same provider instance as the source project.
            project.ProjectProvider = ProjectProvider;
            return project;
        }

        /// <summary>
        /// Сериализует свойства объекта.
        /// </summary>
        /// <param name="info">Информация о сериализации.</param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
           var now = DateTime.Now;
            // The base data is written first, then each collection under the key that the
            // serialization constructor reads back.
            base.GetObjectData(info, context);
            info.AddValue("Symbols", _symbols);
            info.AddValue("Storages", _storages);
            info.AddValue("Maps", _maps);
            info.AddValue("Roles", _groups);
            info.AddValue("Accounts", _accounts);
            info.AddValue("SecurityEnabled", SecurityEnabled);

            info.AddValue("FilePassword", _filePassword);

            Log.Debug("PROJECT SERIALIZE");
            // Alias data is stored as a byte array under AliasManager.ALIASMANAGER and restored
            // with AliasManager.Load.
            info.AddValue(global::Cylevo.InterMap.Managers.AliasManager.ALIASMANAGER, AliasManager.Save(), typeof(byte[]));
            DateTime.Now.Subtract(now).Seconds.ToString();

        }

        /// <summary>
        /// Возвращает строку, с которой ассоциирован данный объект.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString()
        {
            // For a file provider whose file exists, the result is the file name with its
            // extension, e.g. "data\city.imp" gives "city.imp"; if the file is missing, Name is
            // used.
            if (_projectProvider is FileProjectProvider)
            {
                if (File.Exists(_projectProvider.InitString))
                {
                    var fileInfo = new FileInfo(_projectProvider.InitString);
                    return fileInfo.Name;
                }
                return Name;
            }
            // For a REST provider the init string itself is shown; any other provider, or none,
            // falls back to Name.
            if (_projectProvider is ProjectProviders.RESTProjectProvider)
            {
                var dbProvider = _projectProvider as ProjectProviders.RESTProjectProvider;
                if (dbProvider != null)
                {
                    return dbProvider.InitString;
                }
            }
            return Name;
        }


        /// <summary>
        /// Освобождает все ресурсы.
        /// </summary>
        public void Dispose()
        {

        }

       
        
        /// <summary>
        /// Помечает все объекты как не измененные.
        /// </summary>
        public void MarkAllClean()
        {
            // Every entry from GetAllObjects is cleared, including the collection objects
            // themselves and not only their items.
            foreach (var interMapObject in GetAllObjects())
            {
                interMapObject.Changed = false;
            }
        }

        /// <summary>
        /// Возобновляет подсчет изменений проекта и регистрацию самих изменений.
        /// </summary>
        public void ResumeProjectChanged()
        {
            ResumeProjectChanged(true);
        }

        /// <summary>
        /// This counter is static and shared by all instances in the process; it is not saved with
        /// a project.
        /// </summary>
        private static int _newProjectNumber = 1;

        /// <summary>
        /// Возобновляет подсчет изменений проекта и регистрацию самих изменений.
        /// </summary>
        /// <param name="raiseEvent">При установке этого параметра в значение true
        /// вызывается событие ProjectChanged независимо от того, было ли оно вызвано во
        /// время паузы или нет.</param>
        public void ResumeProjectChanged(bool raiseEvent)
        {
        }

        /// <summary>
        /// Определяет текущую учетную запись проекта.
        /// </summary>
        /// <param name="account">Учетная запись.</param>
        public void SetCurrentAccount(Account account)
        {
            // Assigning the account that is already current returns before any privilege demand.
            if (_currentAccount == account)
            {
                return;
            }
            
            // Changing to a different account needs the Administrating privilege on the project.
            SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

            _currentAccount = account;
        }

        /// <summary>
        /// Определяет текущую учетную запись проекта.
        /// </summary>
        /// <param name="accountName">Имя учетной записи.</param>
        /// <param name="password">Пароль учетной записи.</param>
        public void SetCurrentAccount(string accountName, string password)
        {
               // This overload authenticates instead of demanding Administrating: lookup by name
               // and password, then an enabled check, then a Read permission check.
               var account = Accounts.FindAccount(accountName, password);

            if (account == null)
            {
                throw new AccountNotFoundException(accountName);
            }
            
            if (!account.Enabled)
            {
                throw new AccountDisabledException(accountName);
            }
            
            var right = false;
            // The loop stops at the first group that grants Read. An account with no groups never
            // sets the flag and is rejected.
            foreach (var role in account.Groups)
            {
                if (HasPermission(role, ActionType.Read))
                {
                    right = true;
                    break;
                }
            }

            if (!right)
            {
                // The message names the account and the project as text, and the project's text
                // comes from ToString above.
                throw new Exception(string.Format("Пользователь '{0}' не имеет прав на чтение проекта '{1}'.", account, this));
            }

            _currentAccount = account;
        }



        /// <summary>
        /// Приостанавливает подсчет изменений проекта и регистрацию самих изменений.
        /// </summary>
        public void SuspendProjectChanged()
        {
           
        }

        /// <summary>
        /// Создает изображение объекта.
        /// </summary>
        /// <param name="size">Необходимый размер изображения.</param>
        /// <returns>Изображение объекта.</returns>
        protected override Bitmap CreatePreview(Size size)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the base children, then each storage, map, symbol, group and account in that
        /// order, each directly followed by its own children.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            var list = new List<InterMapObject>(base.GetChildren());
          
            foreach (Storage storage in _storages)
            {
                list.Add(storage);
                list.AddRange(storage.GetChildren());
            }


            foreach (Map map in _maps)
            {
                list.Add(map);
                list.AddRange(map.GetChildren());
            }


            foreach (Symbol symbol in _symbols)
            {
                list.Add(symbol);
                list.AddRange(symbol.GetChildren());
            }

	        foreach (Group role in _groups)
	        {
		        list.Add(role);
				list.AddRange(role.GetChildren());
	        }

            foreach (Account account in _accounts)
            {
                list.Add(account);
                list.AddRange(account.GetChildren());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Unlike GetChildren, this walk has a fixed depth and also includes every collection
        /// object. For example, a project with one storage holding one layer with no object
        /// classes, and nothing else, yields 10 entries: the project, the groups, accounts, symbols
        /// and storages collections, the storage, its Layers, the layer, its ObjectClasses, and the
        /// maps collection.
        /// </summary>
        internal InterMapObject[] GetAllObjects()
        {
            var list = new List<InterMapObject> { this };
            list.Add(_groups);
            foreach (Group group in _groups)
            {
                list.Add(group);
            }
            list.Add(_accounts);
            foreach (Account account in _accounts)
            {
                list.Add(account);
            }


            list.Add(_symbols);
            foreach (Symbol symbol in _symbols)
            {
                list.Add(symbol);
                foreach (var renderer in symbol.Renderers)
                {
                    list.Add(renderer);
                }
            }

            list.Add(_storages);
            foreach (Storage storage in _storages)
            {
                list.Add(storage);
        
                list.Add(storage.Layers);

                foreach (Layer layer in storage.Layers)
                {
                    list.Add(layer);
                    list.Add(layer.ObjectClasses);
                    foreach (ObjectClass objectClass in layer.ObjectClasses)
                    {
                        list.Add(objectClass);
                    }

                }
            }


            list.Add(_maps);
            foreach (Map map in _maps)
            {
                list.Add(map);

                list.Add(map.ThematicMaps);
                foreach (ThematicMap thematicMap in map.ThematicMaps)
                {
                    list.Add(thematicMap);
                    list.Add(thematicMap.ThematicLayers);
                    foreach (ThematicLayer thematicLayer in thematicMap.ThematicLayers)
                    {
                        list.Add(thematicLayer);
                    }

                }

                list.Add(map.Scales);
                foreach (Scale scale in map.Scales)
                {
                    list.Add(scale);
                }

                list.Add(map.Extents);
                foreach (Extent viewport in map.Extents)
                {
                    list.Add(viewport);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Keeps only the entries from GetAllObjects that derive from ProtectedObject, in the same
        /// order.
        /// </summary>
        internal ProtectedObject[] GetAllProtectedObjects()
        {
            var list = new List<ProtectedObject>();
            foreach (InterMapObject interMapObject in GetAllObjects())
            {
                if (interMapObject is ProtectedObject)
                {
                    list.Add(interMapObject as ProtectedObject);
                }
            }
            return list.ToArray();
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Используется ли управление доступом в проекте.
        /// </summary>
        internal bool SecurityUsed
        {
            get
            {
                // Security counts as used only when the project enables it and the global
                // SecurityManager.SecurityOff switch is not set.
                if (!SecurityEnabled)
                {
                    return false;
                }

                if (SecurityManager.SecurityOff)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Получает или задает признак изменения объекта.
        /// </summary>
        public override bool Changed
        {
            get { return base.Changed; }
            set
            {
                base.Changed = value;
            }
        }

        /// <summary>
        /// Возвращает владельца объекта.
        /// </summary>
        public override Project OwnerProject
        {
            // Returning itself makes demands made against OwnerProject apply to this project.
            get { return this; }
        }

        /// <summary>
        /// Возвращает список учетных записей.
        /// </summary>
        public Accounts Accounts
        {
            get { return _accounts; }
        }

        /// <summary>
        /// Алиасы проекта.
        /// </summary>
        public AliasManager AliasManager { get; set; }


        /// <summary>
        /// Возвращает или задает текущую учетную запись проекта.
        /// </summary>
        public Account CurrentAccount
        {
            get { return _currentAccount; }
            // The internal setter goes through the single-account overload, so the same-account
            // shortcut and the Administrating demand also apply here.
            internal set { SetCurrentAccount(value); }
        }

        public ThematicMap CurrentThematicMap { get; set; }

        /// <summary>
        /// Получает или задает пароль для проекта при записи.
        /// </summary>
        public string FilePassword
        {
            get { return _filePassword; }
            internal set
            {
                // Assigning the current value returns early with no demands and no PropertyChanged
                // event; any other value needs Edit rights on the project and the Administrating
                // privilege first.
                if (_filePassword == value)
                {
                    return;
                }
                SecurityManager.Demand(this, ActionType.Edit);

                SecurityManager.Demand(OwnerProject, Privilegy.Administrating);

                _filePassword = value;

                OnPropertyChanged("FilePassword");
            }
        }

        /// <summary>
        /// Возвращает список групп.
        /// </summary>
        public Groups Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Возвращает последний вскрытый проект.
        /// </summary>
        public static Project LastProject { get; private set; }

        /// <summary>
        /// Получает список карт данного проекта.
        /// </summary>
        public Maps Maps  
        {
            get { return _maps; }
            internal set
            {
                // A new collection replaces the current one only when _maps is already non-null;
                // if it is null, it stays null.
                if (_maps != null)
                {
                    _maps = value;
                }
            }
        }

        /// <summary>
        /// Возвращает признак того, отслеживаются изменения проекта или нет.
        /// </summary>
        public bool ProjectChangedSuspended
        {
            get { return _projectChangedSuspended; }
        }

        /// <summary>
        /// Возвращает или задает объект, обеспечивающий хранение проекта в некоторой среде.
        /// </summary>
        /// <remarks>При создании проекта с помощью ключевого слова  new данноый объект отсутсвует (null).</remarks>
        public IProjectProvider ProjectProvider
        {
            get { return _projectProvider; }
            // The comparison is by reference, and a null value clears the provider.
            set { if (_projectProvider != value) { _projectProvider = value; } }
        }
        
        /// <summary>
        /// Используется ли аутентификация в этом проекте.
        /// </summary>
        public bool SecurityEnabled { get; internal set; }


	    /// <summary>
	    /// Возвращает список хранилищ данного проекта.
	    /// </summary>
	    public Storages Storages
	    {
		    get { return _storages; }
		    internal set
		    {
			    // The new collection is stored as given; this setter does not set its Parent.
			    if (_storages != value)
			    {
				    _storages = value;
			    }
		    }
	    }

	    /// <summary>
        /// Возвращает список символов данного проекта.
        /// </summary>
        public Symbols Symbols
        {
            get { return _symbols; }
            internal set
            {
                // As with Storages, the value is compared by reference and stored without setting
                // its Parent.
                if (value != _symbols)
                {
                    _symbols = value;
                }
            }
        }

        #endregion
    }
}
