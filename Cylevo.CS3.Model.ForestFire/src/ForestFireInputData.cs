/*
 * Holds the parameters of a forest fire spread calculation as a serializable object that can be
 * bound to a UI. Most setters store the value and then raise PropertyChanged, so listeners see the
 * new value when they are notified. Check is meant to run before a calculation: it tests the fire
 * place, duration, time and grid steps, and the weather list, and throws on the first rule broken.
 * Each weather item goes through CheckWeather, which tests wind data and then calls the item's own
 * Check.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ForestFire
{
    /// <summary>
    /// Входные параметры расчета лесного пожара
    /// </summary>
    [Serializable]
    public class ForestFireInputData : INotifyPropertyChanged
    {
        /// <summary>
        /// Дата и время обнаружения пожара
        /// </summary>
        public DateTime DetectionDateTime
        {
            get { return _detectionDateTime; }
            set
            {
                _detectionDateTime = value;
                OnPropertyChanged(nameof(DetectionDateTime));
            }
        }

        /// <summary>
        /// Описание очага лесного пожара в формате WKT
        /// </summary>
        public string FirePlaceWkt
        {
            get { return _firePlaceWkt; }
            set
            {
                _firePlaceWkt = value;
                OnPropertyChanged(nameof(FirePlaceWkt));
            }
        }

        /// <summary>
        /// Код системы координат, в которой заданы координаты очага лесного пожара и в которой должны представляться зоны лесного пожара
        /// </summary>
        public int InputCoordSystemCode
        {
            get { return _inputCoordSystemCode; }
            set
            {
                _inputCoordSystemCode = value;
                OnPropertyChanged(nameof(InputCoordSystemCode));
            }
        }


        /// <summary>
        /// Точечный или площадной очаг пожара
        /// </summary>
        public ForestFireType FireType
        {
            get { return _fireType; }
            set
            {
                _fireType = value;
                OnPropertyChanged(nameof(FireType));
            }
        }

        /// <summary>
        /// Использовать для расчетов информацию о типах леса из карты, если она доступна
        /// </summary>
        public bool IsUseMapForestType
        {
            get
            {
                return _isUseMapForestType;
            }
            set
            {
                _isUseMapForestType = value;
                OnPropertyChanged(nameof(IsUseMapForestType));
            }
        }


        /// <summary>
        /// Тип лесного пожара, задаваемий в случае, если передаваемая информация о типах леса недоступна
        /// </summary>
        public ForestType ForestType
        {
            get { return _forestType; }
            set
            {
                _forestType = value;
                OnPropertyChanged(nameof(ForestType));
            }
        }

        /// <summary>
        /// Прогнозируемая длительность распространения лесного пожара
        /// </summary>
        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// Интервал разбиения на шаги времени в минутах
        /// </summary>
        public int StepTime
        {
            get { return _stepTime; }
            set
            {
                _stepTime = value;
                OnPropertyChanged(nameof(StepTime));
            }
        }

        /// <summary>
        /// Рассчитывать зоны пожара с шагом времени StepTime
        /// </summary>
        public bool IsCalculateByStepTime
        {
            get { return _isCalculateByStepTime; }
            set
            {
                _isCalculateByStepTime = value;
                OnPropertyChanged(nameof(IsCalculateByStepTime));
            }
        }

        /// <summary>
        /// Максимальный радиус расчета зоны пожара
        /// </summary>
        [Obsolete("В новом модуле расчёта лесного пожара не требуется задавать радиус расчёта")]
        public double MaxRadius
        {
            get { return _maxRadius; }
            set
            {
                _maxRadius = value;
                OnPropertyChanged(nameof(MaxRadius));
            }
        }

        /// <summary>
        /// Шаг расчета зоны пожара по Х
        /// </summary>
        public double StepX
        {
            get { return _stepX; }
            set
            {
                _stepX = value;
                OnPropertyChanged(nameof(StepX));
            }
        }

        /// <summary>
        /// Шаг расчета зоны пожара по Y
        /// </summary>
        public double StepY
        {
            get { return _stepY; }
            set
            {
                _stepY = value;
                OnPropertyChanged(nameof(StepY));
            }
        }


        /// <summary>
        /// Погодные условия
        /// </summary>
        public ObservableCollection<Weather> Weathers { get; set; }

        /// <summary>
        /// Код выходной системы координат
        /// </summary>
        public int OutputCoordSystemCode
        {
            get { return _outputCoordSystemCode; }
            // Unlike the other setters, this one raises no PropertyChanged, so bound listeners are
            // not told when the output code changes.
            set { _outputCoordSystemCode = value; }
        }

        public ForestFireInputData()
        {
            // Weathers starts as an empty collection, so a new instance fails Check with the
            // empty-list error rather than the null one, unless the public setter later assigns
            // null.
            Weathers = new ObservableCollection<Weather>();
            // The default is the local time of construction, and Check measures each weather time
            // from this value, so it should be set before Check runs.
            DetectionDateTime = DateTime.Now;
        }

        /// <summary>
        /// Neither the obsolete MaxRadius nor the coordinate system codes, fire type or forest type
        /// settings are tested here, and StepTime must be positive even when IsCalculateByStepTime
        /// is false.
        /// </summary>
        public void Check()
        {
            if (string.IsNullOrEmpty(FirePlaceWkt))
                throw new ArgumentException("Очаг лесного пожара не задан.");
            if (Time <= TimeSpan.Zero)
                throw new ArgumentException("Прогнозируемая длительность пожара должна быть больше нуля.");
            if (StepTime <= 0)
                throw new ArgumentException("Шаг расчета зон по времени должен быть больше нуля.");
            if (StepX <= 0)
                throw new ArgumentException("Шаг расчета зоны пожара по X должен быть больше нуля.");
            if (StepY <= 0)
                throw new ArgumentException("Шаг расчета зоны пожара по Y должен быть больше нуля.");
            // The doubles are compared exactly: 10.0 and 10.0 pass, while 10.0 and 10.5 throw.
            if (StepX != StepY)
                throw new ArgumentException("Шаг расчета зоны пожара по X и по Y должен совпадать.");
            if (Weathers == null)
                throw new ArgumentNullException(nameof(Weathers), "Не заданы погодные условия.");
            if (Weathers.Count == 0)
                throw new ArgumentException("Не заданы погодные условия.");
            // The first item is checked on its own because the loop starts at 1, so that it can
            // compare each item with the one before it.
            CheckWeather(Weathers[0]);
            for (int i = 1; i < Weathers.Count; i++)
            {
                CheckWeather(Weathers[i]);
                // Each weather time becomes whole hours after detection, rounded down: with
                // detection at 12:00, 12:30 gives 0, 13:10 gives 1, and 11:30 gives -1.
                var hours1 = (int)Math.Floor((Weathers[i - 1].DateTime - DetectionDateTime).TotalHours);
                var hours2 = (int)Math.Floor((Weathers[i].DateTime - DetectionDateTime).TotalHours);
                // Times must fall in strictly rising hour slots, so 12:10 and 12:50 both give 0
                // and throw even though they rise, while 12:30 then 13:10 passes.
                if (hours1 >= hours2)
                    throw new ArgumentException(@"Элементы Weathers должны быть в порядке возрастания свойства TimeInterval", "inputData");
            }

        }
        private void CheckWeather(Weather weather)
        {
            if (!weather.FireHazard.HasValue)
                throw new ArgumentException("Отсутствует класс пожароопасности по погодным условиям.", nameof(weather.FireHazard));
            // Wind is tested for null before Speed or Direction is read, which keeps the checks
            // below from failing with a NullReferenceException.
            if (weather.Wind == null)
                throw new ArgumentNullException(nameof(weather.Wind), "Отсутствуют данные о ветре.");
            if (!weather.Wind.Speed.HasValue)
                throw new ArgumentNullException($"{nameof(weather.Wind)}.{nameof(weather.Wind.Speed)}", "Отсутствует значение скорости ветра.");
            // Only the upper limit of 8 is tested here: 8 passes and 8.1 throws.
            if (weather.Wind.Speed.Value > 8)
                throw new ArgumentException("Указанное значение скорости ветра находится за пределами рассматриваемого методикой интервала - от 0 м/с до 8 м/с.", $"{nameof(weather.Wind)}.{nameof(weather.Wind.Speed)}");
            if (!weather.Wind.Direction.HasValue)
                throw new ArgumentNullException($"{nameof(weather.Wind)}.{nameof(weather.Wind.Direction)}", "Отсутствует значение направления ветра.");
            // The item's own Check runs last, after the fire hazard class and wind fields are
            // known to be present.
            weather.Check();
        }
        #region Поля

        private DateTime _detectionDateTime;
        private string _firePlaceWkt;
        private int _inputCoordSystemCode;
        private int _outputCoordSystemCode;
        private ForestFireType _fireType;
        private bool _isUseMapForestType;
        private ForestType _forestType;
        private TimeSpan _time;
        private int _stepTime;
        private double _maxRadius;
        private double _stepX;
        private double _stepY;
        private bool _isCalculateByStepTime;
        #endregion Поля

        /// <summary>
        /// The attribute applies to the compiler-made backing field of the event, so subscribers
        /// are not serialized with the data and the event is null after deserialization until
        /// handlers are attached again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising the event harmless when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
