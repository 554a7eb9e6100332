/*
 * Holds the output of a repair-work volume calculation: how many squads of each kind are needed,
 * lists of squads and resources, the flooded town area and population the calculation used, and
 * the resulting operations. Each property keeps its value in a private field. Each setter stores
 * the value and then raises PropertyChanged with that property's name, so bound views refresh
 * after every assignment. The class computes nothing itself, and filling it in property by
 * property fires one notification per assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    using System;
    using System.Collections.Generic;

    using Cylevo.CS3.Model.Operations;

    /// <summary>
    /// Результат расчета объемов работ по ликвидации последствий весеннего половодья.
    /// </summary>
    public class FreshetRepairOperationsResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Количество аварийно-технических команд восстановления ЛЭП.
        /// </summary>
        [Description("Количество аварийно-технических команд восстановления ЛЭП")]
        public Int32 MagistralPowerLinesSquadsNumber
        {
            get { return _magistralPowerLinesSquadsNumber; }
            set
            {
                // The new value is stored without being compared to the old one, so assigning the
                // same count again still raises PropertyChanged.
                _magistralPowerLinesSquadsNumber = value;
                // The name is passed as a literal instead of relying on the CallerMemberName
                // default. After renaming the property this string must be changed too, or
                // listeners that filter by name will miss the update.
                OnPropertyChanged("MagistralPowerLinesSquadsNumber");
            }
        }

        /// <summary>
        /// Количество команд связи.
        /// </summary>
        [Description("Количество команд связи")]
        public Int32 CommunicationLinkSquadsNumber
        {
            get { return _communicationLinkSquadsNumber; }
            set
            {
                // Negative or zero counts are accepted as given; no range is enforced here.
                _communicationLinkSquadsNumber = value;
                OnPropertyChanged("CommunicationLinkSquadsNumber");
            }
        }

        /// <summary>
        /// Количество аварийно-техническиx команд на электросетях.
        /// </summary>
        [Description("Количество аварийно-технических команд на электросетях")]
        public Int32 PowerLinesSquadsNumber
        {
            get { return _powerLinesSquadsNumber; }
            set
            {
                _powerLinesSquadsNumber = value;
                OnPropertyChanged("PowerLinesSquadsNumber");
            }
        }

        /// <summary>
        /// Количество аварийно-технических команд для ликвидации аварии на водопроводных сетях.
        /// </summary>
        [Description("Количество аварийно-технических команд для ликвидации аварии на водопроводных сетях")]
        public Int32 WaterSupplyNetworkSquadsNumber
        {
            get { return _waterSupplyNetworkSquadsNumber; }
            set
            {
                _waterSupplyNetworkSquadsNumber = value;
                OnPropertyChanged("WaterSupplyNetworkSquadsNumber");
            }
        }

        /// <summary>
        /// Количество аварийно-технических команд для ликвидации аварии на канализационных сетях.
        /// </summary>
        [Description("Количество аварийно-технических команд для ликвидации аварий на канализационных сетях")]
        public Int32 SewerageSquadsNumber
        {
            get { return _sewerageSquadsNumber; }
            set
            {
                _sewerageSquadsNumber = value;
                OnPropertyChanged("SewerageSquadsNumber");
            }
        }

        /// <summary>
        /// Количество аварийно-технических команд для ликвидации аварий на теплосетях.
        /// </summary>
        [Description("Количество аварийно-технических команд для ликвидации аварий на теплосетях")]
        public Int32 HeatSupplyNetworkSquadsNumber
        {
            get { return _heatSupplyNetworkSquadsNumber; }
            set
            {
                _heatSupplyNetworkSquadsNumber = value;
                OnPropertyChanged("HeatSupplyNetworkSquadsNumber");
            }
        }

        /// <summary>
        /// Количество бригад защиты мостов для оборудования сходней.
        /// </summary>
        [Description("Количество команд защиты мостов для оборудования сходней")]
        public Int32 GangwaySquadsNumber
        {
            get { return _gangwaySquadsNumber; }
            set
            {
                // Gangway squads and wharf squads are both bridge-protection squads but are
                // counted separately, so a total of bridge-protection squads has to add both
                // properties together with BridgeRepairSquadsNumber.
                _gangwaySquadsNumber = value;
                OnPropertyChanged("GangwaySquadsNumber");
            }
        }

        /// <summary>
        /// Количество бригад защиты мостов для оборудования причальных сооружений.
        /// </summary>
        [Description("Количество команд по защите мостов для оборудования причалов")]
        public Int32 WharfSquadsNumber
        {
            get { return _wharfSquadsNumber; }
            set
            {
                _wharfSquadsNumber = value;
                OnPropertyChanged("WharfSquadsNumber");
            }
        }

        /// <summary>
        /// Количество дорожно-восстановительных бригад для восстановления и строительства дамб.
        /// </summary>
        [Description("Количество дорожно-восстановительных команд для восстановления и строительства дамб")]
        public Int32 DamRepairSquadsNumber
        {
            get { return _damRepairSquadsNumber; }
            set
            {
                // Dam repair and road repair squads are separate counts. The input data likewise
                // keeps separate crew sizes for them, DamRepairSquadStuffNumber and
                // RoadRepairSquadStuffNumber, both 35 by default.
                _damRepairSquadsNumber = value;
                OnPropertyChanged("DamRepairSquadsNumber");
            }
        }

        /// <summary>
        /// Количество дорожно-восстановительных бригад для восстановления разрушенных дорог.
        /// </summary>
        [Description("Количество дорожно-восстановительных команд для восстановления разрушенных дорог")]
        public Int32 RoadRepairSquadsNumber
        {
            get { return _roadRepairSquadsNumber; }
            set
            {
                _roadRepairSquadsNumber = value;
                OnPropertyChanged("RoadRepairSquadsNumber");
            }
        }

        /// <summary>
        /// Количество бригад защиты животных для захоронения крупнорогатого скота.
        /// </summary>
        [Description("Количество бригад защиты животных для захоронения крупнорогатого скота")]
        public Int32 CattleBurialSquadsNumber
        {
            get { return _cattleBurialSquadsNumber; }
            set
            {
                _cattleBurialSquadsNumber = value;
                OnPropertyChanged("CattleBurialSquadsNumber");
            }
        }

        /// <summary>
        /// Количество бригад защиты животных для захоронения мелкорогатого скота и свиней.
        /// </summary>
        [Description("Количество бригад защиты животных для захоронения мелкорогатого скота и свиней")]
        public Int32 SmallCattleBurialSquadsNumber
        {
            get { return _smallCattleBurialSquadsNumber; }
            set
            {
                _smallCattleBurialSquadsNumber = value;
                OnPropertyChanged("SmallCattleBurialSquadsNumber");
            }
        }

        /// <summary>
        /// Количество бригад защиты мостов для восстановления разрушенных мостов.
        /// </summary>
        [Description("Количество команд по защите мостов для восстановления разрушенных мостов")]
        public Int32 BridgeRepairSquadsNumber
        {
            get { return _bridgeRepairSquadsNumber; }
            set
            {
                _bridgeRepairSquadsNumber = value;
                OnPropertyChanged("BridgeRepairSquadsNumber");
            }
        }

        /// <summary>
        /// Необходимое количество формирований.
        /// </summary>
        public List<ResourceAmount> Squads
        {
            // Returns the stored list itself. Adding or removing items through it changes this
            // result in place and raises no PropertyChanged; only assigning a new list notifies.
            get { return _squads; }
            set
            {
                // Null is accepted and stored, and PropertyChanged still fires, so readers of
                // Squads must allow for null.
                _squads = value;
                OnPropertyChanged("Squads");
            }
        }

        /// <summary>
        /// Необходимое количество ресурсов.
        /// </summary>
        public List<ResourceNorm> Resources
        {
            get { return _resources; }
            set
            {
                // The same rules as for Squads apply: the list is kept by reference and only
                // replacing it raises the event.
                _resources = value;
                OnPropertyChanged("Resources");
            }
        }

        /// <summary>
        /// Численность городского населения, попавшего в затопленную зону.
        /// </summary>
        [Description("Численность городского населения, попавшего в зону наводнения, чел")]
        public Int32 FloodZoneTownPopulation
        {
            // Unlike the input's FloodZoneTownPopulation, which is Int32? and may be left null,
            // this is a plain Int32 that holds a concrete figure. It stays 0 until set.
            get { return _floodZoneTownPopulation; }
            set
            {
                _floodZoneTownPopulation = value;
                OnPropertyChanged("FloodZoneTownPopulation");
            }
        }

        /// <summary>
        /// Площадь затопления городской зоны, кв. км.
        /// </summary>
        [Description("Площадь затопления городской зоны, кв. км")]
        public Double FloodedTownArea
        {
            // A plain Double in square kilometres that reads 0 until assigned, whereas the input's
            // counterpart is nullable.
            get { return _floodedTownArea; }
            set
            {
                _floodedTownArea = value;
                OnPropertyChanged("FloodedTownArea");
            }
        }

        /// <summary>
        /// Результирующие операции.
        /// </summary>
        public Operation[] Operations
        {
            get { return _operations; }
            set
            {
                // The array is stored by reference, so changing its elements after assignment
                // raises no notification.
                _operations = value;
                OnPropertyChanged("Operations");
            }
        }

        /// <summary>
        /// Until a setter runs, every count field reads 0 and the list and array fields read null.
        /// A freshly created result is therefore indistinguishable from one that computed zero
        /// squads.
        /// </summary>
        Int32 _magistralPowerLinesSquadsNumber;
        Int32 _communicationLinkSquadsNumber;
        Int32 _powerLinesSquadsNumber;
        Int32 _waterSupplyNetworkSquadsNumber;
        Int32 _sewerageSquadsNumber;
        Int32 _heatSupplyNetworkSquadsNumber;
        Int32 _gangwaySquadsNumber;
        Int32 _wharfSquadsNumber;
        Int32 _damRepairSquadsNumber;
        Int32 _roadRepairSquadsNumber;
        Int32 _cattleBurialSquadsNumber;
        Int32 _smallCattleBurialSquadsNumber;
        Int32 _bridgeRepairSquadsNumber;
        List<ResourceAmount> _squads;
        List<ResourceNorm> _resources;
        Double _floodedTownArea;
        Int32 _floodZoneTownPopulation;
        Operation[] _operations;

        /// <summary>
        /// The field-targeted NonSerialized attribute applies to the event's generated delegate
        /// field. Serializers that honour it therefore skip the subscribers instead of trying to
        /// serialize whatever objects handle the event.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes")]
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGenerated()]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The delegate is read once into a local, so a handler that unsubscribes on another
            // thread between the null check and the call cannot make the invocation hit null.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                // Handlers run synchronously on the setter's thread. If a handler throws, the
                // exception leaves the setter after the field has already been updated.
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
