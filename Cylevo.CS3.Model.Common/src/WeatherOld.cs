/*
 * Holds one weather observation as nullable readings and raises change notifications, so bound
 * views refresh both the edited property and the values computed from it. DewPoint,
 * FireHazardName, IsSnowCoverPresent, AtmosphereState and DaylightHours are computed on each read
 * rather than stored; the last two build a Daylight object from DateTime, Latitude and Longitude
 * every time. Setters whose field feeds one of these also announce it. Range rules are enforced
 * only when Check is called, not in the setters.
 */
namespace Cylevo.CS3.Model.Common
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Класс для хранения погоды.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class WeatherOld : NotifyPropertyChangedBase
    {
        #region Private Fields

        /// <summary>
        /// Температура воздуха 
        /// </summary>
        private double? _airTemperature;

        /// <summary>
        /// Относительная влажность воздуха 
        /// </summary>
        private double? _airHumidity;

        /// <summary>
        /// Атмосферное давление 
        /// </summary>
        private double? _airPressure;

        /// <summary>
        /// Высота снежного покрова
        /// </summary>
        private double? _snowCoverHeight;

        /// <summary>
        /// Наличие снежного покрова.
        /// </summary>
        private bool? _isSnowCover;

        /// <summary>
        /// Пожарная опасность
        /// </summary>
        private FireHazardClass? _fireHazard;

        /// <summary>
        /// Display names indexed by the FireHazardClass numeric value, so their order must match
        /// the enum's: I=0 gives "Отсутствует", V=4 gives "Чрезвычайная".
        /// </summary>
        private readonly string[] _fireHazardNames = { "Отсутствует", "Малая", "Средняя", "Высокая", "Чрезвычайная" };

        /// <summary>
        /// Состояние льда
        /// </summary>
        private IceConditions? _iceConditions;

        /// <summary>
        /// Облачность 
        /// </summary>
        private Cloudiness? _clouds;
 
        /// <summary>
        /// Наличие осадков
        /// </summary>
        private Precipitation _precipitation;

        /// <summary>
        /// Скорость ветра 
        /// </summary>
        private Wind _wind;

        /// <summary>
        /// Видимость
        /// </summary>
        private string _visibility;

        /// <summary>
        /// Дата и время.
        /// </summary>
        private DateTime _dateTime;

        /// <summary>
        /// Широта для потребностей расчёта светового дня.
        /// </summary>
        private double _latitude;

        /// <summary>
        /// Долгота для потребностей расчёта световог дня.
        /// </summary>
        private double _longitude;

        #endregion

        #region Public Enums

        /// <summary>
        /// Классы пожарной опасности.
        /// Лесная пирологическая классификация. Б.В. Курбатский. Л., 1962. 343 с.
        /// </summary>
        public enum FireHazardClass
        {
            /// <summary>
            /// Members get implicit values 0 to 4 in declaration order; FireHazardName uses those
            /// values as array indexes, so inserting or reordering members shifts the displayed
            /// names.
            /// </summary>
            [Description("Отсутствие опасности")]
            I,

            [Description("Малая пожарная опасность")]
            II,

            [Description("Средняя пожарная опасность")]
            III,

            [Description("Высокая пожарная опасность")]
            IV,

            [Description("Чрезвычайная пожарная опасность")]
            V
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор погоды.
        /// </summary>
        public WeatherOld()
        {
            // Задаётся нормальное давление
            AirPressure = 740;

            // Задаётся хорошая видимость
            Visibility = "Отличная";

            // Qualified with Common. because inside this class the name IceConditions binds to the
            // property, not the enum type; Cloudiness and AtmosphereState below need the same
            // prefix.
            IceConditions = Common.IceConditions.None;

            // Precipitation and Wind start as fresh objects so callers can read their members at
            // once; AtmosphereState and Check still guard Wind against being set to null later.
            Precipitation = new Precipitation();

            Wind = new Wind();
        }

        /// <summary>
        /// Конструктор погоды.
        /// </summary>
        /// <param name="dateTime">Дата и время погоды.</param>
        /// <param name="latitude">Широта для потребностей расчёта светового дня.</param>
        /// <param name="longitude">Долгота для потребностей расчёта световог дня.</param>
        public WeatherOld(DateTime dateTime, double latitude, double longitude) : this()
        {
            // Runs after this() has applied the defaults and writes fields directly, so
            // construction raises no change notifications for the position and time.
            _latitude = latitude;
            _longitude = longitude;
            _dateTime = dateTime;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Температура воздуха.
        /// </summary>
        [Category("Общие")]
        [DisplayName("Температура воздуха")]
        [Description("Температура воздуха, C")]
        public double? AirTemperature
        {
            get => _airTemperature;
            set
            {
                _airTemperature = value;
        
                // DewPoint is computed from this field, so it is announced too; otherwise a bound
                // dew-point display would keep the old value.
                OnPropertyChanged(nameof(AirTemperature));
                OnPropertyChanged(nameof(DewPoint));
            }
        }

        /// <summary>
        /// Относительная влажность воздуха.
        /// </summary>
        [Category("Общие")]
        [DisplayName("Относительная влажность воздуха")]
        [Description("Относительная влажность воздуха в объёмных долях. Диапазон значений: (0,1)")]
        public double? AirHumidity
        {
            get => _airHumidity;
            set
            {
                _airHumidity = value;
           
                // Humidity also feeds DewPoint, hence the second notification.
                OnPropertyChanged(nameof(AirHumidity));
                OnPropertyChanged(nameof(DewPoint));
            }
        }

        /// <summary>
        /// Точка росы.
        /// </summary>
        public double? DewPoint
        {
            get
            {
                // Humidity at or below 0.01 also gives null, which keeps Math.Log away from zero,
                // where it would return negative infinity and spoil the result.
                if (AirHumidity.HasValue && AirTemperature.HasValue && AirHumidity > 0.01)
                {
                    double A = 17.27;
                    double B = 237.7;

                    // Magnus-type approximation with temperature in °C and humidity as a 0–1
                    // fraction. Worked: T=20, RH=0.5 gives alpha = 345.4/257.7 + ln 0.5 ≈ 1.340 −
                    // 0.693 = 0.647, and dew point = 237.7·0.647/(17.27 − 0.647) ≈ 9.3 °C.
                    double alpha = (A * AirTemperature.Value) / (B + AirTemperature.Value) + Math.Log(AirHumidity.Value);

                    double DewPoint = B * alpha / (A - alpha);

                    return DewPoint;
                }

                return null;
            }
        }

        /// <summary>
        /// Признак полуденного времени.
        /// </summary>
        public bool IsNoon => _dateTime.Hour >= 11 && _dateTime.Hour < 14;

        /// <summary>
        /// Ветер.
        /// </summary>
        public Wind Wind
        {
            get => _wind;
            set
            {
                _wind = value;
               
                OnPropertyChanged(nameof(Wind));
                // AtmosphereState reads Wind.Speed, so replacing the Wind object announces it;
                // later changes to Speed on the same object are reported only by the Wind itself.
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Класс пожарной опасности. 
        /// </summary>
        public FireHazardClass? FireHazard
        {
            get => _fireHazard;

            set
            {
                _fireHazard = value;
               
                OnPropertyChanged(nameof(FireHazard));
                // FireHazardName is derived from this value.
                OnPropertyChanged(nameof(FireHazardName));
            }
        }

        /// <summary>
        /// Наличие осадков.
        /// </summary>
        public Precipitation Precipitation
        {
            get => _precipitation;

            set
            {
                _precipitation = value;
               
                OnPropertyChanged(nameof(Precipitation));
            }
        }

        /// <summary>
        /// Видимость
        /// </summary>
        public string Visibility
        {
            get => _visibility;

            set
            {
                _visibility = value;
               
                OnPropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Состояние льда.
        /// </summary>
        public IceConditions? IceConditions
        {
            get => _iceConditions;

            set
            {
                _iceConditions = value;
               
                OnPropertyChanged(nameof(IceConditions));
            }
        }

        /// <summary>
        /// Атмосферное давление.
        /// </summary>
        public double? AirPressure
        {
            get => _airPressure;

            set
            {
                _airPressure = value;
               
                OnPropertyChanged(nameof(AirPressure));
            }
        }

        /// <summary>
        /// Название пожарной опасности.
        /// </summary>
        public string FireHazardName
        {
            get
            {
                if (FireHazard.HasValue)
                {
                    // Casts the enum straight to an index, e.g. FireHazardClass.III → 2 →
                    // "Средняя".
                    return _fireHazardNames[(int)FireHazard];
                }

                return "не определен";
            }
        }

        /// <summary>
        /// Состояние атмосферы.
        /// </summary>
        public AtmosphereState? AtmosphereState
        {
            get
            {
                // All four inputs must be known, otherwise the result is null; IsSnowCoverPresent
                // falls back to SnowCoverHeight when no explicit flag was set.
                if (Wind != null && Wind.Speed.HasValue && IsSnowCoverPresent.HasValue && Cloudiness.HasValue)
                {
                    // Wind above 4 m/s or an overcast sky skips the day-part analysis and goes
                    // straight to Isothermal at the end.
                    if (Wind.Speed.Value <= 4.0 && Cloudiness != Common.Cloudiness.Overcast)
                    {
                        // Учёт инверсии
                        // Инверсия - явление возрастания температуры воздуха с высотой.
                        Daylight oDaylight = new Daylight(DateTime, Latitude, Longitude);

                        // Night always gives Inversion, while the other day parts need snow or
                        // weak wind. Any case that breaks out of the switch falls through to
                        // Isothermal. Example: wind 1.5 m/s, no snow, Day → Convection; wind 3 m/s
                        // under the same conditions → Isothermal.
                        switch (oDaylight.GetDayPart(DateTime.TimeOfDay))
                        {
                            case DayPart.Night:
                                return Common.AtmosphereState.Inversion;

                            case DayPart.Morning:
                                // Morning inversion only over snow cover.
                                if (IsSnowCoverPresent.Value)
                                {
                                    return Common.AtmosphereState.Inversion;
                                }

                                break;

                            case DayPart.Day:
                                // Convection needs bare ground and wind below 2 m/s; by day, snow
                                // or wind of 2–4 m/s ends in Isothermal.
                                if (!IsSnowCoverPresent.Value)
                                {
                                    if (Wind.Speed.Value < 2.0)
                                    {
                                        // Конвекция - вертикальное перемешивание воздуха, 
                                        return Common.AtmosphereState.Convection;
                                    }
                                }

                                break;

                            case DayPart.Evening:
                                // Evening inversion on weak wind or on snow, e.g. 3 m/s with snow
                                // → Inversion.
                                if (Wind.Speed.Value < 2.0 || IsSnowCoverPresent.Value)
                                {
                                    return Common.AtmosphereState.Inversion;
                                }

                                break;
                        }
                    }


                    // Учёт изотермии как явления отсутствия вертикального перепада температуры в атмосфере
                    return Common.AtmosphereState.Isothermal;
                }

                return null;
            }
        }

        /// <summary>
        /// Наличие снежного покрова.
        /// </summary>
        public bool? IsSnowCoverPresent
        {
            get
            {
                if (!_isSnowCover.HasValue)
                {
                    // Derived when no flag was set: a null or zero height gives false and any
                    // positive height gives true, so this branch never returns null.
                    return SnowCoverHeight.HasValue && SnowCoverHeight.Value > 0;
                }

                return _isSnowCover;
            }

            set
            {
                _isSnowCover = value;
              
                OnPropertyChanged(nameof(IsSnowCoverPresent));
                // AtmosphereState reads this flag; setting null reverts the getter to the
                // height-derived value.
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Высота снежного покрова.
        /// </summary>
        public double? SnowCoverHeight
        {
            get => _snowCoverHeight;

            set
            {
                _snowCoverHeight = value;
               
                OnPropertyChanged(nameof(SnowCoverHeight));
            }
        }

        /// <summary>
        /// Облачность.
        /// </summary>
        public Cloudiness? Cloudiness
        {
            get => _clouds;

            set
            {
                _clouds = value;
              
                OnPropertyChanged(nameof(Cloudiness));
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Дата и время.
        /// </summary>
        public DateTime DateTime
        {
            get => _dateTime;

            set
            {
                _dateTime = value;
               
                OnPropertyChanged(nameof(DateTime));
                // The time feeds the day part in AtmosphereState and the sunrise comparison in
                // DaylightHours.
                OnPropertyChanged(nameof(AtmosphereState));
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        /// <summary>
        /// Дневные часы.
        /// </summary>
        public bool DaylightHours
        {
            get
            {
                // Sunrise and sunset are recomputed on every read from the stored date and
                // coordinates.
                Sun oSun = new Daylight(_dateTime, _latitude, _longitude).Sun;

                // Strict comparisons: a time exactly at sunrise or sunset counts as outside
                // daylight hours.
                if (_dateTime.TimeOfDay > oSun.Rise && _dateTime.TimeOfDay < oSun.Set)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Широта для потребностей расчёта светового дня.
        /// </summary>
        public double Latitude
        {
            get => _latitude;

            set
            {
                _latitude = value;
               
                OnPropertyChanged(nameof(Latitude));
                // Coordinates shift sunrise and sunset, which both derived properties depend on.
                OnPropertyChanged(nameof(AtmosphereState));
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        /// <summary>
        /// Долгота для потребностей расчёта световог дня.
        /// </summary>
        public double Longitude
        {
            get => _longitude;

            set
            {
                _longitude = value;
               
                OnPropertyChanged(nameof(Longitude));
                OnPropertyChanged(nameof(AtmosphereState));
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Проверка данных погоды на корректность.
        /// </summary>
        public virtual void Check()
        {
            // Stops at the first failing rule; the humidity bounds are inclusive, so 0 and 1 pass,
            // and unset readings are never rejected.
            if (AirHumidity.HasValue && (AirHumidity.Value < 0 || AirHumidity.Value > 1))
                throw new ArgumentException(
                    "Относительная влажность воздуха в объёмных долях должна принадлежать диапазону значений: (0,1)");

            // A null Wind is allowed and skips the speed rule.
            if (Wind != null)
            {
                if (Wind.Speed.HasValue && Wind.Speed < 0)
                    throw new ArgumentException(
                        "Скорость ветра должна быть больше или равна нулю.");
            }

            if (AirPressure.HasValue && AirPressure < 0)
                throw new ArgumentException("Атмосферное давление не может быть отрицательным.");

            // A zero height passes; only negative values fail.
            if (SnowCoverHeight.HasValue && SnowCoverHeight < 0)
                throw new ArgumentException("Высота снежного покрова не может быть отрицательной.");
        }

        #endregion
    }
}
