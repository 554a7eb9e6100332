using System;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal partial class GeometryProcessor
    {
        private void AddVertex(float x, float y) { throw new NotImplementedException("TODO core"); }
        private void IndexVertices() { throw new NotImplementedException("TODO core"); }
        private void SelectUniqueVertices() { throw new NotImplementedException("TODO core"); }
        private void SelectDuplicatedVertices() { throw new NotImplementedException("TODO core"); }
        private void SelectSymmetricDifferenceVertices() { throw new NotImplementedException("TODO core"); }
        private int AddCross(float u, int vertex, Operand operand) { throw new NotImplementedException("TODO core"); }
        private void ConnectCrosses(int a, int b) { throw new NotImplementedException("TODO core"); }
        private int AddClipCross(ClipCrossFlags flags, float pos, float x, float y, int clipVertex) { throw new NotImplementedException("TODO core"); }
        private void CrossDisableForward(int cross) { throw new NotImplementedException("TODO core"); }
        private void CrossFlipForward(int cross) { throw new NotImplementedException("TODO core"); }
        private void GroupCrosses(out int firstCount, out int secondCount, int cross) { throw new NotImplementedException("TODO core"); }
        private bool CheckCrosses(PointF[] a, bool isAClosed, ExtentF aBounds, PointF[] b, bool isBClosed, ExtentF bBounds) { throw new NotImplementedException("TODO core"); }
        private bool CheckCrosses(PointF[] a, bool isClosed, ExtentF bounds) { throw new NotImplementedException("TODO core"); }
        private bool CheckCrossesPoints(PointF[] a, PointF[] b) { throw new NotImplementedException("TODO core"); }
        private bool CheckCrossesPoints(PointF[] a) { throw new NotImplementedException("TODO core"); }
        private void ContourBegin() { throw new NotImplementedException("TODO core"); }
        private Part PartEnd(bool isClosed, bool isShifted) { throw new NotImplementedException("TODO core"); }
        private Primitive BuildPolygonPrimitive() { throw new NotImplementedException("TODO core"); }
        private Primitive BuildPolylinePrimitive() { throw new NotImplementedException("TODO core"); }
        private Primitive BuildPointPrimitive() { throw new NotImplementedException("TODO core"); }
        private void RebuildPolygonPrimitive(Primitive primitive) { throw new NotImplementedException("TODO core"); }
        private void RebuildPolylinePrimitive(Primitive primitive) { throw new NotImplementedException("TODO core"); }
        private PointF[] DeleteZeroDistance(PointF[] points) { throw new NotImplementedException("TODO core"); }
    }
}
