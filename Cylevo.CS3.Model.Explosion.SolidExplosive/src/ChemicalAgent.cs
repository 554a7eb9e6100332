/*
 * Named chemical agent holding an equivalence factor and a density; each setter stores the value,
 * then raises the inherited property-changed notification.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Explosion.SolidExplosive
{
    public class ChemicalAgent : NamedElement
    {
        private double _equivalence;
        public double Equivalence
        {
            get => _equivalence;
            set
            {
                // No range or equality check, so any value is kept and the notification fires even
                // when the value is unchanged.
                _equivalence = value;
                OnPropertyChanged(nameof(Equivalence));
            }
        }

        private double _density;
        public double Density
        {
            get => _density;
            set
            {
                _density = value;
                OnPropertyChanged(nameof(Density));
            }
        }
    }
}
