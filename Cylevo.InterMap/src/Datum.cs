/*
 * Holds a datum's identity from SpatialObject together with its ellipsoid.
 */
namespace Cylevo.InterMap
{
    public class Datum : SpatialObject
    {
        public Datum(string name) : base(name)
        { }

        public Datum(string name, int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : base(name, code, authority)
        {
        }

        public Ellipsoid Ellipsoid { get; set; }

        /// <summary>
        /// Deep-copies the ellipsoid, so Ellipsoid must be set; a null one throws
        /// NullReferenceException here.
        /// </summary>
        public override object Clone()
        {
            Datum datum = new Datum(Name)
            {
                Code = this.Code,
                Authority = this.Authority,
                Description = Description,
                Ellipsoid = this.Ellipsoid.Clone() as Ellipsoid
            };

            return datum;
        }
    }
}
