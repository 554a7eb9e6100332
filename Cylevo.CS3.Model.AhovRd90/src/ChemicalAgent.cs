/*
 * Holds the physical properties and coefficient sets of one chemical agent, plus a shared static
 * catalogue of four preset agents. The first nine properties store into private fields and call
 * the inherited OnPropertyChanged with their own name on every set. The later auto-properties do
 * no such call. The catalogue is built lazily: the first call to StandartChemicalAgent fills the
 * static list through defautInit, and every later call returns that same list instance, so any
 * edits a caller makes to it are seen by all later callers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.AhovRd90
{
    public class ChemicalAgent : NamedElement
    {
        private double _densityGas;
        private double _densityFluid;
        private double _boilingTemperature;
        private double _thresholdToksodoza;
        private double _k1;
        private double _k2;
        private double _k3;
        private CoefK7 _k7PrimaryCloud;
        private CoefK7 _k7SecondaryCloud;
        /// <summary>
        /// Shared catalogue; stays null until StandartChemicalAgent first runs, and is then kept
        /// for the life of the process.
        /// </summary>
        private static List<ChemicalAgent> _chemicalAgents;

        public double DensityGas
        {
            get { return _densityGas; }
            set
            {
                _densityGas = value;
                OnPropertyChanged("DensityGas");
            }
        }

        public double DensityFluid
        {
            get { return _densityFluid; }
            set
            {
                _densityFluid = value;
                OnPropertyChanged("DensityFluid");
            }
        }

        public double BoilingTemperature
        {
            get { return _boilingTemperature; }
            set
            {
                _boilingTemperature = value;
                OnPropertyChanged("BoilingTemperature");
            }
        }

        public double ThresholdToksodoza
        {
            get { return _thresholdToksodoza; }
            set
            {
                _thresholdToksodoza = value;
                OnPropertyChanged("ThresholdToksodoza");
            }
        }

        public double K1
        {
            get { return _k1; }
            set
            {
                _k1 = value;
                OnPropertyChanged("K1");
            }
        }

        public double K2
        {
            get { return _k2; }
            set
            {
                _k2 = value;
                OnPropertyChanged("K2");
            }
        }

        public double K3
        {
            get { return _k3; }
            set
            {
                _k3 = value;
                OnPropertyChanged("K3");
            }
        }

        /// <summary>
        /// Each CoefK7 holds five values keyed by the temperatures in its property names (-40, -20,
        /// 0, 20, 40); primary and secondary clouds keep separate sets.
        /// </summary>
        public CoefK7 K7PrimaryCloud
        {
            get { return _k7PrimaryCloud; }
            set
            {
                _k7PrimaryCloud = value;
                OnPropertyChanged("K7PrimaryCloud");
            }
        }

        public CoefK7 K7SecondaryCloud
        {
            get { return _k7SecondaryCloud; }
            set
            {
                _k7SecondaryCloud = value;
                OnPropertyChanged("K7SecondaryCloud");
            }
        }

        /// <summary>
        /// These auto-properties skip OnPropertyChanged, so bindings are not told when they change;
        /// the presets leave all of them at default values.
        /// </summary>
        public double KA { get; set; }
        public double KB { get; set; }
        public double KCa { get; set; }
        public double MolecularMass { get; set; }
        public double StorageTemperature { get; set; }
        public bool IsLnAntoineFormula { get; set; }

        /// <summary>
        /// With XmlSerializer, [XmlElement] on a list writes each item as a repeated element
        /// directly under the agent, with no wrapping list element; the presets leave this null.
        /// </summary>
        [XmlElement]
        public List<Neutralizer> Neutralizers { get; set; }

        public string MarkGasMask { get; set; }

        /// <summary>
        /// Коэффициент соразмерности для водяной завесы (NaN — водяная завеса не применяется)
        /// </summary>
        public double WaterCurtainAspectRatio { get; set; } = double.NaN;

        /// <summary>
        /// Replaces the cache with a new list of four preset agents; Neutralizers, MarkGasMask and
        /// the K-A/K-B group keep their defaults, and WaterCurtainAspectRatio stays NaN.
        /// </summary>
        private static void defautInit()
        {
            _chemicalAgents = new List<ChemicalAgent>();
            _chemicalAgents.Add(new ChemicalAgent
            {
                Name = "Хлор",
                DensityGas = 0.0032,
                DensityFluid = 1.553,
                BoilingTemperature = -34.1,
                ThresholdToksodoza = 0.6,
                K1 = 0.18,
                K2 = 0.052,
                K3 = 1,
                K7PrimaryCloud = new CoefK7 { K7TNegative40 = 0, K7TNegative20 = 0.3, K7T0 = 0.6, K7T20 = 1, K7T40 = 1.4 },
                K7SecondaryCloud = new CoefK7 { K7TNegative40 = 0.9, K7TNegative20 = 1, K7T0 = 1, K7T20 = 1, K7T40 = 1 }
            });
            _chemicalAgents.Add(new ChemicalAgent
            {
                Name = "Аммиак1",
                DensityGas = 0.0008,
                DensityFluid = 0.681,
                BoilingTemperature = -33.42,
                ThresholdToksodoza = 15,
                K1 = 0.18,
                K2 = 0.025,
                K3 = 0.04,
                K7PrimaryCloud = new CoefK7 { K7TNegative40 = 0, K7TNegative20 = 0.3, K7T0 = 0.6, K7T20 = 1, K7T40 = 1.4 },
                K7SecondaryCloud = new CoefK7 { K7TNegative40 = 0.9, K7TNegative20 = 1, K7T0 = 1, K7T20 = 1, K7T40 = 1 }
            });
            // This entry shares DensityFluid, BoilingTemperature, ThresholdToksodoza, K2 and K3
            // with the previous one, but has NaN DensityGas, K1 of 0.01 instead of 0.18, and a
            // primary-cloud K7 of 1 from -20 upward instead of 0.3/0.6/1/1.4.
            _chemicalAgents.Add(new ChemicalAgent
            {
                Name = "Аммиак2",
                DensityGas = double.NaN,
                DensityFluid = 0.681,
                BoilingTemperature = -33.42,
                ThresholdToksodoza = 15,
                K1 = 0.01,
                K2 = 0.025,
                K3 = 0.04,
                K7PrimaryCloud = new CoefK7 { K7TNegative40 = 0, K7TNegative20 = 1, K7T0 = 1, K7T20 = 1, K7T40 = 1 },
                K7SecondaryCloud = new CoefK7 { K7TNegative40 = 0.9, K7TNegative20 = 1, K7T0 = 1, K7T20 = 1, K7T40 = 1 }
            });
            // DensityGas is NaN here as well, so any arithmetic that uses it for this agent yields
            // NaN; K1 is 0 and both K7 sets are identical.
            _chemicalAgents.Add(new ChemicalAgent
            {
                Name = "Нитрил акриловой кислоты",
                DensityGas = double.NaN,
                DensityFluid = 0.806,
                BoilingTemperature = 77.3,
                ThresholdToksodoza = 0.75,
                K1 = 0,
                K2 = 0.007,
                K3 = 0.8,
                K7PrimaryCloud = new CoefK7 { K7TNegative40 = 0.04, K7TNegative20 = 0.1, K7T0 = 0.4, K7T20 = 1, K7T40 = 2.4 },
                K7SecondaryCloud = new CoefK7 { K7TNegative40 = 0.04, K7TNegative20 = 0.1, K7T0 = 0.4, K7T20 = 1, K7T40 = 2.4 }
            });
        }

        /// <summary>
        /// Returns the live shared list rather than a copy; adding, removing or editing entries
        /// changes the catalogue for everyone.
        /// </summary>
        public static List<ChemicalAgent> StandartChemicalAgent()
        {
            // Initialises only on the first call; after that the null check is false and the
            // existing list is returned.
            if (_chemicalAgents == null)
            {
                defautInit();
            }
            return _chemicalAgents;
        }
    }
}
