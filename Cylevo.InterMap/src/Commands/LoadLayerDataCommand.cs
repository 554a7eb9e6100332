using System;
using System.Collections.Generic;

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    /// <summary>
    /// Загружает объекты слоя, попадающие в заданную область, из поставщика данных хранилища в
    /// коллекцию объектов. Область задаётся в системе координат отображения; объекты переводятся
    /// из системы координат источника в неё же. Объекты, уже находящиеся в коллекции (по
    /// идентификатору), повторно не добавляются.
    /// </summary>
    public class LoadLayerDataCommand : CommandBase
    {
        /// <summary>
        /// Слой, данные которого загружаются.
        /// </summary>
        public Layer Layer { get; set; }

        /// <summary>
        /// Коллекция, в которую добавляются объекты; по умолчанию - коллекция слоя.
        /// </summary>
        public GeometryCollection Geometry { get; set; }

        /// <summary>
        /// Область загрузки в системе координат <see cref="CoordSystem"/>.
        /// </summary>
        public ExtentF Extent { get; set; }

        /// <summary>
        /// Система координат отображения; null - система координат источника.
        /// </summary>
        public SpatialObject CoordSystem { get; set; }

        /// <summary>
        /// Атрибутивный фильтр объектов.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Сведения о загруженных областях; поставщик дополняет их при загрузке.
        /// </summary>
        public ICacheInfo CacheInfo { get; set; }

        /// <summary>
        /// Дополнительные параметры для поставщиков <see cref="IAdvanceDataProvider"/>.
        /// </summary>
        public IDictionary<string, object> Context { get; set; }

        void ExecuteCommand()
        {
            IDataProvider provider = Layer.Storage?.DataProvider;
            if (provider == null)
                throw new Exception(string.Format(Exceptions.Str_Storage_DataLoadFailed, Layer.Storage));

            Source source = Layer.Source;
            GeometryCollection target = Geometry ?? Layer.Geometry;
            ExtentF box = Extent;
            GeoTransform toView = null;
            if (CoordSystem != null && source.CoordSystem != null && CoordSystem.Code != source.CoordSystem.Code)
            {
                box = GeoTransform.Construct(CoordSystem, source.CoordSystem).Transform(box);
                toView = GeoTransform.Construct(source.CoordSystem, CoordSystem);
            }

            GeometryCollection loaded = new GeometryCollection();
            ICacheInfo cacheInfo = CacheInfo;
            IAdvanceDataProvider advanceProvider = provider as IAdvanceDataProvider;
            if (advanceProvider != null && Context != null)
                advanceProvider.GetObjects(loaded, source, box, ref cacheInfo, Filter, Context);
            else
                provider.GetObjects(loaded, source, box, ref cacheInfo, Filter);
            CacheInfo = cacheInfo;

            OnProgress(new ProgressEventArgs(loaded.Count, 0, Messages.LoadLayerDataCommand_AddingData));
            target.BeginChange(GeometryCollection.LockModes.Reindex);
            try
            {
                foreach (MapObject mapObject in loaded)
                {
                    if (mapObject.Id != null && target.ContainKey(mapObject.Id))
                        continue;
                    if (toView != null)
                        mapObject.Geometry = mapObject.Geometry.Transform(toView);
                    target.Add(mapObject);
                }
            }
            finally
            {
                target.EndChange();
            }
        }

        public override void Execute()
        {
            try
            {
                OnStart();
                ExecuteCommand();
                OnExecuted();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                OnFinish();
            }
        }
    }
}
