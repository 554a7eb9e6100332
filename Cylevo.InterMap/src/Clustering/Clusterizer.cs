using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Clustering
{
    /// <summary>
    /// Собирает точечные объекты слоя между BeginDraw и EndDraw отрисовщика и рисует их
    /// кластерами: объект с наибольшим приоритетом забирает в свой кластер ещё не
    /// распределённые объекты, лежащие на изображении не дальше радиуса кластеризации.
    /// </summary>
    public class Clusterizer
    {
        private struct Item
        {
            public MapObject MapObject;
            public PointF Pixel;
            public PointD World;
            public object Priority;
        }

        private RenderContext _RenderContext;
        private readonly Dictionary<DrawMode, List<Item>> _Items = new Dictionary<DrawMode, List<Item>>();

        /// <summary>Включена ли кластеризация.</summary>
        public bool IsClusteringEnabled { get; set; }

        /// <summary>Радиус объединения объектов в кластер, в пикселах.</summary>
        public double ClusteringRadius { get; set; } = 32;

        /// <summary>Имя поля с приоритетом объекта (больший приоритет — впереди).</summary>
        public string PriorityFieldName { get; set; }

        /// <summary>Наибольшее число изображений в стопке кластера.</summary>
        public int MaxObjectsInStack { get; set; } = 3;

        /// <summary>Сдвиг по X каждого следующего изображения стопки, в пикселах.</summary>
        public int StackXOffset { get; set; } = 3;

        /// <summary>Сдвиг по Y каждого следующего изображения стопки, в пикселах.</summary>
        public int StackYOffset { get; set; } = 3;

        /// <summary>
        /// Начинает сбор объектов слоя.
        /// </summary>
        public void Begin(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            _RenderContext = renderContext;
            _Items.Clear();
        }

        /// <summary>
        /// Принимает объект для последующей отрисовки в кластере. Объекты без геометрии не
        /// принимаются и рисуются обычным образом.
        /// </summary>
        /// <returns>true, если объект принят.</returns>
        public bool AddObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            if (_RenderContext == null || mapObject.Geometry == null || mapObject.Geometry.IsEmpty)
                return false;

            PointF world = mapObject.Geometry.Extent.Center;
            PointF pixel = _RenderContext.ViewTransform != null ? _RenderContext.ViewTransform.WorldToPixel(world) : world;

            List<Item> items;
            if (!_Items.TryGetValue(drawMode, out items))
            {
                items = new List<Item>();
                _Items.Add(drawMode, items);
            }

            items.Add(new Item
            {
                MapObject = mapObject,
                Pixel = pixel,
                World = world,
                Priority = string.IsNullOrEmpty(PriorityFieldName) ? null : mapObject.Semantics.TryGetValue(PriorityFieldName)
            });
            return true;
        }

        /// <summary>
        /// Разбивает собранные объекты на кластеры и рисует их отрисовщиком.
        /// </summary>
        public void End(IClusterizingRenderer renderer)
        {
            RenderContext renderContext = _RenderContext;
            _RenderContext = null;
            if (renderContext == null)
                return;

            foreach (KeyValuePair<DrawMode, List<Item>> pair in _Items)
            {
                List<Cluster> clusters = _Clusterize(pair.Value);
                Graphics graphics = renderContext.LockGraphics(pair.Key);
                try
                {
                    foreach (Cluster cluster in clusters)
                        renderer.RenderCluster(graphics, cluster, pair.Key);
                }
                finally
                {
                    renderContext.UnlockGraphics(graphics, pair.Key);
                }
            }
            _Items.Clear();
        }

        private List<Cluster> _Clusterize(List<Item> items)
        {
            // Устойчивая сортировка по убыванию приоритета: объекты без приоритета — в конце,
            // при равных приоритетах сохраняется порядок отрисовки.
            Item[] sorted = items.ToArray();
            int[] order = new int[sorted.Length];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (l, r) =>
            {
                object lp = sorted[l].Priority;
                object rp = sorted[r].Priority;
                int result;
                if (lp == null && rp == null)
                    result = 0;
                else if (lp == null)
                    result = 1;
                else if (rp == null)
                    result = -1;
                else
                    result = -Comparer.Default.Compare(lp, rp);
                return result != 0 ? result : l.CompareTo(r);
            });

            double radius2 = ClusteringRadius * ClusteringRadius;
            bool[] used = new bool[sorted.Length];
            List<Cluster> clusters = new List<Cluster>();
            foreach (int leaderIndex in order)
            {
                if (used[leaderIndex])
                    continue;

                Item leader = sorted[leaderIndex];
                Cluster cluster = new Cluster(leader.World);
                foreach (int index in order)
                {
                    if (used[index])
                        continue;

                    double dx = sorted[index].Pixel.X - leader.Pixel.X;
                    double dy = sorted[index].Pixel.Y - leader.Pixel.Y;
                    if (dx * dx + dy * dy <= radius2)
                    {
                        used[index] = true;
                        cluster.Objects.Add(sorted[index].MapObject);
                    }
                }
                clusters.Add(cluster);
            }
            return clusters;
        }
    }
}
