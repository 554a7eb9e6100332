/*
 * Computes a burning-liquid-spill result for a task and can also write a Word calculation report.
 * Calculate checks the input, fills in missing population and air density values from common
 * settings, and passes calculateThermalRadiationValue to FireCalculator.CreateResult as the
 * function that turns a distance into radiation intensity and exposure time. Its context is an
 * anonymous object holding the task and the fuel. ExtendFireResult then adds flame angle, flame
 * length and burnout time to that result. CreateReport reads task.Result, so it needs Calculate to
 * have run first.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Fire;
using Cylevo.CS3.Model.Fire.PoolFire;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cylevo.CS3.Engine.Fire.PoolFire
{
    public static class PoolFireModule
    {
        /// <summary>
        /// Builds one ThermalRadiationValue for a distance by running the PoolFireCalculator chain
        /// twice. The first pass uses the wind-driven teta and the second uses teta = 0, filling
        /// the Back fields. Result.Distance keeps the requested distance, while every calculation
        /// uses the clamped one.
        /// </summary>
        private static ThermalRadiationValue calculateThermalRadiationValue(double distance, dynamic context, double? safeZoneRadius, double? safeZoneRadiusBack)
        {
            var result =
                new ThermalRadiationValue
                {
                    Distance = distance
                };

            dynamic S = PoolFireCalculator.d(context.Task.InputData.StraitArea);
            // Distances inside S/2 are moved just past it. For example, with S = 10, a distance of
            // 3 is calculated as 5.1 but still reported as 3. Calculate uses the same S/2 as
            // maxRadius.
            if (distance < S / 2)
            {
                distance = S / 2 + 0.1;
            }

            // Gives the remaining gap to each safe-zone radius from the clamped distance. For
            // example, a radius of 40 and a distance of 25 give 15, and a distance beyond the
            // radius gives a negative value. The 0 used when a radius is null is never read,
            // because the else branch below ignores d and db.
            double d = safeZoneRadius.HasValue ? safeZoneRadius.Value - distance : 0;
            double db = safeZoneRadiusBack.HasValue ? safeZoneRadiusBack.Value - distance : 0;

            dynamic u0 = PoolFireCalculator.u0(context.Task.InputData.Weather.Wind.Speed, context.Characteristics.FuelBurnMassFlowRate, PoolFireCalculator.g, S, context.Characteristics.FuelVaporDensity);
            dynamic L = PoolFireCalculator.L(context.Characteristics.FuelBurnMassFlowRate, context.Task.InputData.AmbientAirDensity, PoolFireCalculator.g, S, u0);
            // Oil products use the Ef overload that takes only S; other fuels use burn rate, heat
            // of combustion, L and S.
            dynamic Ef = context.Characteristics.IsOilProduct ? PoolFireCalculator.Ef(S) : PoolFireCalculator.Ef(context.Characteristics.FuelBurnMassFlowRate, context.Characteristics.HeatOfCombustion, L, S);
            dynamic teta = PoolFireCalculator.teta(u0);

            dynamic a = PoolFireCalculator.a(L, S);
            dynamic b = PoolFireCalculator.b(distance, S);

            dynamic A = PoolFireCalculator.A(a, b, teta);
            dynamic B = PoolFireCalculator.B(a, b, teta);
            dynamic C = PoolFireCalculator.C(b, teta);
            dynamic D = PoolFireCalculator.D(b);
            dynamic E = PoolFireCalculator.E(a, b, teta);
            dynamic F = PoolFireCalculator.F(b);

            dynamic Fv = PoolFireCalculator.Fv(A, B, C, E, D, teta, F, a, b);
            dynamic Fh = PoolFireCalculator.Fh(A, B, C, E, D, teta, F, a, b);
            dynamic Fq = PoolFireCalculator.Fq(Fv, Fh);
            result.ThermalRadiationIntensity = PoolFireCalculator.q(Ef, Fq, PoolFireCalculator.tay(distance, S));

            // The second pass reuses a, b, Ef, D and F. D and F depend only on b, so only the
            // teta-dependent terms are recomputed.
            teta = 0;
            A = PoolFireCalculator.A(a, b, teta);
            B = PoolFireCalculator.B(a, b, teta);
            C = PoolFireCalculator.C(b, teta);
            D = PoolFireCalculator.D(b);
            E = PoolFireCalculator.E(a, b, teta);

            Fv = PoolFireCalculator.Fv(A, B, C, E, D, teta, F, a, b);
            Fh = PoolFireCalculator.Fh(A, B, C, E, D, teta, F, a, b);
            Fq = PoolFireCalculator.Fq(Fv, Fh);
            result.ThermalRadiationIntensityBack = PoolFireCalculator.q(Ef, Fq, PoolFireCalculator.tay(distance, S));

            // Both lifetimes come from safeZoneRadius.HasValue alone; safeZoneRadiusBack being
            // null does not switch LifetimeBack to the task's exposure time.
            if (safeZoneRadius.HasValue)
            {
                result.Lifetime = PoolFireCalculator.TimeExpositionPoolFire(5, d, 5);
                result.LifetimeBack = PoolFireCalculator.TimeExpositionPoolFire(5, db, 5);
            }
            else
            {
                result.Lifetime = context.Task.InputData.ExpositionTime.TotalSeconds;
                result.LifetimeBack = context.Task.InputData.ExpositionTime.TotalSeconds;
            }

            return result;
        }

        /// <summary>
        /// Recomputes u0, teta and L from the input and fuel rather than reusing the per-distance
        /// values. It relies on Calculate having already rejected a null wind speed before
        /// Speed.Value is read here.
        /// </summary>
        private static void ExtendFireResult(this PoolFireResult result, PoolFireInputData inputData, Fuel fuel)
        {
            double S = PoolFireCalculator.d(inputData.StraitArea);
            dynamic u0 = PoolFireCalculator.u0(inputData.Weather.Wind.Speed.Value, fuel.FuelBurnMassFlowRate, PoolFireCalculator.g, S, fuel.FuelVaporDensity);
            dynamic teta = PoolFireCalculator.teta(u0);
            // Converts teta from radians to degrees, so 0.5236 becomes about 30.
            result.AngleOfFlame = teta * 180 / Math.PI;
            dynamic L = PoolFireCalculator.L(fuel.FuelBurnMassFlowRate, inputData.AmbientAirDensity, PoolFireCalculator.g, S, u0);
            result.FlameLength = L;
            // Worked example: Mass 7200 and burn rate 0.5 give Tm = 14400; dividing by a
            // StraitArea of 4 and then by 3600 gives TimeBurnout = 1.
            dynamic Tm = inputData.Mass / fuel.FuelBurnMassFlowRate;
            dynamic t = Tm / inputData.StraitArea / 3600;
            result.TimeBurnout = t;
        }

        /// <summary>
        /// Выполняет расчет зоны разлива горючей жидкости
        /// </summary>
        /// <param name="task">Задача на расчет зоны разлива горючей жидкости</param>
        /// <param name="geoService">Geo-сервис</param>
        /// <param name="fuelProvider">Поставщик данных о горючих жидкостях</param>
        /// <param name="materialProvider">Поставщик данных о материалах</param>
        /// <param name="peopleDamageProvider">Поставщик данных для оценки потерь среди населения</param>
        public static void Calculate(
            this PoolFireTask task,
            IGeoService geoService,
            IObjectProvider<Fuel> fuelProvider,
            IObjectProvider<MaterialCharacteristics> materialProvider,
            IPeopleDamageProvider peopleDamageProvider)
        {
            // The licence check runs before the argument checks, so an unlicensed call fails even
            // with null arguments.
            License.ValidateComponent("ШСКД.00014.02-01");

            if (task == null) throw new ArgumentNullException("task");
            if (geoService == null) throw new ArgumentNullException("geoService");
            if (materialProvider == null) throw new ArgumentNullException("materialProvider");
            if (peopleDamageProvider == null) throw new ArgumentNullException("peopleDamageProvider");

            // A missing InputData is reported under the parameter name "task".
            if (task.InputData == null) throw new ArgumentNullException("task");
            if (string.IsNullOrEmpty(task.InputData.FuelName)) throw new ArgumentException("Не выбрано вещество");
            // Wind speed is required because u0 depends on it; wind direction may be absent.
            if (task.InputData.Weather?.Wind == null || task.InputData.Weather.Wind.Speed == null)
                throw new ArgumentException("Не указана скорость ветра.");

            var fuel = fuelProvider.GetObject(task.InputData.FuelName);

            double maxRadius = PoolFireCalculator.d(task.InputData.StraitArea) / 2;

            // Defaults replace only missing values. A supplied density, including zero, is kept,
            // and NaN is what marks an unset AmbientAirDensity.
            if (task.InputData.OpenSpacePopulationDensity == null)
                task.InputData.OpenSpacePopulationDensity = CommonSettings.Instance.TaskSettings.PoolFireTask.OpenSpacePopulationDensity;

            if (double.IsNaN(task.InputData.AmbientAirDensity))
                task.InputData.AmbientAirDensity = CommonSettings.Instance.TaskSettings.PoolFireTask.AmbientAirDensity;

            // The anonymous object becomes the dynamic context of calculateThermalRadiationValue,
            // so its member names Task and Characteristics must match what that method reads.
            task.Result = new PoolFireResult(
                FireCalculator.CreateResult(
                    calculateThermalRadiationValue,
                    new { Task = task, Characteristics = fuel },
                    task.InputData,
                    geoService,
                    materialProvider,
                    peopleDamageProvider,
                    maxRadius,
                    (result, extendedData) => new AccidentZonePopulationCalculator().GetAccidentZonePopulation(result, extendedData, geoService, task.InputData.OpenSpacePopulationDensity, task.InputData.AccidentDateTime),
                    CommonSettings.Instance.TaskSettings.PoolFireTask.CalcWorstVariant ? null : task.InputData.Weather.Wind.Direction));
            // Must follow the assignment above because it adds to the result object just stored in
            // task.Result.
            task.Result.ExtendFireResult(task.InputData, fuel);


            // The report is built only when the setting is on, and its internal failures are
            // swallowed, so it cannot stop IsResult from being set.
            if (CommonSettings.Instance.TaskSettings.PoolFireTask.CalculationReport)
                task.CreateReport(geoService, fuelProvider, materialProvider, peopleDamageProvider);
            // Set last, so an exception anywhere earlier leaves IsResult as it was.
            task.IsResult = true;
        }

        /// <summary>
        /// Repeats Calculate's checks, then recomputes the calculation chain at a single distance
        /// taken from task.Result and fills a DOCX template with every intermediate value through
        /// CalculationModel.
        /// </summary>
        public static void CreateReport(
            this PoolFireTask task,
            IGeoService geoService,
            IObjectProvider<Fuel> fuelProvider,
            IObjectProvider<MaterialCharacteristics> materialProvider,
            IPeopleDamageProvider peopleDamageProvider)
        {
            License.ValidateComponent("ШСКД.00014.02-01");

            if (task == null) throw new ArgumentNullException("task");
            if (geoService == null) throw new ArgumentNullException("geoService");
            if (materialProvider == null) throw new ArgumentNullException("materialProvider");
            if (peopleDamageProvider == null) throw new ArgumentNullException("peopleDamageProvider");

            if (task.InputData == null) throw new ArgumentNullException("task");
            if (string.IsNullOrEmpty(task.InputData.FuelName)) throw new ArgumentException("Не выбрано вещество");
            if (task.InputData.Weather?.Wind == null || task.InputData.Weather.Wind.Speed == null)
                throw new ArgumentException("Не указана скорость ветра.");

            // Errors raised inside this block are traced and not rethrown. These include a null
            // task.Result, no matching fire zone, or a template failure.
            try
            {
                Fuel fuel = fuelProvider.GetObject(task.InputData.FuelName);

                var model = new CalculationModel
                {
                    InputData = task.InputData,
                    Fuel = fuel,
                    g = PoolFireCalculator.g,
                    d = PoolFireCalculator.d(task.InputData.StraitArea),
                };

                model.u0 = PoolFireCalculator.u0(task.InputData.Weather.Wind.Speed.Value, fuel.FuelBurnMassFlowRate, model.g, model.d, fuel.FuelVaporDensity);
                model.teta = PoolFireCalculator.teta(model.u0);

                // The formula label depends only on whether u0 is below 1, and it is used only as
                // text in the report.
                model.L_Formula = (model.u0 < 1) ? "П3.59.1" : "П3.59";

                model.L = PoolFireCalculator.L(fuel.FuelBurnMassFlowRate, task.InputData.AmbientAirDensity, model.g, model.d, model.u0);
                model.a = PoolFireCalculator.a(model.L, model.d);
                // The distance is the radius of the first zone titled with the pine-wood (12%
                // moisture) material. Unlike calculateThermalRadiationValue, it is not clamped to
                // S/2, and only the wind-tilted teta pass is reported.
                model.distance = task.Result.FireZones.First(z => z.Title.StartsWith("Древесина (сосна влажностью 12%)")).Radius;
                model.b = PoolFireCalculator.b(model.distance, model.d);
                model.A = PoolFireCalculator.A(model.a, model.b, model.teta);
                model.B = PoolFireCalculator.B(model.a, model.b, model.teta);
                model.C = PoolFireCalculator.C(model.b, model.teta);
                model.D = PoolFireCalculator.D(model.b);
                model.E = PoolFireCalculator.E(model.a, model.b, model.teta);
                model.F = PoolFireCalculator.F(model.b);
                model.Fv = PoolFireCalculator.Fv(model.A, model.B, model.C, model.E, model.D, model.teta, model.F, model.a, model.b);
                model.Fh = PoolFireCalculator.Fh(model.A, model.B, model.C, model.E, model.D, model.teta, model.F, model.a, model.b);
                model.Fq = PoolFireCalculator.Fq(model.Fv, model.Fh);
                model.tay = PoolFireCalculator.tay(model.distance, model.d);
                model.Ef = fuel.IsOilProduct ? PoolFireCalculator.Ef(model.d) : PoolFireCalculator.Ef(fuel.FuelBurnMassFlowRate, fuel.HeatOfCombustion, model.L, model.d);
                model.q = PoolFireCalculator.q(model.Ef, model.Fq, model.tay);
                
                // Holds the same value as model.q.
                model.ThermalRadiationIntensity = PoolFireCalculator.q(model.Ef, model.Fq, model.tay);

                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(PoolFireModule).Namespace + ".CalculationReport.docx");
                // A missing embedded template ends the report silently, with no trace entry.
                if (stream == null) return;
                var reportGenerator = Cylevo.CS3.WordReportGenerator.FromTempalate(stream);

                reportGenerator.IsExplainErrors = true;
                reportGenerator.DefaultNumericFormat = "0.####";
                reportGenerator.DefaultDateTimeFormat = "dd.MM.yyyy HH:mm";
                reportGenerator.DefaultDateFormat = "dd.MM.yyyy";
                reportGenerator.DefaultTimeFormat = "HH:mm";
                reportGenerator.NoDataMarker = "-";
                reportGenerator.IsIgnoreKeyNotFoundError = true;
                // Russian culture is kept for names and dates, but the decimal separator is forced
                // to a point, so 3,5 prints as 3.5.
                reportGenerator.CultureInfo = new CultureInfo("Ru");
                reportGenerator.CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                reportGenerator.GenerateReport(model, Path.Combine(CommonSettings.Instance.OutputPath, "ЛВЖиГЖ.docx"));
            }
            catch (Exception ex)
            {
                // Only the exception message is traced; the stack trace and inner exceptions are
                // dropped.
                Trace.TraceError($"Ошибка при формировании отчета о ходе расчета! ({ex.Message})");
            }
        }
    }
}
