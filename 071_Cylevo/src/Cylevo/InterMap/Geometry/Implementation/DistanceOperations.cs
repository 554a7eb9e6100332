using System;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal class DistanceOperations
    {
        public static readonly DistanceOperations Instance = new DistanceOperations();

        public double GetAreaPolygon(Primitive polygon) { throw new NotImplementedException("TODO core"); }
        public double GetPerimeterPolygon(Primitive polygon) { throw new NotImplementedException("TODO core"); }
        public double GetPerimeterPolyline(Primitive polyline) { throw new NotImplementedException("TODO core"); }
        public PointF GetCenterPolygon(Primitive polygon) { throw new NotImplementedException("TODO core"); }
        public PointF GetCenterPolyline(Primitive polyline) { throw new NotImplementedException("TODO core"); }
        public PointF GetCenterPoint(Primitive point) { throw new NotImplementedException("TODO core"); }
        public double GetDistancePolygon(out PointF nearestPoint, PointF point, Primitive polygon) { throw new NotImplementedException("TODO core"); }
        public double GetOrientedDistancePolygon(out PointF nearestPoint, PointF point, Primitive polygon) { throw new NotImplementedException("TODO core"); }
        public double GetDistancePolyline(out PointF nearestPoint, PointF point, Primitive polyline) { throw new NotImplementedException("TODO core"); }
        public double GetDistancePoint(out PointF nearestPoint, PointF point, Primitive points) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePolygonPolygon(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePolygonPolyline(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePolygonPoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePolylinePolyline(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePolylinePoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
        public double GetMinDistancePointPoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b) { throw new NotImplementedException("TODO core"); }
    }
}
