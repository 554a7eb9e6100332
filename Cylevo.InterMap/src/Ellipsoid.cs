/*
 * Models a reference ellipsoid by its semi-axes a and b, and keeps the flattening f and the
 * eccentricity e consistent with them as properties are set. The setters interact, so the order of
 * assignment decides which values are kept and which are derived.
 */
using System;

namespace Cylevo.InterMap
{
    public class Ellipsoid : SpatialObject
    {
        private double _Flattening;
        private double _A;
        private double _B;
        private double _Eccentricity;

        public Ellipsoid(string name)
            : base(name)
        { }

        public Ellipsoid(string name, int code, CoordinateSystemAuthority authority)
            : base(name, code, authority)
        {
        }

        /// <summary>
        /// Does nothing until both semi-axes are positive, leaving f and e at their previous
        /// values. For a = 2 and b = 1, f = 0.5 and e = sqrt(3/4) ≈ 0.866.
        /// </summary>
        private void _UpdateFlatteningAndEccentricity()
        {
            if (_A > 0.0 && _B > 0.0)
            {
                // f = (a-b)/a 
                _Flattening = (_A - _B) / _A;

                // e = Math.Sqrt((a^2 - b^2)/a^2) 
                _Eccentricity = Math.Sqrt((_A * _A - _B * _B) / (_A * _A));
            }
        }

        public double f
        {
            get { return _Flattening; }
            set
            {
                _Flattening = value;

                // When a is not yet set, only f is stored. Setting a later then derives b from
                // a and the stored f.
                if (_A > 0.0)
                {
                    // b = a - f.a
                    _B = _A - _Flattening * _A;
                    // e = Math.Sqrt((a^2 - b^2)/a^2) 
                    _Eccentricity = Math.Sqrt((_A * _A - _B * _B) / (_A * _A));
                }
            }
        }

        /// <summary>
        /// If b is not yet positive, it is derived from the stored f. Setting f = 0.5 and then a =
        /// 2 gives b = 1; with f still at 0, the same call gives b = a, a sphere. Once b is
        /// positive, setting a again keeps b and recomputes f instead.
        /// </summary>
        public double a
        {
            get { return _A; }
            set
            {
                _A = value;
                if (_B <= 0.0)
                    _B = _A - _Flattening * _A;
                _UpdateFlatteningAndEccentricity();
            }
        }

        /// <summary>
        /// Always recomputes f and e from the current a, so setting b after a overrides any
        /// flattening set earlier.
        /// </summary>
        public double b
        {
            get { return _B; }
            set
            {
                _B = value;
                _UpdateFlatteningAndEccentricity();
            }
        }

        public double e
        {
            get { return _Eccentricity; }
        }

        /// <summary>
        /// Copies the backing fields directly instead of going through the setters. No value is
        /// recomputed, so the copy matches the original exactly.
        /// </summary>
        public override object Clone()
        {
            Ellipsoid ellipsoid = new Ellipsoid(Name)
            {
                _A = this._A,
                _B = this._B,
                _Eccentricity = this._Eccentricity,
                _Flattening = this._Flattening,
                Code = this.Code,
                Authority = this.Authority,
                Description = Description
            };

            return ellipsoid;
        }
    }
}
