/*
 * Imports loaded symbols into a destination Symbols collection under a folder prefix, the mount
 * point, and resolves name clashes by asking event handlers. Execute first indexes the destination
 * symbols under the mount point by a key made of the full name and the geometry type. It then
 * walks the loaded symbols and clones each with a fresh Id; when the clone's key is taken, it asks
 * whether to skip, replace the existing symbol or rename the clone. Clones go to _insertedSymbols
 * and replaced originals to _deletedSymbols. The collection itself changes only after the loop:
 * inserted folders are prefixed, removals run and then additions. Cancel removes the inserted
 * clones and re-adds the deleted symbols if their removal had succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    public class ImportSymbolsCommand : EditCommandBase
    {
        #region private vars

        /// <summary>
        /// Source symbols are only read; clones of them are what end up in the destination.
        /// </summary>
        private Symbol[] _loadedSymbols = null;
        private Symbols _destinationCollection = null;
        private string _mountPoint = String.Empty;
        /// <summary>
        /// Clones that Execute adds to the destination; Cancel removes these same instances.
        /// </summary>
        private List<Symbol> _insertedSymbols = new List<Symbol>();
        /// <summary>
        /// Existing destination symbols picked for replacement. They are removed before the clones
        /// are added, and Cancel restores them.
        /// </summary>
        private List<Symbol> _deletedSymbols = new List<Symbol>();
        /// <summary>
        /// Keys have the mount-point prefix stripped, so they compare directly with the keys of
        /// loaded symbols, whose folders are relative to the mount point.
        /// </summary>
        private Dictionary<string, Symbol> _existingSymbols = new Dictionary<string, Symbol>();

        private bool _cancel;

        //***** vars for default handlers *****//
        private bool _hasDefAction = false;
        /// <summary>
        /// Holds the remembered answer after ApplyToAll. It is read only while _hasDefAction is
        /// true, and Execute resets that flag on every run.
        /// </summary>
        private InterMap.Commands.ImportExportSymbolsCommand.SymbolExistsEnum _defAction = InterMap.Commands.ImportExportSymbolsCommand.SymbolExistsEnum.Rename;
        //**************************************//

        #endregion

        #region public properties

        /// <summary>
        /// Загруженные условные знаки
        /// </summary>
        public Symbol[] LoadedSymbols
        {
            get
            {
                return this._loadedSymbols;
            }
            set
            {
                this._loadedSymbols = value;
            }
        }

        /// <summary>
        /// Путь в общей системе размещений, в который будут загружаться условные знаки
        /// </summary>
        public string MountPoint
        {
            get
            {
                return this._mountPoint;
            }
            set
            {
                this._mountPoint = value;
            }
        }

        /// <summary>
        /// Коллекция загруженных условных знаков
        /// </summary>
        public Symbols DestinationCollection
        {
            get
            {
                return this._destinationCollection;
            }
            set
            {
                this._destinationCollection = value;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Вопрос о переименовании при возникновении конфликтов
        /// </summary>
        public event EventHandler<RenameQuestionEventArgs> RenameQuestion;
        /// <summary>
        /// Raised only for the Rename action. The handler writes the new name into SymbolName or
        /// sets Cancel to stop the import.
        /// </summary>
        public void OnRenameQuestion(RenameQuestionEventArgs e)
        {
            this.RenameQuestion(this, e);
        }

        #endregion events

        #region protected functions
        /// <summary>
        /// Rebuilds _existingSymbols from the destination collection. Example: with mount point
        /// "Base", a symbol keyed "Base\Roads\Bridge (…)" is indexed as "Roads\Bridge (…)", and
        /// symbols outside Base are ignored. With an empty mount point the prefix is just the
        /// separator, so every symbol is indexed under its full key. It always returns 0.
        /// </summary>
        private int LoadMountPoint()
        {
            if (this._destinationCollection == null)
            {
                throw new ArgumentNullException("_destinationCollection");
            }

            if (this._mountPoint == null)
            {
                throw new ArgumentNullException("_mountPoint");
            }

            this._existingSymbols.Clear();

            // The trailing separator keeps mount point "Base" from also matching a sibling folder
            // such as "Base2".
            string mountPoint = this._mountPoint + "\\";

            foreach (Symbol symbol in this._destinationCollection)
            {
                string symbolFullName = this._GetSymbolKey(symbol);
                if (symbolFullName.StartsWith(mountPoint))
                {
                    symbolFullName = symbolFullName.Substring(mountPoint.Length);
                    this._existingSymbols.Add(symbolFullName, symbol);
                }
                else if (mountPoint.Trim() == @"\")
                {
                    if (this._existingSymbols.ContainsKey(symbolFullName))
                    {
                        // A clashing key is stored once more with "2" appended. If that form is
                        // also present, Dictionary.Add throws, and Execute reports the exception
                        // through OnError.
                        symbolFullName = symbolFullName + "2";
                    }
                    this._existingSymbols.Add(symbolFullName, symbol);
                }
            }

            return 0;
        }
        #endregion

        #region Command members

        public ImportSymbolsCommand()
            : base()
        {
            this._destinationCollection = null;
            this._loadedSymbols = null;
            // The mount point starts as null, so MountPoint must be set before Execute. Otherwise
            // LoadMountPoint throws and Execute ends through OnError.
            this._mountPoint = null;
        }
        
        public override void Execute()
        {
            OnBeforeExecute();

            // These two checks throw directly to the caller, unlike later failures, which are
            // reported through OnError and OnFinish.
            if (this._destinationCollection == null)
            {
                throw new ArgumentNullException("_destinationCollection");
            }

            if (this._loadedSymbols == null)
            {
                throw new ArgumentNullException("_loadedSymbols");
            }

            this._cancel = true;

            // Resets per-run state so that a repeated Execute does not reuse earlier answers or
            // earlier lists.
            this._hasDefAction = false;
            this._insertedSymbols.Clear();
            this._deletedSymbols.Clear();

            OnStart();

            //подгружаем в оперативную память данные о точке монтирования
            try
            {
                // Failing here ends the run before anything in the destination has changed.
                this.LoadMountPoint();
            }
            catch (Exception ex)
            {
                OnError(ex);
                OnFinish();
                return;
            }

            ProgressEventArgs args = new ProgressEventArgs(1, 0, Resources.ImportExportSymbolsResources.Begin);
            OnProgress(args);
            //******* проверяем на контроль целостности условных знаков и заполняем список добавляемых знаков *******//
            int lCount = this._loadedSymbols.Length;
            for (int i = 0; i < lCount; i++)
            {
                Symbol symbol = this._loadedSymbols[i];
                // Reports progress with the total lCount and the current index i. A handler may
                // set Cancel to stop the import.
                args = new ProgressEventArgs(lCount, i, string.Format(Resources.ImportExportSymbolsResources.CmdCopyToCollection_CopySymbol, symbol.FullName));
                OnProgress(args);
                // Stopping here leaves the destination untouched, because all changes are applied
                // only after the loop.
                if (args.Cancel)
                {
                    _cancel = true;
                    OnUserBreak(EventArgs.Empty);
                    OnFinish();
                    return;
                }
                //Если условный знак отсутствует, то копируем его добавив в список добавляемых
                if (!(this._existingSymbols.ContainsKey(this._GetSymbolKey(symbol))))
                {
                    Symbol symbolClone = (Symbol)symbol.CreateClone();
                    // A new Id keeps the clone from sharing identity with the loaded source
                    // symbol.
                    symbolClone.Id = Guid.NewGuid();
                    this._insertedSymbols.Add(symbolClone);
                }
                else //иначе обрабатываем случай "существует"
                {
                    //флаг добавлять-ли условный знак
                    bool add = false;
                    Symbol insertedSymbol = (Symbol)symbol.CreateClone();
                    insertedSymbol.Id = Guid.NewGuid();
                    //флаг для ограждения от зацикливания в цикле
                    bool iterationCanceled = false;
                    // Repeats until the clone's key is free or a Remove ends the loop. Skip breaks
                    // out. A rename to an unchanged or still-taken name goes round again, so the
                    // question is asked again for the current name.
                    while (this._existingSymbols.ContainsKey(this._GetSymbolKey(insertedSymbol)) && !iterationCanceled)
                    {
                        iterationCanceled = false;
                        add = false;
                        InterMap.Commands.ImportExportSymbolsCommand.SymbolExistsEnum symbolExistsAction;
                        if (!_hasDefAction)
                        {
                            string question = string.Format(Resources.ImportExportSymbolsResources.CmdCopyToCollection_SymbolExists, insertedSymbol.FullName);
                            // The question offers the SymbolExistsEnum values and preselects
                            // Rename.
                            QuestionEventArgs questArgs = new QuestionEventArgs(question, typeof(ImportExportSymbolsCommand.SymbolExistsEnum), ImportExportSymbolsCommand.SymbolExistsEnum.Rename);
                            questArgs.UsingInIterations = true;

                            OnQuestion(questArgs);
                            // An unanswered question escapes Execute as NotSupportedException
                            // instead of going through OnError.
                            if (!questArgs.Handled)
                            {
                                //если обработчика нет, то выбрасывается исключение и все.
                                throw new NotSupportedException();
                            }

                            if (questArgs.Cancel)
                            {
                                _cancel = true;
                                OnUserBreak(EventArgs.Empty);
                                OnFinish();
                                return;
                            }

                            // After ApplyToAll, later clashes in this run take _defAction without
                            // asking. A stored Rename still raises the rename question each time.
                            if (questArgs.ApplyToAll)
                            {
                                _hasDefAction = true;
                                _defAction = (InterMap.Commands.ImportExportSymbolsCommand.SymbolExistsEnum)questArgs.SelectedEnum;
                            }

                            symbolExistsAction = (InterMap.Commands.ImportExportSymbolsCommand.SymbolExistsEnum)questArgs.SelectedEnum;
                        }
                        else
                        {
                            symbolExistsAction = _defAction;
                        }

                        // Skip drops this loaded symbol and keeps the existing one.
                        if (symbolExistsAction == ImportExportSymbolsCommand.SymbolExistsEnum.Skip)
                        {
                            add = false;
                            break;
                        }

                        // Делаем 2 вещи — заменяем и добавляем
                        if (symbolExistsAction == ImportExportSymbolsCommand.SymbolExistsEnum.Remove)
                        {
                            _deletedSymbols.Add(this._existingSymbols[this._GetSymbolKey(insertedSymbol)]);
                            add = true;
                            iterationCanceled = true;
                        }

                        if (symbolExistsAction == ImportExportSymbolsCommand.SymbolExistsEnum.Rename)
                        {
                            RenameQuestionEventArgs renameArgs = new RenameQuestionEventArgs(insertedSymbol.Name);
                            renameArgs.SymbolName = insertedSymbol.Name;
                            this.OnRenameQuestion(renameArgs);
                            if (renameArgs.Cancel)
                            {
                                OnUserBreak(EventArgs.Empty);
                                OnFinish();
                                return;
                            }
                            string newName = renameArgs.SymbolName;
                            // An unchanged name leaves add false, so the loop asks again.
                            if (newName != insertedSymbol.Name)
                            {
                                try
                                {
                                    // The Name setter may reject the value; that error ends the
                                    // whole run.
                                    insertedSymbol.Name = newName;
                                }
                                catch (Exception ex)
                                {
                                    OnError(ex);
                                    OnFinish();
                                    return;
                                }
                                // The clone is queued only if the new key is free, which also ends
                                // the loop. A still-taken key keeps the loop asking.
                                add = !this._existingSymbols.ContainsKey(this._GetSymbolKey(insertedSymbol));
                            }
                        }

                        // Each clone is added at most once, because every path that sets add to
                        // true also ends the loop.
                        if (add)
                        {
                            this._insertedSymbols.Add(insertedSymbol);
                        }
                    }
                    args = new ProgressEventArgs(lCount, Math.Max(i + 1, 0), string.Format(Resources.ImportExportSymbolsResources.CmdCopyToCollection_CopySymbol, symbol.FullName));
                    OnProgress(args);
                    if (args.Cancel)
                    {
                        OnUserBreak(EventArgs.Empty);
                        OnFinish();
                        return;
                    }
                }
            }

            //если присутствуют "вставляемые" условные знаки И задана точка монтирования, то - пересоздаем объекты ".Folder" подставив "новую" иерархию
            foreach (Symbol symbol in this._insertedSymbols)
            {
                // _mountPoint is non-null here because LoadMountPoint already checked it. Example:
                // mount point "Base" and Folder "Roads" give "Base\Roads". An empty mount point
                // leaves Folder unchanged.
                if (this._mountPoint.Trim() != "")
                {
                    try
                    {
                        symbol.Folder = this._mountPoint + @"\" + symbol.Folder;
                    }
                    catch (Exception ex)
                    {
                        OnError( ex);
                        OnFinish();
                        return;
                    }
                }
            }
            
            //блок try пытается удалить условные знаки из коллекции
            try
            {
                // Tells Cancel whether the deleted symbols actually left the collection and must
                // be re-added.
                this.symbolsDeleted = false;
                try
                {
                    // Removal runs before addition, so a replaced symbol and its clone with the
                    // same key are never in the collection together.
                    this._destinationCollection.RemoveRange(this._deletedSymbols);
                    this.symbolsDeleted = true;
                }
                catch (Exception ex)
                {
                    this.symbolsDeleted = false;
                    OnError( ex);
                    OnFinish();
                    return;
                }

                //блок try добавляет условные знаки в коллекцию
                try
                {
                    // If this fails, the removals stay applied and symbolsDeleted remains true.
                    this._destinationCollection.AddRange(this._insertedSymbols);
                }
                catch (Exception ex)
                {
                    OnError( ex);
                    OnFinish();
                    return;
                }
            }
            catch (Exception ex)//на случай ошибки при удалении.
            {
                OnError( ex);
                OnFinish();
                return;
            }

            args = new ProgressEventArgs(1, 0, Resources.ImportExportSymbolsResources.Done);
            OnProgress(args);
            if (args.Cancel)
            {
                OnUserBreak(EventArgs.Empty);
                OnFinish();
                return;
            }

            this.OnExecuted();
            // Reports the number of symbols inserted, which excludes skipped symbols.
            this.OnInfo(new InfoEventArgs(string.Format(Resources.ImportExportSymbolsResources.ImportSymbolsCommand_Done, this._insertedSymbols.Count)));
            OnFinish();
            return;
        }

        /// <summary>
        /// True only after RemoveRange in Execute succeeded.
        /// </summary>
        private bool symbolsDeleted;
        /// <summary>
        /// Undoes in the reverse order of Execute: the clones leave first, then the replaced
        /// symbols return. Exceptions here propagate to the caller instead of going through
        /// OnError.
        /// </summary>
        protected override void Cancel()
        {
            OnBeforeCancel();

            if (this._deletedSymbols == null)
            {
                throw new ArgumentNullException("_deletedSymbols");
            }

            if (this._insertedSymbols == null)
            {
                throw new ArgumentNullException("insertedSymbols");
            }

            if (this._destinationCollection == null)
            {
                throw new ArgumentNullException("_destinationCollection");
            }

            OnStart();

            // Пробуем удалить вставленные
            try
            {
                this._destinationCollection.RemoveRange(this._insertedSymbols);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            //блок try возвращает удалённые условные знаки в коллекцию
            if (this.symbolsDeleted)
            {
                try
                {
                    this._destinationCollection.AddRange(this._deletedSymbols);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            OnFinish();

            OnCanceled();
        }

        #endregion //Command members

        #region class methods

        /// <summary>
        /// На основании объекта Symbol создает строку уникального идентификатора
        /// </summary>
        /// <param name="symbol">Условный знак, для которого надо получить уникальный идентификатор</param>
        /// <returns>Строка уникального идентификатора условного знака</returns>
        private string _GetSymbolKey(Symbol symbol)
        {
            // Including the geometry type means two symbols with the same folder and name but
            // different geometry types do not clash.
            return symbol.FullName + @" (" + symbol.GeometryType.ToString() + @")" ;
        }

        #endregion class methods

        #region class inner definitions

        /// <summary>
        /// Carries the proposed name into the rename handler and the handler's chosen name back
        /// out. Setting Cancel stops the import.
        /// </summary>
        public class RenameQuestionEventArgs : CancelEventArgs
        {
            public string SymbolName;

            public RenameQuestionEventArgs(string s)
            {
                SymbolName = s;
            }
        }

        private class SymbolNewName
        {
            public string Folder;

            public string Name;

            public SymbolNewName(string folder, string name)
            {
                Folder = folder;
                Name = name;
            }
        }

        #endregion class inner definitions
    }
}
