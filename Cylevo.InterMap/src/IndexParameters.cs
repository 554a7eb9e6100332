using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    public class IndexParameters
    {
        /// <summary>
        /// Создает структуру с параметрами индекса по заданному экстенту и количеству документов, которое может поместиться в одной ячейке.
        /// </summary>
        /// <param name="extent">Экстент индекса.</param>
        /// <param name="count">Количество проиндексированных документов.</param>
        /// <param name="countInCell">Количество документов, которое может поместиться в одной ячейке.</param>
        public static IndexParameters Create(ExtentF extent, int count, int countInCell)
        {
            var idx = new IndexParameters();
            // k is the width-to-height ratio of the extent. An extent with zero height divides by
            // zero here.
            double k = (extent.XMax - extent.XMin) / (extent.YMax - extent.YMin);
            // Picks cells so that each holds about countInCell documents. For example, count 1000,
            // countInCell 10 and k 1 give XSize 10 and YSize 10.
            idx.XSize = (int)System.Math.Ceiling(System.Math.Sqrt(count * k / countInCell));
            idx.YSize = (int) System.Math.Ceiling(idx.XSize / k);
            idx.Extent = extent;
            return idx;
        }

        /// <summary>
        /// Экстент индекса.
        /// </summary>
        public ExtentF Extent { get; set; }

        [System.Obsolete("Заменить на Extent", true)]
        public ExtentF Box
        {
            get { return Extent; }
            set { Extent = value; }
        }
        
        /// <summary>
        /// Количество ячеек в заголовке по оси X (длина).
        /// </summary>
        public int XSize { get; set; }

        [System.Obsolete("Заменить на XSize", true)]
        public int dx
        {
            get { return XSize; }
            set { XSize = value; }
        }

        /// <summary>
        /// Количество ячеек в заголовке по оси Y (ширина).
        /// </summary>
        public int YSize { get; set; }

        [System.Obsolete("Заменить на YSize", true)]
        public int dy
        {
            get { return YSize; }
            set { YSize = value; }
        }
    }
}
