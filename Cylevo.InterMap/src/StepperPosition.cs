/*
 * Pairs a point on the offset curve with the index of its polyline segment; Stepper saves and
 * restores positions by value.
 */
using System.Drawing;

namespace Cylevo.InterMap
{
    internal struct StepperPosition
    {
        #region ClassData
        public static readonly StepperPosition Empty = new StepperPosition(PointF.Empty, 0);
        #endregion

        #region PublicData
        public PointF Point;
        public int Index;
        #endregion

        #region PublicInterface
        public StepperPosition(PointF pointF, int iIndex)
        {
            Point = pointF;
            Index = iIndex;
        }
        #endregion
    }
}
