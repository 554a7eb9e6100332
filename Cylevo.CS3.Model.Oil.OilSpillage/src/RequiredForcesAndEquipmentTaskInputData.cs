namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    public class RequiredForcesAndEquipmentTaskInputData
    {
        // исходные данные для решения задания
        public RequiredForcesAndEquipmentTaskInputData()
        {
        }
        /// <summary>
        /// Without a Result only the coordinate code stays at zero and both volumes stay at zero;
        /// nothing here reads InputData in that case.
        /// </summary>
        public RequiredForcesAndEquipmentTaskInputData(OilSpillageTask task)
        {            
            if (task.Result != null)
            {
                this.OilVolume = task.Result.Volume;
                // Pollution volume is the sum over all contact points, e.g. points of 1.5 and 2.5
                // tonnes give 4 tonnes; an empty list leaves it at zero.
                foreach (OilWaterContactPoint owcp in task.Result.OilWaterContactPoints)
                {
                    this.WatecoursePollutionVolume += owcp.Volume;
                }
                this.LandDamageZoneWkt = task.Result.SpillageZoneWkt;
                // The coordinate code is taken from the task input so the copied zone WKT is read
                // in the system it was written in.
                this.CoordSystemCode = task.InputData.OutputCoordSystemCode;
            }
        }

        // объём разлитой нефти (тонн);
        public double OilVolume { get; set; }
        // объём нефти, попавший в водный объект (тонн);
        public double WatecoursePollutionVolume { get; set; }

        // зона разлива нефти
        public string LandDamageZoneWkt { get; set; }
        // система координат
        public int CoordSystemCode { get; set; }

        // площадь разлива нефти (гектаров);
        public double LandDamageZoneArea { get; set; }

        // время от получения сообщения о разливе до прибытия аварийно-спасательного нефтеразливочного отряда к месту ЧС (часов);
        public double OperationTime { get; set; }
        // производительность нефтесборного устройства (тонн/час);
        public double OilSkimmerPerformance { get; set; }
        // средняя ширина реки (м);
        public double RiverAverageWidth { get; set; }
        // средняя скорость течения потока (м/с).
        public double RiverAverageStreamSpeed { get; set; }
    }
}
