/*
 * Checks that the clusterizer merges map objects lying within the clustering radius on screen and
 * makes the one with the higher priority the cluster leader. Objects are fed between Begin and
 * End, and End passes the finished clusters to a stub renderer that records them instead of
 * drawing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Clustering;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class ClusterizerTests
    {
        /// <summary>
        /// Stub renderer: stores each cluster it receives in order and ignores the graphics and
        /// draw mode.
        /// </summary>
        private class CollectingRenderer : IClusterizingRenderer
        {
            public readonly List<Cluster> Clusters = new List<Cluster>();
            public bool IsClusteringEnabled { get; set; } = true;
            public void RenderCluster(Graphics graphics, Cluster cluster, DrawMode drawType) => Clusters.Add(cluster);
        }

        /// <summary>
        /// Builds a point object whose attribute row holds only the integer PRIORITY column the
        /// clusterizer is told to read.
        /// </summary>
        private static MapObject Town(float x, float y, int priority)
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("PRIORITY", typeof(int));
            var row = table.NewRow();
            row["PRIORITY"] = priority;
            return new MapObject(PrimitiveFactory.Point(x, y), row);
        }

        [Fact]
        public void ObjectWithHigherPriorityLeadsClusterOfNearbyObjects()
        {
            // Тождественное преобразование: мировые координаты равны пикселам. A и B в 10 пикселах
            // друг от друга (радиус 32) - один кластер, ведущий B (приоритет выше); C далеко - отдельно.
            MapObject a = Town(10, 10, 1), b = Town(20, 10, 5), c = Town(100, 100, 3);
            // PriorityFieldName names the row column compared when choosing a cluster's leader.
            var clusterizer = new Clusterizer { IsClusteringEnabled = true, ClusteringRadius = 32, PriorityFieldName = "PRIORITY" };
            var renderer = new CollectingRenderer();
            using (var bitmap = new Bitmap(200, 200))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // Objects are added only after Begin; the identity view transform over a 200 by
                // 200 canvas keeps world and pixel coordinates equal.
                clusterizer.Begin(null, new RenderContext(graphics, Color.Empty, null, new TrivialViewTransform(200, 200)));
                foreach (MapObject town in new[] { a, b, c })
                    Assert.True(clusterizer.AddObject(graphics, town, DrawMode.Standard));
                // End hands the finished clusters to the renderer.
                clusterizer.End(renderer);
            }

            Assert.Equal(2, renderer.Clusters.Count);
            // The leader is listed first, and the cluster centre is the leader's point (20, 10),
            // not the midpoint (15, 10).
            Assert.Equal(new[] { b, a }, renderer.Clusters[0].Objects.ToArray());
            Assert.Equal(new PointD(20, 10), renderer.Clusters[0].Center);
            Assert.Equal(new[] { c }, renderer.Clusters[1].Objects.ToArray());
        }
    }
}
