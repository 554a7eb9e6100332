/*
 * Finds the project symbols that no object class draws with, either directly or through the
 * symbols such a symbol uses. It asks a handler which of them to delete and removes the confirmed
 * ones. ExecuteCommand copies all project symbols into unusedSymbols, then strikes out every
 * symbol referenced by an object class and, through the recursive KeepLinks, every symbol those
 * reach. The DeleteSymbolsConfirm handler receives the remaining candidates and returns the ones
 * to delete. The deleted symbols are kept in removedSymbols so CancelCommand can add them back for
 * undo or after an exception.
 */
using System;
using System.Collections.Generic;

using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    public class DeleteUnusedSymbolsCommand : EditCommandBase
    {
        #region LocalTypes

        /// <summary>
        /// Carries the candidate symbols to the confirmation handler in QuestionSymbols and returns
        /// the chosen subset in ConfirmedSymbols. The handler also sets Handled and, to abort,
        /// Cancel.
        /// </summary>
        public class DeleteSymbolsConfirmEventArgs : NeedHandlerEventArgs
        {
            Symbol[] questionSymbols;
            Symbol[] confirmedSymbols;

            public Symbol[] QuestionSymbols
            {
                get { return questionSymbols; }
                set { questionSymbols = value; }
            }

            public Symbol[] ConfirmedSymbols
            {
                get { return confirmedSymbols; }
                set { confirmedSymbols = value; }
            }

            public DeleteSymbolsConfirmEventArgs(Symbol[] s)
            {
                QuestionSymbols = s;
            }
        }
        #endregion

        #region private members

        List<Symbol> symbolsUsedByObject = new List<Symbol>();     // символы, используемые для отображения объектов
        List<Symbol> unusedSymbols = new List<Symbol>();
        Project project;
        List<Symbol> removedSymbols;
        Dictionary<Symbol, Symbol[]> symbolsLinks;
        Dictionary<Symbol, ObjectClass[]> objectClassesLinks;

        #endregion

        #region public members

        public Project Project { get { return project; } set { project = value; } }

        #endregion

        #region events

        public event EventHandler<DeleteSymbolsConfirmEventArgs> DeleteSymbolsConfirm;

        #endregion

        #region methods

        /// <summary>
        /// Removes from unusedSymbols every symbol that s uses, and recursively the symbols those
        /// use, so a kept symbol keeps its whole dependency chain. s itself is not removed here.
        /// </summary>
        void KeepLinks(Symbol s)
        {
            foreach (Symbol used in s.UsedSymbols)
            {
                if(unusedSymbols.Contains(used))
                {
                    unusedSymbols.Remove(used);
                }

                KeepLinks(used);
            }
        }

        #region eventHandlers
        void OnDeleteSymbolsConfirm(DeleteSymbolsConfirmEventArgs e)
        {
            if (DeleteSymbolsConfirm != null) DeleteSymbolsConfirm(this, e);
        }

        #endregion

        //возвращает 0, если все прошло хорошо, 1 eсли мы прервались.
        int ExecuteCommand()
        {
            int i = 0;

            unusedSymbols = null;
            // Every project symbol starts as a candidate. symbolsUsedByObject is cleared so that
            // repeated runs start from an empty list.
            unusedSymbols = new List<Symbol>(project.Symbols.ToArray());
            symbolsUsedByObject.Clear();

            OnProgress(new ProgressEventArgs(2 + unusedSymbols.Count, i, Messages.DeleteSymbolsCommand_Prepare));

            //----- Find all storages and layers, used by project and collect objectClasses links
            foreach (Storage storage in project.Storages)
            {
                foreach (Layer layer in storage.Layers)
                {
                    foreach (ObjectClass objectClass in layer.ObjectClasses)
                    {
                        Symbol symbol = objectClass.Symbol;

                        symbolsUsedByObject.Add(symbol);

                        if (unusedSymbols.Contains(symbol))
                        {
                            unusedSymbols.Remove(symbol);
                        }
                    }
                }
            }

            i++;
            OnProgress(new ProgressEventArgs(2 + unusedSymbols.Count, i, Messages.DeleteSymbolsCommand_Prepare));

            // This second pass protects symbols that are reached only through other symbols. For
            // example, if an object class draws with A and A uses B, B is struck out here.
            foreach (Symbol s in symbolsUsedByObject)
            {
                KeepLinks(s);
            }

            i++;

            // With no candidates left, an info message is shown and the run counts as successful
            // without asking anything.
            if (unusedSymbols.Count == 0)
            {
                OnInfo(new InfoEventArgs(Messages.DeleteUnusedSymbolsCommand_SymbolsNotFound));
                return 0;
            }

            DeleteSymbolsConfirmEventArgs e = new DeleteSymbolsConfirmEventArgs(unusedSymbols.ToArray());
            OnDeleteSymbolsConfirm(e);
            // Deletion needs an answer, so an unhandled event fails. Execute then logs the
            // exception, rolls back and reports the error.
            if (!e.Handled)
            {
                throw new NotSupportedException();
            }

            // Returning 1 makes Execute raise OnUserBreak instead of OnExecuted; nothing has been
            // removed at this point.
            if (e.Cancel)
            {
                return 1;
            }

            List<Symbol> confirmed = new List<Symbol>(e.ConfirmedSymbols);
            List<Symbol> lost = new List<Symbol>();
            // Candidates the handler did not confirm will stay in the project, so whatever they
            // use must stay too.
            foreach (Symbol nonconfirmed in unusedSymbols)
            {
                if (!confirmed.Contains(nonconfirmed))
                {
                    lost.Add(nonconfirmed);
                }
            }

            unusedSymbols = confirmed;
            // KeepLinks now trims the confirmed list. Example: A uses B, both are candidates and
            // only B is confirmed; A is lost, KeepLinks(A) removes B, and nothing is deleted.
            foreach (Symbol lostsymbol in lost)
            {
                KeepLinks(lostsymbol);
            }

            // removedSymbols is created only when deletion starts. It stays null when a first run
            // stops earlier, and CancelCommand then returns at once.
            removedSymbols = new List<Symbol>();
            project.Symbols.RemoveRange(unusedSymbols.ToArray());
            removedSymbols.AddRange(unusedSymbols.ToArray());

            OnInfo(new InfoEventArgs(string.Format(Messages.DeleteUnusedSymbolsCommand_SymbolsRemoved, removedSymbols.Count)));


            return 0;
        }

        void CancelCommand()
        {
            int i = 0;
            if (removedSymbols == null)
            {
                return;
            }
            foreach (Symbol symbol in removedSymbols)
            {
                OnProgress(new ProgressEventArgs(removedSymbols.Count, i,
                    Messages.DeleteSymbolsCommand_CancelProgress));
                project.Symbols.Add(symbol);
                i++;
            }
        }

        #endregion
        #region Command Methods

        protected override void Cancel()
        {
            OnBeforeCancel();
            try
            {
                base.OnStart();
                CancelCommand();
                OnCanceled();
            }
            catch (Exception ex)
            {
                base.OnError(ex);
            }
            finally
            {
                base.OnFinish();
            }
        }

        public override void Execute()
        {
            OnBeforeExecute();
            try
            {
                base.OnStart();
                int result = ExecuteCommand();
                if (result == 0)
                {
                    OnExecuted();
                }
                if (result == 1)
                {
                    OnUserBreak(EventArgs.Empty);}
            }
            catch (Exception ex)
            {
                ex.LogError("MY ERROR");
                CancelCommand();
                base.OnError(ex);
            }
            finally
            {
                base.OnFinish();
            }
        }
        #endregion
    }
}
