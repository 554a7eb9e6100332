/*
 * Loads map data for the layers behind thematic layers. LoadData runs on the calling thread, and
 * LoadDataAsync runs it in the background and reports completion through a LoadDataAsyncResult.
 * Each thematic layer passes scale, enablement, permission, duplicate and virtual checks, then the
 * layer's cache info decides whether the extent must be fetched. Loaded layer ids are kept in a
 * set guarded by lock(this). Each addition, and the end of a background load, pulses waiters in
 * WaitUntilsThematicLayerDataLoaded.
 */
using System.Collections.Generic;

using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.MapCore
{
	//INTERMAP-SPECIFIC
	internal class LayerDataLoader
	{
		/// <summary>
		/// Non-null only while a background load runs. LoadDataAsync refuses to start another while
		/// it is set, and the waiting method stops waiting once it is null.
		/// </summary>
		private LoadDataAsyncResult _AsyncResult;
		private bool _IsAbort;

		public System.Action<string> ActionProgressHandler { get; set; }

		/// <summary>
		/// Called with 2 as each thematic layer is skipped or finished. Like ActionProgressHandler,
		/// it is invoked without a null check, so both must be set before loading.
		/// </summary>
		public System.Action<int> ProgressIncrementedHandler { get; set; }

		public double LoadLayerDataExtentInflationFactor { get; set; }

		public LoadDataAsyncResult LoadDataAsync(
			ThematicLayers thematicLayers,
			ThematicMap thematicMap,
			ExtentF extent,
			double scale,
			bool isClearNotCached,
			IDictionary<string, object> context = null)
		{
			if (_AsyncResult != null)
			{
				throw new System.InvalidOperationException();
			}

			_AsyncResult = new LoadDataAsyncResult();
			// Kept in a local because the background action clears the field when it ends, which
			// can happen before this method returns.
			var asyncResult = _AsyncResult;

			_LoadedLayerIds.Clear();

			// The lambda reads the thematicLayers argument.
			var action = new System.Action(() =>
				{
					try
					{
						LoadData(
							thematicLayers,
							thematicMap,
							extent,
							scale,
							isClearNotCached,
							context);
					}
					catch (System.Exception exception)
					{
						_AsyncResult.Exception = exception;
					}
					finally
					{
						// The result is cleared before the waiters are pulsed, so a waiter
						// that wakes sees no load running and stops waiting.
						_AsyncResult.IsCompleted = true;
						_AsyncResult = null;

						lock (this)
						{
							System.Threading.Monitor.PulseAll(this);
						}
					}
				}
			);
			action.BeginInvoke(null, null);

			return asyncResult;
		}

		public void LoadData(
			ThematicLayers thematicLayers,
			ThematicMap thematicMap,
			ExtentF extent,
			double scale,
			bool isClearNotCached,
			IDictionary<string, object> context = null)
		{
			_LoadedLayerIds.Clear();

			_IsAbort = false;

			foreach (ThematicLayer thematicLayer in thematicLayers)
			{
				if (_IsAbort) break;

				ActionProgressHandler(
					string.Format(Resources.Messages.Str_MapBuilder_Action_DataLoad,
						thematicLayer.ObjectClass.Layer)
				);

				// The layer is used only when MaxScale.Value <= scale <= MinScale.Value. For
				// example, with MaxScale 1000 and MinScale 50000, a scale of 10000 qualifies,
				// while 60000 goes straight to the progress step at the end of the loop.
				if (thematicLayer.MaxScale.Value <= scale &&
					thematicLayer.MinScale.Value >= scale &&
					thematicLayer.Enabled)
				{
					if (!Managers.SecurityManager.HasPermission(
						thematicLayer.ObjectClass, ActionType.Read))
					{
						ProgressIncrementedHandler(2); //Значок + "Чтение данных"
						continue;
					}

					if (!Managers.SecurityManager.HasPermission(
						thematicLayer.ObjectClass.Layer, ActionType.Read))
					{
						ProgressIncrementedHandler(2); //Значок + "Чтение данных"
						continue;
					}

					Layer layer = thematicLayer.ObjectClass.Layer;
					// A disabled layer is skipped without a progress increment and is not marked
					// loaded.
					if (!layer.Enabled) continue;

					// Several thematic layers can point at one layer, and it is loaded only once
					// per run.
					if (_LoadedLayerIds.Contains(layer.Id))
					{
						ProgressIncrementedHandler(2); //Значок + "Чтение данных"
						continue;
					}

					if (layer.LayerType == LayerType.Virtual)
					{
						ProgressIncrementedHandler(2); //Значок + "Чтение данных"
						continue;
					}

					//Если слой не кэшируется - очищаем кэш
					if (isClearNotCached && !layer.Caching)
					{
						layer.Geometry.BeginChange(GeometryCollection.LockModes.Reindex);
						layer.Geometry.Clear(false);
						layer.Geometry.EndChange();
						layer.CacheInfo = null;
					}

					bool pIsNeedToLoad = false;
					if (layer.CacheInfo == null)
					{
						pIsNeedToLoad = true;
					}
					else
					{
						ExtentF extent1;
						// The cache is queried in the layer source's coordinate system, so the map
						// extent is transformed when both systems exist and their codes differ.
						if (thematicMap.Map.CoordSystem != null &&
							layer.Source.CoordSystem != null &&
							thematicMap.Map.CoordSystem.Code != layer.Source.CoordSystem.Code)
						{
							var pgt = GeoTransform.Construct(
								thematicMap.Map.CoordSystem,
								layer.Source.CoordSystem);
							extent1 = pgt.Transform(extent);
						}
						else
						{
							extent1 = extent;
						}

						pIsNeedToLoad = layer.CacheInfo.IsNeedToLoad(
							extent1.XMin,
							extent1.YMin,
							extent1.XMax,
							extent1.YMax,
							layer.Source.CoordSystem);
					}

					if (pIsNeedToLoad)
					{
						var ext = ExtentF.Scale(extent, 1f);
						if (ext.CoordinateSystemCode == 0)
						{
							ext.CoordinateSystemCode = thematicMap?.Map?.CoordSystem?.Code ?? 0;
						}
						// Clipped to the map's MaxExtent. An empty result skips the load, but the
						// layer is still marked loaded below.
						ext = ExtentF.Intersection(ext, thematicMap.Map.MaxExtent);
						if (!ext.IsEmpty)
						{
							// The current layer is put under the "layer" key, replacing any
							// earlier value.
							if (context != null)
							{
								if (context.ContainsKey("layer"))
									context["layer"] = layer;
								else
									context.Add("layer", layer);
							}

							_LoadLayerData(layer, ext, thematicMap.Map.CoordSystem, context);
						}
					}

					_MarkLayerAsLoaded(layer.Id);
				}
				ProgressIncrementedHandler(2); //Значок + "Чтение данных"
			}
			_IsAbort = false;
		}

		/// <summary>
		/// Takes effect before the next thematic layer; the layer being loaded finishes.
		/// </summary>
		public void Abort()
		{
			_IsAbort = true;
		}

		/// <summary>
		/// Blocks until the layer has been marked loaded or no background load remains; all
		/// waiters are pulsed after every layer, so the loop re-checks after each
		/// wake-up.
		/// </summary>
		public void WaitUntilsThematicLayerDataLoaded(ThematicLayer thematicLayer)
		{
			var layerId = thematicLayer.ObjectClass.Layer.Id;
			while (true)
			{
				lock (this)
				{
					if (_LoadedLayerIds.Contains(layerId))
						break;

					if (_AsyncResult == null)
						break;

					System.Threading.Monitor.Wait(this);
				}
			}
		}

		private HashSet<System.Guid> _LoadedLayerIds = new HashSet<System.Guid>();

		private void _LoadLayerData(
			Layer layer,
			ExtentF extent,
			SpatialObject coordSystem,
			IDictionary<string, object> context = null)
		{
			try
			{
				if (layer.Storage.State == Enums.StorageStates.Error)
				{
					return;
				}
				lock (layer.Storage)
				{
					ICacheInfo cacheInfo = layer.CacheInfo;
					layer.LoadData(layer.Geometry, coordSystem, extent, ref cacheInfo, layer.Filter, context);
					// Only caching layers keep the cache info that layer.LoadData updated through
					// the ref argument.
					if (layer.Caching)
					{
						layer.CacheInfo = cacheInfo;
					}
				}
			}
			catch (System.Exception exception)
			{
				// Errors are logged and reported but not rethrown, so the loop goes on and the
				// layer is still marked loaded.
				System.Diagnostics.Trace.TraceWarning(exception.Message);
				Managers.MessageManager.AddMessage(exception);
			}
		}

		private void _MarkLayerAsLoaded(System.Guid layerId)
		{
			lock (this)
			{
				_LoadedLayerIds.Add(layerId);
				System.Threading.Monitor.PulseAll(this);
			}
		}
	}
}
