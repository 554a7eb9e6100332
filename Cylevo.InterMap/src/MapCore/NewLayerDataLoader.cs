using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.MapCore
{
	/// <summary>
	/// Загружает данные слоев тематических слоев в отдельные коллекции (по имени слоя), не
	/// затрагивая коллекции самих слоев; каждый слой загружается один раз за вызов
	/// <see cref="LoadDataAsync"/>, загрузка идет в фоне, отрисовка ждет свой слой.
	/// </summary>
	internal class NewLayerDataLoader
	{
		private readonly object _sync = new object();
		private readonly Dictionary<string, Task> _loadingTasks = new Dictionary<string, Task>();

		public double LoadLayerDataExtentInflationFactor { get; set; }

		/// <summary>
		/// Загруженные объекты по именам слоев.
		/// </summary>
		public ConcurrentDictionary<string, GeometryCollection> LoadedObjects { get; } = new ConcurrentDictionary<string, GeometryCollection>();

		/// <summary>
		/// Запускает загрузку слоев тематических слоев в области <paramref name="extent"/>
		/// (система координат области - система координат карты, увеличенной на коэффициент
		/// <see cref="LoadLayerDataExtentInflationFactor"/>).
		/// </summary>
		public Task LoadDataAsync(IEnumerable<ThematicLayer> thematicLayers, ExtentF extent, IDictionary<string, object> context, CancellationToken cancellationToken)
		{
			ExtentF loadExtent = ExtentF.Scale(extent, 1.0f + (float)LoadLayerDataExtentInflationFactor);
			List<Task> tasks = new List<Task>();
			lock (_sync)
			{
				foreach (ThematicLayer thematicLayer in thematicLayers)
				{
					Layer layer = thematicLayer.ObjectClass.Layer;
					Task task;
					if (!_loadingTasks.TryGetValue(layer.Name, out task))
					{
						SpatialObject coordSystem = thematicLayer.ThematicMap?.Map?.CoordSystem;
						task = Task.Run(() => _LoadLayer(layer, loadExtent, coordSystem, context), cancellationToken);
						_loadingTasks.Add(layer.Name, task);
					}
					tasks.Add(task);
				}
			}
			return Task.WhenAll(tasks);
		}

		/// <summary>
		/// Ждет окончания загрузки слоя тематического слоя (ошибки загрузки не передаются).
		/// </summary>
		public void WaitUntilsThematicLayerDataLoaded(ThematicLayer thematicLayer)
		{
			Task task;
			lock (_sync)
			{
				_loadingTasks.TryGetValue(thematicLayer.ObjectClass.Layer.Name, out task);
			}
			if (task != null)
				((IAsyncResult)task).AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// Забывает загруженные объекты: следующая загрузка читает данные заново.
		/// </summary>
		public void ClearCache()
		{
			lock (_sync)
			{
				_loadingTasks.Clear();
				LoadedObjects.Clear();
			}
		}

		private void _LoadLayer(Layer layer, ExtentF extent, SpatialObject coordSystem, IDictionary<string, object> context)
		{
			GeometryCollection geometryCollection = new GeometryCollection(layer);
			ICacheInfo cacheInfo = null;
			IDictionary<string, object> layerContext = context == null ? null : new Dictionary<string, object>(context) { ["layer"] = layer };
			layer.LoadData(geometryCollection, coordSystem, extent, ref cacheInfo, layer.Filter, layerContext);
			LoadedObjects[layer.Name] = geometryCollection;
		}
	}
}
