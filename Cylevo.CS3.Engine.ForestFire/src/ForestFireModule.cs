using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// Модуль задачи "Лесной пожар" со статическими методами расчета и вспомогательного определения параметров.
    /// </summary>
    public static class ForestFireModule
    {
        #region Fields

        /// <summary>
        /// WGS84 системы координат.
        /// </summary>
        private const int WGS84_EPSG = 4326;

        /// <summary>
        /// СК-42 системы координат.
        /// </summary>
        private const int SK42_EPSG = 4284;

        /// <summary>
        /// Система координат Web Mercator.
        /// </summary>
        private const int WEB_MERCATOR_EPSG = 3857;

        /// <summary>
        /// Система координат Sphere Mercator.
        /// </summary>
        private const int SPHERE_MERCATOR = 3785;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Определяет заполнять ли промежуточные параметры ForestFireZone.
        /// </summary>
        /// <value>Если значение истинно, то заполняются.</value>
        public static bool IsFillExtendedParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Ограничивать ли расчетную область пространственными данными рельефа.
        /// </summary>
        /// <value>Если значение истинно, то ограничивается.</value>
        public static bool IsLimitByReliefExtent
        {
            get;
            set;
        }

        /// <summary>
        /// Окрестность, для которой требуется провести расчет.
        /// </summary>
        /// <value>Расстояние в метрах.</value>
        public static double CalculationDistance
        {
            get;
            set;
        }

        #endregion Properties

        /// <summary>
        /// Асинхронный метод для расчета задачи "Лесной пожар".
        /// </summary>
        /// <param name="task">Задача "Лесной пожар".</param>
        /// <param name="reliefService">Рельеф местности.</param>
        /// <param name="geoService">Сервис для задач землеведения.</param>
        /// <returns>Асинхронная задача.</returns>
        public static Task CalculateAsync(ForestFireTask task, IReliefService reliefService, IGeoService geoService)
        {
            // Input data is checked before the Task is created, so malformed input throws on the
            // calling thread instead of surfacing only when the returned Task is awaited.
            _CheckInputData(task);

            if (geoService == null)
            {
                throw new ArgumentNullException("geoService");
            }

            // The returned Task carries any exception thrown inside Calculate, including the
            // license check, which is not run until this point.
            return Task.Run(() => Calculate(task, reliefService, geoService));
        }

        /// <summary>
        /// Метод для расчета задачи "Лесной пожар".
        /// </summary>
        /// <param name="task">Задача "Лесной пожар".</param>
        /// <param name="reliefService">Рельеф местности. Если расчеты ведутся без учета рельефа, то равно null.</param>
        /// <param name="geoService">Сервис для задач землеведения.</param>
        public static void Calculate(ForestFireTask task, IReliefService reliefService, IGeoService geoService)
        {
            // The license check runs before any validation, so an unlicensed call fails even with
            // valid input.
            License.ValidateComponent("ШСКД.00004.02-01");

            _CheckInputData(task);

            if (geoService == null)
            {
                throw new ArgumentNullException("geoService");
            }

            // reliefService may be null when the calculation runs without terrain; the coordinate
            // system code is taken from it only when it is present.
            ForestFireZoneCalculator zoneCalculator = new ForestFireZoneCalculator
            {
                IsFillExtendedParameters = IsFillExtendedParameters
            };

            if (reliefService != null)
            {
                zoneCalculator.CoordinateSystemCode = reliefService.CoordSystemCode;
            }

            if (task.InputData.Weathers[0].FireHazard == Weather.FireHazardClass.I)
            {
                task.Result = zoneCalculator.GetNoFireHazardResult(task.InputData, geoService);
                task.IsResult = true;
                return;
            }

            // Zero (also without a relief service) or negative codes throw, while Mercator and
            // geographic codes only produce a trace warning, so calculation still proceeds in
            // those systems.
            _CheckCoordinateSystem(reliefService?.CoordSystemCode ?? 0);

            ForestFireGridCalculator gridCalculator = new ForestFireGridCalculator
            {
                CoordinateSystemCode = reliefService.CoordSystemCode,
                IsLimitByReliefExtent = IsLimitByReliefExtent,
                CalculationDistance = CalculationDistance
            };

            // The zone calculator needs both the returned zone grid and gridCalculator.ForestGrid,
            // so the grid calculation must run first on the same gridCalculator instance.
            Grid zone = gridCalculator.Calculate(task.InputData, reliefService, geoService);

            task.Result = zoneCalculator.Calculate(task.InputData, geoService, zone, gridCalculator.ForestGrid);
            task.IsResult = true;
        }

        #region Helpers

        /// <summary>
        /// Проверка на корректность входных данных.
        /// </summary>
        /// <param name="task">Параметры задачи лесной пожар.</param>
        private static void _CheckInputData(ForestFireTask task)
        {
            task.CheckInputData();

            try
            {
                // Parsing here only validates the WKT; the parsed primitive is discarded. Any
                // parse exception is replaced by a FormatException, which loses the original
                // exception.
                Primitive.FromWkt(task.InputData.FirePlaceWkt, 0);
            }
            catch
            {
                throw new FormatException(
                    $"Некорректный формат WKT территории очага лесного пожара '{task.InputData.FirePlaceWkt}.");
            }
        }

        /// <summary>
        /// Проверка корректности системы координат.
        /// </summary>
        /// <param name="coordinateSystemCode">Код системы координат.</param>
        private static void _CheckCoordinateSystem(int coordinateSystemCode)
        {
            if (coordinateSystemCode < 0)
            {
                throw new ArgumentOutOfRangeException($"Некорректный код системы координат {coordinateSystemCode}");
            }

            if (coordinateSystemCode == 0)
            {
                throw new Exception("Не задана система координат для расчёта");
            }

            // These codes only warn; the calculation is not stopped.
            if (coordinateSystemCode == WEB_MERCATOR_EPSG || coordinateSystemCode == SPHERE_MERCATOR)
            {
                _Warn($"Заданная система координат {coordinateSystemCode} не подходит" +
                    "для выполнения расчётов, поскольку существенно искажает площади и расстояния");
            }
            else if (coordinateSystemCode == WGS84_EPSG || coordinateSystemCode == SK42_EPSG)
            {
                _Warn($"Географическая система координат {coordinateSystemCode} (в градусах)" +
                    "не подходит для выполнения расчётов");
            }
        }

        /// <summary>
        /// Пишет предупредждение в окно диагностики.
        /// </summary>
        /// <param name="message">Сообщение для вывода.</param>
        private static void _Warn(string message)
        {
            Trace.TraceWarning(message);
        }

        #endregion Helpers
    }
}
