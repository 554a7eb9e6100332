using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Данные о погоде
    /// </summary>
    /// <remarks>
    /// Для параметра <see cref="Precipitation"/> значение null может означать либо что о его нет, либо
    /// что осадков нет. В любом случае по сложившейся методике на его месте будет молчаливо подставлено <see cref="Precipitation.None"/>.
    /// </remarks>
    [Serializable]
    public class Weather : NotifyPropertyChangedBase
    {
        #region Public Types

        /// <summary>
        /// Классы пожарной опасности
        /// </summary>
        public enum FireHazardClass
        {
            /// <summary>
            /// Отсутствие опасности
            /// </summary>
            [Description("Отсутствие опасности")]
            I = 0,

            /// <summary>
            /// Малая пожарная опасность
            /// </summary>
            [Description("Малая пожарная опасность")]
            II = 1,

            /// <summary>
            /// Средняя пожарная опасность
            /// </summary>
            [Description("Средняя пожарная опасность")]
            III = 2,

            /// <summary>
            /// Высокая пожарная опасность
            /// </summary>
            [Description("Высокая пожарная опасность")]
            IV = 3,

            /// <summary>
            /// Чрезвычайная пожарная опасность
            /// </summary>
            [Description("Чрезвычайная пожарная опасность")]
            V = 4,

            [Description("Отсутствие опасности")] NoFire = I,
            [Description("Отсутствие опасности")] NotApplicable = I,
            [Description("Отсутствие опасности")] FirstClass = I,
            [Description("Отсутствие опасности")] FireHazardClass_I = I,
            [Description("Малая пожарная опасность")] Low = II,
            [Description("Малая пожарная опасность")] SecondClass = II,
            [Description("Малая пожарная опасность")] FireHazardClass_II = II,
            [Description("Средняя пожарная опасность")] Medium = III,
            [Description("Средняя пожарная опасность")] ThirdClass = III,
            [Description("Средняя пожарная опасность")] FireHazardClass_III = III,
            [Description("Высокая пожарная опасность")] High = IV,
            [Description("Высокая пожарная опасность")] FourthClass = IV,
            [Description("Высокая пожарная опасность")] FireHazardClass_IV = IV,
            [Description("Чрезвычайная пожарная опасность")] Extreme = V,
            [Description("Чрезвычайная пожарная опасность")] Explosive = V,
            [Description("Чрезвычайная пожарная опасность")] FifthClass = V,
            [Description("Чрезвычайная пожарная опасность")] FireHazardClass_V = V
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Setters of inputs also raise PropertyChanged for the derived properties that read them
        /// (DewPoint, AtmosphereState, DaylightHours, FireHazardName), so bindings refresh.
        /// </summary>
        private double? _airTemperature;
        private double? _airHumidity;
        private double? _airPressure;
        private double? _snowCoverHeight;
        private bool? _isSnowCover;
        private FireHazardClass? _fireHazard;
        private IceConditions? _iceConditions;
        private Cloudiness? _clouds;
        private Precipitation _precipitation;
        private Wind _wind;
        private string _visibility;
        private DateTimeOffset _dateTime;
        private double _latitude;
        private double _longitude;
        /// <summary>
        /// Indexed by the FireHazardClass value 0..4. A new enum member needs a matching entry
        /// here.
        /// </summary>
        private readonly string[] _fireHazardNames = new[]{"Отсутствует","Малая","Средняя","Высокая","Чрезвычайная"};

        #endregion

        #region Public Properties

        /// <summary>
        /// Температура воздуха (С)
        /// </summary>
        [Category("Общие"),
         DisplayName("Температура воздуха"),
         Description("Температура воздуха, C")]
        public double? AirTemperature
        {
            get { return _airTemperature; }
            set
            {
                _airTemperature = value;
                OnPropertyChanged(nameof(AirTemperature));
                // DewPoint has no setter and is computed on read, so both of its inputs must
                // announce it.
                OnPropertyChanged(nameof(DewPoint));
            } 
        }

        /// <summary>
        /// Относительная влажность воздуха.
        /// </summary>
        /// <remarks>В объёмных долях. Диапазон значений: 0 - 1</remarks>
        [Category("Общие"),
         DisplayName("Относительная влажность воздуха"),
         Description("Относительная влажность воздуха в объёмных долях. Диапазон значений: (0,1)")]
        public double? AirHumidity
        {
            get { return _airHumidity; }
            set
            {
                _airHumidity = value;
                OnPropertyChanged(nameof(AirHumidity));
                OnPropertyChanged(nameof(DewPoint));
            } 
        }

        /// <summary>
        /// Точка росы
        /// </summary>
        public double? DewPoint
        {
            get
            {
                // Magnus formula. It is computed only for humidity above 0.01 (Log would head to
                // -infinity at 0) and for temperatures strictly above 0 °C. At 0 °C or below it
                // returns null.
                if (AirHumidity != null && AirTemperature != null && AirHumidity > 0.01 && AirTemperature > 0)
                {
                    double b = 17.27;
                    double c = 237.7;

                    // Example: T=20, RH=0.5 gives d = 17.27*20/257.7 + ln 0.5 ≈ 1.340 - 0.693 =
                    // 0.647, and dew point ≈ 237.7*0.647/16.623 ≈ 9.3 °C.
                    double d = (b * AirTemperature.Value / (c + AirTemperature.Value)) + Math.Log(AirHumidity.Value);
                    return 237.7 * d / (17.27 - d);
                }

                return null; 
                
            }
        }

        /// <summary>
        /// Признак того, что данные соответствуют времени около полудня.
        /// </summary>
        /// <remarks>
        /// Реализация данного свойства бралась из описания модели СНИМО 3.2
        /// </remarks>
        public bool IsNoon
        {
            // Reads the hour of the stored offset, 11:00 through 13:59. No time-zone lookup is
            // done here, unlike DaylightHours.
            get { return DateTime.Hour >= 11 && DateTime.Hour < 14; }
        }

        /// <summary>
        /// Скорость ветра.
        /// </summary>
        /// <remarks>
        /// М/с
        /// </remarks>
        public Wind Wind
        {
            get { return _wind; }
            set
            {
                _wind = value;
                OnPropertyChanged(nameof(Wind));
                // Wind is replaced as a whole. Changing Wind.Speed inside the existing object does
                // not raise AtmosphereState here.
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Горимость растительности
        /// </summary>
        public FireHazardClass? FireHazard
        {
            get { return _fireHazard; }
            set
            {
                _fireHazard = value;
                OnPropertyChanged(nameof(FireHazard));
                OnPropertyChanged(nameof(FireHazardName));
            }
        }

        /// <summary>
        /// Данные об осадках
        /// </summary>
        public Precipitation Precipitation
        {
            get { return _precipitation; }
            set { _precipitation = value;
                OnPropertyChanged(nameof(Precipitation));
            }
        }

        /// <summary>
        /// Данные о видимости
        /// </summary>
        public string Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Данные о наледи.
        /// </summary>
        public IceConditions? IceConditions
        {

            get { return _iceConditions; }
            set { _iceConditions = value;
                OnPropertyChanged(nameof(IceConditions));
            }
        }

        /// <summary>
        /// Данные об атмосферном давлении (мм. рт. ст.).
        /// </summary>
        public double? AirPressure
        {
            get { return _airPressure; }
            set { _airPressure = value;
                OnPropertyChanged(nameof(AirPressure));
            }
        }

        /// <summary>
        /// Название класса пожарной опасности.
        /// </summary>
        public string FireHazardName
        {
            get
            {
                    if (FireHazard != null)
                {
                    // The cast indexes the names array. An undefined enum value outside 0..4
                    // throws IndexOutOfRangeException.
                    return _fireHazardNames[(int) FireHazard.Value];
                }
                    return "не определен";
            }
        }

        /// <summary>
        /// Состояние атмосферы
        /// </summary>
        /// <remarks>
        /// Реализация этого свойства частично бралась из описания Met.F( f_atmosphere.cpp ) модели СНИМО 3.2
        /// </remarks>
            public AtmosphereState? AtmosphereState
        {
            get
            {
                // Any missing input (wind, wind speed, snow flag or cloudiness) gives null.
                // IsSnowCoverPresent itself never returns null.
                if (Wind != null && Wind.Speed != null && IsSnowCoverPresent != null && Cloudiness != null)
                {
                    // Strong wind above 4 m/s or overcast sky skips the time-of-day analysis and
                    // always yields Isothermal.
                    if (Wind.Speed <= 4 && Cloudiness != Model.Common.Cloudiness.Overcast)
                    {
                        // The day part is taken from local solar time at the coordinates, so the
                        // same instant can give different states at different longitudes.
                        var localTime = GeoTimeZone.TimeZoneLookup.GetLocalDateTime(DateTime, Latitude, Longitude);
                        var daylight = new Daylight(localTime, Latitude, Longitude);
                        var dayPart = daylight.GetDayPart(localTime.TimeOfDay);

                        // Согласно определению степени устойчивости атмосферы по Паскуиллу:
                        // Ночью - инверсия
                        // Утром - инверсия, если есть снежный покров, если снежного покрова нет
                        //       - возможно изотермия, если нет солнца.
                        // Днем  - конвекция, если нет снежного покрова и ветра.
                        // Вечером - инверсия.
                        switch (dayPart)
                        {
                            case DayPart.Night:
                                return Model.Common.AtmosphereState.Inversion;
                            case DayPart.Morning:
                                // Известны наблюдаемые ситуации, когда после пасмурной ночи утром у земли – слой 
                                // приземной инверсии при наличии снежного покрова, а в приземном слое при отсутствии снега – 
                                // существует развитая изотермия. 
                                // В результате при отсутствии снега в безоблачную ночь происходит быстрая эволюция профилей. 
                                //2–3 часа после появления сплошной облачности схождения профилей не происходит. (Пасквилл 7.10)
                                // Так как мы учитываем только наличие или отсутствие облаков, и указываем конвекцию
                                // значительно позже район часа - пока принимаем все утренние часы безоблачными со снегом в инверсии.
                                if (IsSnowCoverPresent.Value)
                                    return Model.Common.AtmosphereState.Inversion;
                                // Without snow, morning falls through to Isothermal.
                                break;
                            case DayPart.Day:
                                // Convection only on a snowless day with wind below 2 m/s.
                                // Otherwise the result is Isothermal.
                                if (!IsSnowCoverPresent.Value &&
                                    Wind.Speed < 2)
                                    return Model.Common.AtmosphereState.Convection;
                                break;
                            case DayPart.Evening:
                                // Evening is Inversion with snow or with wind below 2 m/s.
                                // Otherwise the result is Isothermal.
                                if (IsSnowCoverPresent.Value || Wind.Speed < 2)
                                    return Model.Common.AtmosphereState.Inversion;
                                break;
                        }
                    }

                    // Default for every case not matched above.
                    return Model.Common.AtmosphereState.Isothermal;
                }
                return null;
            }
        }

        /// <summary>
        /// Класс стабильности атмосферы по Паскуиллу.
        /// </summary>
        public PasquillAtmosphereStabilityClass? AtmosphereStabilityClass { get; set; }

        /// <summary>
        /// Признак того, что присутствует снежный покров
        /// </summary>
        public bool? IsSnowCoverPresent
        {
            get
            {
                // An explicit value wins. Otherwise snow is present only for a height above 0, and
                // a null height means no snow.
                return _isSnowCover ?? (SnowCoverHeight.HasValue && SnowCoverHeight.Value > 0);
            }
            set
            {
                // Setting null returns control to SnowCoverHeight. Changing SnowCoverHeight does
                // not raise AtmosphereState, though it can change the result.
                _isSnowCover = value;
                OnPropertyChanged(nameof(IsSnowCoverPresent));
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Высота снежного покрова в метрах.
        /// </summary>
        public double? SnowCoverHeight
        {
            get { return _snowCoverHeight; }
            set
            {
                _snowCoverHeight = value;
                OnPropertyChanged(nameof(SnowCoverHeight));
            }
        }

        /// <summary>
        /// Состояние облачности.
        /// </summary>
        public Cloudiness? Cloudiness
        {
            get { return _clouds; }
            set
            {
                _clouds = value;
                OnPropertyChanged(nameof(Cloudiness));
                OnPropertyChanged(nameof(AtmosphereState));
            }
        }

        /// <summary>
        /// Временная метка.
        /// </summary>
        public DateTimeOffset DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                OnPropertyChanged(nameof(DateTime));
                OnPropertyChanged(nameof(AtmosphereState));
                // DaylightHours and AtmosphereState both depend on the instant and the
                // coordinates, so each of those setters notifies both.
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        /// <summary>
        /// Признак нахождения точки в дневное время.
        /// </summary>
        public bool DaylightHours
        {
            get
            {
                // Computed on every read. The sun is strictly between rise and set, so at exactly
                // sunrise or sunset the result is false.
                var localTime = GeoTimeZone.TimeZoneLookup.GetLocalDateTime(DateTime, Latitude, Longitude);
                var sun = new Daylight(localTime, _latitude, _longitude).Sun;
                if (localTime.TimeOfDay > sun.Rise && localTime.TimeOfDay < sun.Set)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Широта
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged(nameof(Latitude));
                OnPropertyChanged(nameof(AtmosphereState));
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        /// <summary>
        /// Долгота
        /// </summary>
        public double Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                OnPropertyChanged(nameof(Longitude));
                OnPropertyChanged(nameof(AtmosphereState));
                OnPropertyChanged(nameof(DaylightHours));
            }
        }

        /// <summary>
        /// Название метеостанции - источника прогноза
        /// </summary>
        public string MeteoStationName { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Параметрический конструктор для класса <see cref="Weather"/>
        /// </summary>
        public Weather()
        {
            // Defaults: 740 mm Hg, "excellent" visibility, no icing, and empty precipitation and
            // wind objects. Wind is therefore never null after construction, unless it is
            // reassigned.
            AirPressure = 740;
            Visibility = "Отличная";
            IceConditions = Model.Common.IceConditions.None;
            Precipitation = new Precipitation();
            Wind = new Wind();
        }

        /// <summary>
        /// Параметрический конструктор для класса <see cref="Weather"/>.
        /// </summary>
        /// <param name="dateTime">Временная метка метеоданных с учетом локального смещения.</param>
        /// <param name="latitude">Широта.</param>
        /// <param name="longitude">Долгота.</param>
        public Weather(DateTimeOffset dateTime, double latitude, double longitude) : this()
        {
            // Writes the fields directly, so no change notifications are raised while the object
            // is being built.
            _latitude = latitude;
            _longitude = longitude;
            _dateTime = dateTime;
        }

        /// <summary>
        /// Параметрический конструктор для класса <see cref="Weather"/>.
        /// </summary>
        /// <param name="dateTime">Временная метка метеоданных в локальное время указанного места.</param>
        /// <param name="latitude">Широта.</param>
        /// <param name="longitude">Долгота.</param>
        /// <remarks>Если координаты указывают в области, для которой смещение не определено,
        /// возвращается <see cref="DateTimeOffset"/> с локальным смещением.</remarks>
        public Weather(DateTime dateTime, double latitude, double longitude) : this()
        {
            _latitude = latitude;
            _longitude = longitude;
            // A missing Offset is treated as a zone outside Russia, and the time is then wrapped
            // by the implicit DateTime to DateTimeOffset conversion.
            var timeZone = GeoTimeZone.TimeZoneLookup.GetTimeZone(latitude, longitude);

            if (!timeZone.Offset.HasValue)
            {
                Trace.TraceWarning("Координаты: '{0}, {1}' попали в зону {2}. Она не относится к России.", latitude, longitude, timeZone.Result);
                _dateTime = dateTime;
                return;
            }

            // The kind is reset to Unspecified so the DateTimeOffset constructor accepts an offset
            // other than the machine's local offset. A Utc or Local kind with a foreign offset
            // would throw.
            _dateTime = new DateTimeOffset(System.DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), timeZone.Offset.Value);
        }

        /// <summary>
        /// Проверяет корректность заполнения данных.
        /// </summary>
        public virtual void Check()
        {
            // The bounds 0 and 1 are accepted here. The error text speaks of an open range, but
            // the check is inclusive.
            if (AirHumidity != null && (AirHumidity < 0 || AirHumidity > 1))
            {
                throw new ArgumentException("Относительная влажность воздуха в объёмных долях должна принадлежать диапазону значений: (0,1)");
            }
            // Null values pass the checks, since absent data is allowed. Only present and
            // negative, or out-of-range, values throw.
            if (Wind != null && Wind.Speed != null && Wind.Speed < 0)
            {
                throw new ArgumentException("Скорость ветра должна быть больше или равна нулю.");
            }
            if (AirPressure != null && AirPressure < 0)
            {
                throw new ArgumentException("Атмосферное давление не может быть отрицательным.");
            }
            if (SnowCoverHeight != null && SnowCoverHeight < 0)
            {
                throw new ArgumentException("Высота снежного покрова не может быть отрицательной.");
            }
        }

        #endregion
    }
}
