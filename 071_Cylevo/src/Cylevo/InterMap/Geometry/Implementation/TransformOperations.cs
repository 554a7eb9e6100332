using System;
using System.Drawing.Drawing2D;

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal class TransformOperations
    {
        public static readonly TransformOperations Instance = new TransformOperations();

        public void Transform(Primitive primitive, Matrix transformation) { throw new NotImplementedException("TODO core"); }
        public void Translate(Primitive primitive, float offsetX, float offsetY) { throw new NotImplementedException("TODO core"); }
    }
}
