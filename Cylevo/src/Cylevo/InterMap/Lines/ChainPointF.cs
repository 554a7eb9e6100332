using System;
using System.Drawing;

namespace Cylevo.InterMap.Lines
{
    /// <summary>
    /// Описывает характеристики точки на линии.
    /// </summary>
    public struct ChainPointF
    {
        /// <summary>
        /// Координата X точки на линии.
        /// </summary>
        public Single X { get; set; }

        /// <summary>
        /// Координата Y точки на линии.
        /// </summary>
        public Single Y { get; set; }

        /// <summary>
        /// Координата на линии точки на линии.
        /// </summary>
        public Single Position { get; set; }

        /// <summary>
        /// A new PointF is built on every access.
        /// </summary>
        public PointF Point
        {
            get { return new PointF(X, Y); }
        }

        /// <summary>
        /// Position is stored as given and is not checked against X and Y.
        /// </summary>
        public ChainPointF(PointF point, Single position)
        {
            this.X = point.X;
            this.Y = point.Y;
            this.Position = position;
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces around the text.
            return String.Format("{{X={0}; Y={1}; Position={2}}}", this.X, this.Y, this.Position);
        }
    } // class ChainPointF
} // namespace Cylevo.InterMap.Lines
