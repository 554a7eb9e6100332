/*
 * Contract for a renderer that toggles clustering and draws a cluster onto Graphics.
 */
using System.Drawing;

namespace Cylevo.InterMap.Clustering
{
    public interface IClusterizingRenderer
    {
        bool IsClusteringEnabled { get; set; }
        void RenderCluster(Graphics graphics, Cluster cluster, DrawMode drawType);
    }
}
