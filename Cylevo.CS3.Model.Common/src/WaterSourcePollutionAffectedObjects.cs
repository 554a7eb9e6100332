using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Объект, описывающий объекты инфраструктуры, попавшие в зону распространения химически опасных веществ по воде
    /// </summary>
    public class WaterSourcePollutionAffectedObjects : AffectedAddressObject
    {
        #region Public Properties

        /// <summary>
        /// Концентрация загрязнения.
        /// </summary>
        [DataMember]
        public double Concentration { get; set; }

        /// <summary>
        /// Время достижения области, в которой расположен объект загрязнения.
        /// </summary>
        /// <remarks>
        /// Для поверхностных источников - время, через которое область будет охвачена 
        /// распространением только верхнего слоя загрязнения.
        /// Для подземных источников - время, через которое область будет охвачена 
        /// распространением всего загрязнения. Из-за горизонтального потока загрязнение 
        /// может достичь какой то области и через меньшее время, но эта концентрация будет 
        /// нестабильной, так как обрезается с одной стороны.
        /// <para/>
        /// Равно нулю для стационарных источников, так как они не передвигаются.
        /// <para/>
        /// Равно null, если недостижим из-за очень маленькой концентрации.
        /// </remarks>
        [DataMember]
        public TimeSpan? Time { get; set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Конструктор для класса <see cref="WaterSourcePollutionAffectedObjects"/>
        /// </summary>
        public WaterSourcePollutionAffectedObjects() : base() { }

        /// <summary>
        /// Параметрический конструктор для класса <see cref="WaterSourcePollutionAffectedObjects"/>
        /// </summary>
        /// <param name="obj">Объект с типом <see cref="AffectedAddressObject"/></param>
        public WaterSourcePollutionAffectedObjects(AffectedAddressObject obj) : base()
        {
            // Copies references, not clones: ChildObjects, AffectedArea and the other reference
            // members are shared with obj. A null obj throws NullReferenceException.
            Id = obj.Id;
            Type = obj.Type;
            AffectedArea = obj.AffectedArea;
            AffectedPeopleInfo = obj.AffectedPeopleInfo;
            ChildObjects = obj.ChildObjects;
            Name = obj.Name;
            PopulationInAccidentZone = obj.PopulationInAccidentZone;
            ObjectType = obj.ObjectType;
            Address = obj.Address;
        }

        #endregion
    }
}
