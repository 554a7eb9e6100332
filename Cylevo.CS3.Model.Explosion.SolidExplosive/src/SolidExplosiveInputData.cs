/*
 * Data-contract input for a solid-explosive case, adding to ExplosionInputData an agent name, a
 * mass and an epsilon, each setter raising a change notification.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Explosion.SolidExplosive
{
    [DataContract]
    public class SolidExplosiveInputData : ExplosionInputData
    {
        /// <summary>
        /// The agent is held by its name as a string, not as a ChemicalAgent object.
        /// </summary>
        private string _chemicalAgentName;
        /// <summary>
        /// Only members marked DataMember enter the data contract, so these properties, not their
        /// backing fields, are what get serialized.
        /// </summary>
        [DataMember]
        public string ChemicalAgentName
        {
            get => _chemicalAgentName;
            set
            {
                _chemicalAgentName = value;
                OnPropertyChanged(nameof(ChemicalAgentName));
            }
        }
        
        private double _mass;
        [DataMember]
        public double Mass
        {
            get => _mass;
            set
            {
                _mass = value;
                OnPropertyChanged(nameof(Mass));
            }
        }

        private double _eplilon;
        [DataMember]
        public double Epsilon
        {
            get => _eplilon;
            set
            {
                _eplilon = value;
                OnPropertyChanged(nameof(Epsilon));
            }
        }
    }

}
