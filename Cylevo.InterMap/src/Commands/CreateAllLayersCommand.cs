/*
 * Creates a layer for each enabled point, polyline or polygon source of the given storages that no
 * existing layer already uses, and can remove those layers again. ExecuteCommand first gathers the
 * unused sources of each storage, then adds one layer per qualifying source and records it in
 * AddedLayers together with its storage. CancelCommand walks AddedLayers and takes each layer back
 * out of its storage. Cancel uses it for undo, and Execute uses it to roll back after an
 * exception. Storages must be set before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    public class CreateAllLayersCommand: EditCommandBase
    {
        Storage[] storages;

        /// <summary>
        /// Maps each layer created by the last run to the storage it was added to, so rollback
        /// removes it from the right layer collection.
        /// </summary>
        public Dictionary<Layer, Storage> AddedLayers { get;  private set; }
        public Storage[] Storages { get  { return storages; } set {
                storages = value;
            } }

        #region execute
        void ExecuteCommand()
        {
            int i = 0;

            Dictionary<Source, Storage> sources = new Dictionary<Source,Storage>();

            foreach (Storage storage in storages)
            {
                // The progress total is one step per storage plus one for the creation phase. With
                // 3 storages, the prepare steps report 0, 1 and 2 of 4, and creation reports 3 of
                // 4.
                OnProgress(new ProgressEventArgs(1 + storages.Length, i, 
                    Messages.CreateAllLayersCommand_Prepare));

                foreach (Source source in storage.GetSources(true).Where(source =>source.Enabled))
	            {
                    // A source counts as already used when any existing layer of the same storage
                    // points at a table with the same name, compared with
                    // InvariantCultureIgnoreCase.
                    var x = storage.Layers.Cast<Layer>().Any(layer => {
                        return layer.Source.TableName.Equals(source.TableName, StringComparison.InvariantCultureIgnoreCase);
                    });

                    if (!x) {
                        // Keyed by source, so a source returned twice would make Add throw, which
                        // Execute turns into a rollback and an error.
                        sources.Add(source, storage);
                    }
	            }

                i++;
            }

            OnProgress(new ProgressEventArgs(1 + storages.Length, i,
                Messages.CreateAllLayersCommand_Creating));

            AddedLayers = new Dictionary<Layer, Storage>();

            foreach (Source source in sources.Keys)
            {
                var st = sources[source];

                bool owned1 = source.GeometryType == GeometryType.Polygon;
                bool owned2 = source.GeometryType == GeometryType.Polyline;
                bool owned3 = source.GeometryType == GeometryType.Point;

                // Sources of any other geometry type get no layer and are not counted in the final
                // message.
                if (owned1 || owned2 || owned3)
                {
                    Layer layer = new Layer();
                    // The display name is passed through GetUniqueName of the storage's layers, so
                    // a name clash with an existing layer does not block creation.
                    layer.Name = st.Layers.GetUniqueName(source.DisplayName);
                    layer.Source = source;

                    st.Layers.Add(layer);
                    AddedLayers.Add(layer, st);
                }
            }

            OnInfo(new InfoEventArgs(string.Format(Messages.CreateAllLayersCommand_Done, AddedLayers.Count)));

        }

        void CancelCommand()
        {
            int i = 0;
            if (AddedLayers != null)
            {
                foreach (Layer layer in AddedLayers.Keys)
                {
                    OnProgress(new ProgressEventArgs(AddedLayers.Count, i,
                        Messages.CreateAllLayersCommand_Canceling));

                    AddedLayers[layer].Layers.Remove(layer);

                    i++;
                }
            }
        }
        #endregion

        #region public methods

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
                ExecuteCommand();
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
