/*
 * Base for coordinate transformations between two coordinate systems, and the entry point that
 * builds them. Construct chooses the implementation. When both ends are Proj4Net-backed systems,
 * it asks a cached Proj4Net transform factory for a transform; otherwise it falls back to an
 * OldGeoTransform initialised from the two objects. Point transforms funnel through the abstract
 * four-argument Transform, and Proj4Net exceptions raised along the way are rewrapped as
 * ProjectionEngineException.
 */
using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    public abstract class GeoTransform : IGeoTransform
    {
        // Кэшируется для ускорения операций
        static Proj4Net.CoordinateTransformFactory _CoordinateTransformFactory;

        public abstract DatumTransformParameters[] TransformChain { get; }

        public abstract  CoordinateSystem SourceCS { get; }
        public abstract  CoordinateSystem DestinationCS { get; }

        [Obsolete("Использовать метод GeoTransform.FromCodes()")]
        public abstract void Init(int fromCode, int toCode, int transformCode1, int transformCode2);

        [Obsolete("Использовать метод GeoTransform.FromCodes()")]
        public abstract void Init(int fromCode, int toCode, int transformCode);

        [Obsolete("Использовать метод GeoTransform.FromCodes()")]
        public abstract void Init(int fromCode, int toCode);

        [Obsolete("Использовать метод GeoTransform.Construct()")]
        public abstract void Init(SpatialObject from, SpatialObject to);

        [Obsolete("Использовать метод GeoTransform.Construct()")]
        public abstract void Init(SpatialObject from, SpatialObject to, DatumTransformParameters[] chain);

        [Obsolete("Использовать методы интерфейса IGeoTransform")]
        public abstract void Transform(double inX, double inY, out double outX, out double outY);

        /// <summary>
        /// Always builds an OldGeoTransform with the explicit chain, even for Proj4Net-backed
        /// systems.
        /// </summary>
        [Obsolete]
        public static GeoTransform Construct(SpatialObject fromCS, SpatialObject toCS, params DatumTransformParameters[] chain)
        {
            OldGeoTransform oldGeoTransform = new OldGeoTransform();
            oldGeoTransform.Init(fromCS, toCS, chain);
            return oldGeoTransform;
        }

        [Obsolete]
        public static GeoTransform FromCodes(int fromCode, int toCode, int transformCode)
        {
            OldGeoTransform oldGeoTransform = new OldGeoTransform();
            oldGeoTransform.Init(fromCode, toCode, transformCode);
            return oldGeoTransform;
        }

        [Obsolete]
        public static GeoTransform FromCodes(int fromCode, int toCode, int transformCode1, int transformCode2)
        {
            OldGeoTransform oldGeoTransform = new OldGeoTransform();
            oldGeoTransform.Init(fromCode, toCode, transformCode1, transformCode2);
            return oldGeoTransform;
        }

        [Obsolete("Использовать сравнение с null")]
        public abstract bool IsInit { get; }

        /// <summary>
        /// Both codes resolve as EPSG with the ESRI fallback. The two-argument call binds to the
        /// non-params Construct below, because C# prefers a method applicable in its normal form
        /// over an expanded params form.
        /// </summary>
        public static GeoTransform FromCodes(int codeFrom, int codeTo)
        {
            return Construct(CoordinateSystem.FromCode(codeFrom), CoordinateSystem.FromCode(codeTo));
        }

        public static GeoTransform Construct(SpatialObject fromCS, SpatialObject toCS)
        {
            try
            {
                var fromCS_p4n = fromCS as IProj4NetCoordinateSystem;
                var toCS_p4n = toCS as IProj4NetCoordinateSystem;

                // If either side lacks Proj4Net backing, for example a plain clone of a coordinate
                // system, the pair goes to OldGeoTransform instead.
                if (fromCS_p4n != null && toCS_p4n != null)
                {
                    // The transform factory is created and used under the same lock as the
                    // reference-system factory. Its lazy creation therefore happens once, and
                    // these paths never call Proj4Net concurrently.
                    lock (CoordinateSystem.CoordinateReferenceSystemFactory)
                    {
                        if (_CoordinateTransformFactory == null)
                        {
                            _CoordinateTransformFactory = new Proj4Net.CoordinateTransformFactory();
                        }

                        // The casts to CoordinateSystem rely on the Proj4Net-backed object being a
                        // CoordinateSystem. This holds for Proj4NetGeodeticCoordinateSystem and
                        // Proj4NetProjectedCoordinateSystem.
                        return new Proj4NetGeoTransform(
                            _CoordinateTransformFactory.CreateTransform(
                                  fromCS_p4n.CoordinateReferenceSystem,
                                  toCS_p4n.CoordinateReferenceSystem),
                            (CoordinateSystem)fromCS,
                            (CoordinateSystem)toCS);
                    }
                }

                var oldGeoTransform = new OldGeoTransform();
                oldGeoTransform.Init(fromCS, toCS);

                return oldGeoTransform;
            }
            catch (Proj4Net.Proj4NetException pe)
            {
                throw new ProjectionEngineException(pe);
            }
        }

        public override string ToString()
        {
            if (SourceCS == null || DestinationCS == null)
                return base.ToString();

            return $"{SourceCS.Name} to {DestinationCS.Name}";
        }

        /// <summary>
        /// Delegates to the abstract four-argument Transform, so subclasses only need to implement
        /// that overload.
        /// </summary>
        public virtual PointD Transform(PointD pointFrom)
        {
            try
            {
                double resultX, resultY;
                Transform(pointFrom.X, pointFrom.Y, out resultX, out resultY);
                return new PointD(resultX, resultY);
            }
            catch (Proj4Net.Proj4NetException pe)
            {
                throw new ProjectionEngineException(pe);
            }
        }

        /// <summary>
        /// Transforms the points in place. A size of -1 means up to the end: with 10 points and
        /// start 2, indices 2 to 9 are replaced. Bounds are not checked in advance, so a range that
        /// runs past the end throws IndexOutOfRangeException after the earlier points have already
        /// been replaced. A Proj4Net failure likewise leaves the points before it transformed.
        /// </summary>
        public virtual void Transform(PointD[] points, int start = 0, int size = -1)
        {
            try
            {
                if (size == -1)
                {
                    size = points.Length - start;
                }

                var end = start + size;

                for (var i = start; i < end; ++i)
                {
                    points[i] = Transform(points[i]);
                }
            }
            catch (Proj4Net.Proj4NetException pe)
            {
                throw new ProjectionEngineException(pe);
            }
        }

        /// <summary>
        /// Reports the source system's code, which is -1 for systems built from PROJ.4 strings or
        /// by name only.
        /// </summary>
        int IGeoTransform.CodeFrom
        {
            get { return SourceCS.Code; }
        }

        int IGeoTransform.CodeTo
        {
            get { return DestinationCS.Code; }
        }
    }
}
