/*
 * Gathers the input data, the chosen fuel and a set of numeric and text values for a pool-fire
 * calculation as plain auto-properties. Nothing here computes or checks them, so each member holds
 * whatever a caller last assigned.
 */
namespace Cylevo.CS3.Model.Fire.PoolFire
{
    public class CalculationModel
    {
        /// <summary>
        /// Typed as the base FireInputData, so a PoolFireInputData can be stored here, but its
        /// pool-specific members need a cast to reach.
        /// </summary>
        public FireInputData InputData { get; set; }
        public Fuel Fuel { get; set; }

        public double g { get; set; }
        public double q { get; set; }
        public double Ef { get; set; }
        public double m_ { get; set; }
        public double Fq { get; set; }
        public double Fv { get; set; }
        public double Fh { get; set; }
        public double a { get; set; }
        public double distance { get; set; }
        public double b { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double E { get; set; }
        public double F { get; set; }
        public double d { get; set; }
        public double L { get; set; }

        public string L_Formula { get; set; }

        public double u0 { get; set; }
        public double teta { get; set; }
        
        public double tay { get; set; }
        public double TimeExpositionPoolFire { get; set; }
        public double ThermalRadiationIntensity { get; set; }
    }
}
