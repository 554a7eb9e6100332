using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    [Serializable]
    public class ReactorDestructionTaskInputData : ReactorDestructionInputData, ITaskInputDataWithEpicenter
    {
        /// <summary>
        /// Whole hours, unlike the TimeSpan fields next to it.
        /// </summary>
        private int _endTime;
        private int _outputCoordSystemCode;
        private RadiationShieldType _radiationShieldType;
        private TimeSpan _startTime;
        private TimeSpan _endTimeInPoint;

        /// <summary>
        /// These three methods expose the reactor position and its coordinate system as the
        /// epicenter for ITaskInputDataWithEpicenter.
        /// </summary>
        public double GetLatitude()
        {
            return ReactorLatitude;
        }

        public double GetLongitude()
        {
            return ReactorLongitude;
        }

        public int GetEpicenterCoordSystemCode()
        {
            return CoordSystemCode;
        }

        /// <summary>
        /// Копирует свойства аргумента в текущий объект
        /// </summary>
        /// <param name="source"></param>
        public override void CopyPropertiesFrom(ReactorDestructionInputData source)
        {
            // The base part is copied first; the fields below are copied only when the source is
            // this derived type, otherwise they keep their current values.
            base.CopyPropertiesFrom(source);

            var taskInput = source as ReactorDestructionTaskInputData;
            if (taskInput == null)
            {
                return;
            }

            StartTimeInPoint = taskInput.StartTimeInPoint;
            EndTimeInPoint = taskInput.EndTimeInPoint;
            EndTime = taskInput.EndTime;
            OutputCoordSystemCode = taskInput.OutputCoordSystemCode;
            // The two phase times are copied too, even though they are auto-properties that raise
            // no change event.
            EarlyPhaseDoseTime = taskInput.EarlyPhaseDoseTime;
            MiddlePhaseDoseTime = taskInput.MiddlePhaseDoseTime;
            RadiationShieldType = taskInput.RadiationShieldType;
        }

        /// <summary>
        /// Время прихода облака в расчетную точку, от часа запуска РУ или разрушения здания
        /// </summary>
        public TimeSpan StartTimeInPoint
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTimeInPoint");
            }
        }

        /// <summary>
        /// Время окончания облучения(завершения выброса или окончания восстановления в атмосфере) в расчетной точке, от часа запуска РУ или разрушения здания
        /// </summary>
        public TimeSpan EndTimeInPoint
        {
            get { return _endTimeInPoint; }
            set
            {
                _endTimeInPoint = value;
                OnPropertyChanged("EndTimeInPoint");
            }
        }

        /// <summary>
        /// Продолжительность аварии - время от начала выброса, до момента, когда облако все еще проходит над расчетной точкой, часов. В РКЗ это параметр "Продолжительность аварии"
        /// </summary>
        public int EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Код системы координат для выходных данных
        /// </summary>
        public int OutputCoordSystemCode
        {
            get { return _outputCoordSystemCode; }
            set
            {
                _outputCoordSystemCode = value;
                OnPropertyChanged("OutputCoordSystemCode");
            }
        }

        /// <summary>
        /// На какое время наступает ранняя фаза, с часа запуска ядерной установки аварии 
        /// </summary>
        public TimeSpan EarlyPhaseDoseTime { get; set; }

        /// <summary>
        /// На какое время наступает средняя фаза, с часа запуска ядерной установки аварии 
        /// </summary>
        public TimeSpan MiddlePhaseDoseTime { get; set; }

        /// <summary>
        /// No summary; the shielding kind is copied with the other task inputs in
        /// CopyPropertiesFrom.
        /// </summary>
        public RadiationShieldType RadiationShieldType
        {
            get { return _radiationShieldType; }
            set
            {
                _radiationShieldType = value;
                OnPropertyChanged("RadiationShieldType");
            }
        }
    }
}
