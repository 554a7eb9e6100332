using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    /// <summary>
    /// Every member is optional, so omitted values arrive as 0.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class WaterGauge
    {
        /// <summary>
        /// Глубина
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Depth { get; set; }

        /// <summary>
        /// Отметка      уровня   воды  по  поперечному    створу,    соответствующая    свободному
        /// прохождению   расчетного  весеннего  паводка в   соответствии    с   СНиП   за 30 лет
        /// [Reference to the mark of water surface at a cross-section corresponding to free passage of 
        /// design spring flood of 30 years according to Building Norms & Regulations.]
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double FloodLevel { get; set; }

        /// <summary>
        /// Coordinates carry no LatLon validation.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Latitude { get; set; }

        /// <summary>
        /// расстояние на местности между условной линией реки и вышеуказанной лев-й оси
        /// [Range GL between virtual river-line   and the above
        /// mentioned letter survey horizontal axis] 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double LeftBankFirstHorisontalAxisRiverDistance { get; set; }

        /// <summary>
        /// Отметка левобережной первой горизонтальной  оси русла реки
        /// [   Letter survey horizontal axis of river-bed  ]
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double LeftBankFirstHorisontalMark { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Longitude { get; set; }

        /// <summary>
        /// расстояние на местности между условной линией реки и вышеуказанной право-й оси
        /// [Range GL between virtual river-line   and the above
        /// mentioned letter survey horizontal axis] 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double RightBankFirstHorisontalAxisRiverDistance { get; set; }

        /// <summary>
        /// Отметка правобережной первой горизонтальной  оси русла реки
        /// [   Letter survey horizontal axis of river-bed  ]
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double RightBankFirstHorisontalMark { get; set; }

        /// <summary>
        /// Коэффициент шероховатости русла
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double RoughnessFactor { get; set; }

        /// <summary>
        /// Скорость течения
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Velocity { get; set; }

        /// <summary>
        /// Unlike FloodLevel, this has no summary.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double WaterLevel { get; set; }

        /// <summary>
        /// Ширина водотока
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double WaterStreamWidth { get; set; }
    }
}
