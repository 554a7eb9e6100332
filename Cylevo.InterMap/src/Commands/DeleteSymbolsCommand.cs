/*
 * Deletes the given symbols from a project after checking whether other symbols or object classes
 * still use them, and asks a question for each linked symbol. ExecuteCommand first builds two
 * lookup tables: one maps each symbol to delete to the project symbols that use it, and the other
 * maps it to the object classes that draw with it. It then walks the symbols, raising a question
 * for linked ones and removing the rest while recording them in removedSymbols. CancelCommand adds
 * the recorded symbols back to the project. Execute calls it when the user cancels or an exception
 * occurs, and Cancel uses it for undo.
 */
using System;
using System.Collections.Generic;

using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    public class DeleteSymbolsCommand : EditCommandBase
    {
        Symbol[] symbols;
        Project project;

        /// <summary>
        /// Symbols actually removed by the last run, in removal order; CancelCommand restores the
        /// project from this list alone.
        /// </summary>
        List<Symbol> removedSymbols;

        /// <summary>
        /// For each symbol to delete, the project symbols whose UsedSymbols contain it, each listed
        /// once.
        /// </summary>
        Dictionary<Symbol, Symbol[]> symbolsLinks;
        /// <summary>
        /// For each symbol to delete, the object classes across all storages and layers whose
        /// Symbol is that symbol.
        /// </summary>
        Dictionary<Symbol, ObjectClass[]> objectClassesLinks;

        public Symbol[] Symbols { get { return symbols; } set { symbols = value; } }
        public Project Project { get { return project; } set { project = value; } }

        #region execution
        bool ExecuteCommand()
        {
            int i = 0;

            // The progress total is two preparation steps plus one per symbol, so 3 symbols give a
            // total of 5.
            OnProgress(new ProgressEventArgs(2 + symbols.Length, i, Messages.DeleteSymbolsCommand_Prepare));

            symbolsLinks = new Dictionary<Symbol,Symbol[]>();

            //----- check symbol links
            foreach (Symbol sym in project.Symbols)
            {
                foreach (Symbol ulink in sym.UsedSymbols)
                {
                    foreach (Symbol linkedSymbol in symbols)
                    {
                        if (ulink == linkedSymbol)
                        {
                            // The first user found gets a one-element array. Later users are
                            // copied into a list, added only if absent, and stored back as a new
                            // array, so no using symbol appears twice.
                            if(!symbolsLinks.ContainsKey(linkedSymbol))
                            {
                                symbolsLinks.Add(linkedSymbol, new Symbol[]{sym});
                            }
                            else
                            {
                                List<Symbol> c = new List<Symbol>(symbolsLinks[linkedSymbol]);

                                if(!c.Contains(sym))
                                {
                                    c.Add(sym);
                                }

                                symbolsLinks[linkedSymbol] = c.ToArray();
                            }
                        }
                    }
                }
            }

            i++;
            OnProgress(new ProgressEventArgs(2 + symbols.Length, i, Messages.DeleteSymbolsCommand_Prepare));

            objectClassesLinks = new Dictionary<Symbol, ObjectClass[]>();
            //----- check object class links
            foreach (Storage storage in project.Storages)
            {
                foreach (Layer layer in storage.Layers)
                {
                    foreach (ObjectClass objectClass in layer.ObjectClasses)
                    {
                        foreach (Symbol linkedSymbol in symbols)
                        {
                            if (objectClass.Symbol == linkedSymbol)
                            {
                                if (!objectClassesLinks.ContainsKey(linkedSymbol))
                                {
                                    objectClassesLinks.Add(linkedSymbol, new ObjectClass[] { objectClass });
                                }
                                else
                                {
                                    List<ObjectClass> c = new List<ObjectClass>(objectClassesLinks[linkedSymbol]);

                                    if (!c.Contains(objectClass))
                                    {
                                        c.Add(objectClass);
                                    }

                                    objectClassesLinks[linkedSymbol] = c.ToArray();
                                }
                            }
                        }
                    }
                }
            }

            i++;
            
            removedSymbols = new List<Symbol>();

            // One question object is reused for all symbols. With UsingInIterations set, an answer
            // marked ApplyToAll stops the question from being raised again, and its earlier answer
            // is reused for later linked symbols.
            QuestionEventArgs question = new QuestionEventArgs(string.Empty, typeof(SkipEnum), SkipEnum.Yes);
            question.UsingInIterations = true;

            foreach (Symbol symbol in symbols)
            {
                OnProgress(new ProgressEventArgs(2 + symbols.Length, i, Messages.DeleteSymbolsCommand_Prepare));
                
                if (symbolsLinks.ContainsKey(symbol) || objectClassesLinks.ContainsKey(symbol))
                {
                    if (!question.ApplyToAll)
                    {
                        // Symbol links take priority: when a symbol is used both by other symbols
                        // and by object classes, the message lists only the using symbols.
                        if (symbolsLinks.ContainsKey(symbol))
                        {
                            string symbols = string.Empty;

                            if (symbolsLinks.ContainsKey(symbol))
                            {
                                foreach (Symbol linkedSymbol in symbolsLinks[symbol])
                                {
                                    symbols += Environment.NewLine + linkedSymbol.FullName;
                                }
                            }

                            question.Message = string.Format(Messages.SymbolsDelete_SymbolLinksDetected, symbol, Environment.NewLine, symbols);
                        }
                        else
                        {
                            string objectClasses = string.Empty;
                            foreach (ObjectClass oclass in objectClassesLinks[symbol])
                            {
                                objectClasses += Environment.NewLine + oclass.FullName;
                            }

                            question.Message = string.Format(Messages.SymbolsDelete_ObjectClassLinksDetected, symbol, Environment.NewLine, objectClasses);
                        }

                        // Handled is reset before each raise, so an unanswered question is
                        // detected below instead of an earlier answer being taken.
                        question.Handled = false;
                        OnQuestion(question);
                    }

                    // When no handler answered, the command cannot decide and fails with an
                    // exception, which Execute turns into a rollback.
                    if (!question.Handled)
                    {
                        throw new Exception(string.Format(Exceptions.EventNotHandled, this));
                    }

                    // Cancel ends the run with false, and Execute then restores the symbols
                    // already removed.
                    if (question.Cancel)
                    {
                        return false;
                    }

                    // Yes keeps this linked symbol in the project and moves on to the next one.
                    // YesToAll ends the loop and reports success, so neither this symbol nor any
                    // later one is removed.
                    switch ((SkipEnum)question.SelectedEnum)
                    {
                        case SkipEnum.Yes:
                            continue;
                        case SkipEnum.YesToAll:
                            return true;
                    }
                }

                // Reached for unlinked symbols and for a linked symbol whose answer matched
                // neither case above; the symbol is removed and recorded for rollback.
                project.Symbols.Remove(symbol);
                removedSymbols.Add(symbol);
                
                i++;
            }

            return true;
        }

        void CancelCommand()
        {
            int i = 0;
            // Adds each removed symbol back to the project in the order it was removed, reporting
            // progress against the number of removed symbols.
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
                // A false result means the user cancelled a question. The removals made so far are
                // undone and OnExecuted is not raised, though OnFinish still runs.
                if (!ExecuteCommand())
                {
                    CancelCommand();
                    return;
                }

                OnExecuted();
            } 
            catch (Exception ex)
            {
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
