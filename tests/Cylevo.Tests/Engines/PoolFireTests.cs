using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Fire;
using Cylevo.CS3.Engine.Fire.PoolFire;
using Cylevo.CS3.Model.Fire;
using Cylevo.CS3.Model.Fire.PoolFire;
using Cylevo.CS3.Provider.Fire.Damages.Xml;
using Cylevo.CS3.Provider.Fire.Materials.Xml;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.CS3.Service.Wcf.Fire.PoolFire;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Контекст расчёта излучения модуля пожара пролива (члены читаются через dynamic, поэтому класс открытый).
    /// </summary>
    public class PoolFireContext
    {
        public PoolFireTask Task { get; set; }
        public Fuel Characteristics { get; set; }
    }

    [Collection(Providers.CommonSettingsCollection.Name)]
    public class PoolFireTests
    {
        private static readonly Fuel Petrol = new Fuel { Name = "Бензин", IsOilProduct = true, Density = 740, FuelBurnMassFlowRate = 0.06, FuelVaporDensity = 3.1 };

        [Fact]
        public void PoolFireHeatFluxAtDistance()
        {
            // Пролив бензина 100 м²: d = sqrt(4 * 100 / π) = 11.2838 м, Ef = 140 e^(-0.12 d) + 20 (1 - e^(-0.12 d)) = 50.983 кВт/м².
            double d = PoolFireCalculator.d(100);
            double ef = PoolFireCalculator.Ef(d);
            Assert.Equal(11.2838, d, 0.0001);
            Assert.Equal(50.983, ef, 0.001);

            // Без ветра (u* < 1): L = 42 d (m / (ρв sqrt(g d)))^0.61 = 18.139 м, пламя вертикально;
            // в 30 м Fv = 0.06547, Fh = 0.02038, τ = exp(-0.0007 (30 - d / 2)) = 0.98309, q = 3.4369 кВт/м².
            Assert.Equal(3.4369, Flux(30, d, ef, 0), 0.001);

            // Ветер 3 м/с: u* = 3 / (0.06 * 9.81 * d / 3.1)^(1/3) = 2.3271, cos θ = u*^-0.5, θ = 49.04°,
            // L = 55 d (...)^0.67 u*^0.21 = 20.577 м; в 30 м по ветру q = 7.2933, с обратной стороны (θ = 0) 3.7105.
            double u0 = PoolFireCalculator.u0(3, 0.06, 9.81, d, 3.1);
            Assert.Equal(2.3271, u0, 0.0001);
            Assert.Equal(49.04, PoolFireCalculator.teta(u0) * 180 / Math.PI, 0.01);
            Assert.Equal(7.2933, Flux(30, d, ef, u0), 0.001);
            Assert.Equal(0, PoolFireCalculator.teta(0.5));
        }

        // Интенсивность излучения в точке по формулам методики (цепочка, как у модуля).
        private static double Flux(double x, double d, double ef, double u0)
        {
            double teta = PoolFireCalculator.teta(u0);
            double a = PoolFireCalculator.a(PoolFireCalculator.L(0.06, 1.2, 9.81, d, u0), d);
            double b = PoolFireCalculator.b(x, d);
            double A = PoolFireCalculator.A(a, b, teta), B = PoolFireCalculator.B(a, b, teta), C = PoolFireCalculator.C(b, teta);
            double D = PoolFireCalculator.D(b), E = PoolFireCalculator.E(a, b, teta), F = PoolFireCalculator.F(b);
            double fq = PoolFireCalculator.Fq(PoolFireCalculator.Fv(A, B, C, E, D, teta, F, a, b), PoolFireCalculator.Fh(A, B, C, E, D, teta, F, a, b));
            return PoolFireCalculator.q(ef, fq, PoolFireCalculator.tay(x, d));
        }

        [Fact]
        public void PoolFireZonesLeanDownwind()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["НП"] = new[] { Object("POLYGON((0 0, 2000 0, 2000 2000, 0 2000, 0 0))", "Name", "Посёлок", "Population", 500) },
                    ["Дома"] = new[] { Object("POLYGON((995 960, 1005 960, 1005 970, 995 970, 995 960))", "Population", 20, "Address", "Южная, 1") }
                },
                "<accidentZonePopulationTask objectsInZoneLayerName=\"Дома\"/><poolFireTask settelmentLayer=\"НП\" buildingsLayer=\"Дома\"/>");
            var geoService = new InterMapGeoService();
            var task = new PoolFireTask
            {
                InputData = new PoolFireInputData
                {
                    Latitude = 1000,
                    Longitude = 1000,
                    InputCoordSystemCode = 3857,
                    OutputCoordSystemCode = 3857,
                    MaxCalculationRadius = 100,
                    CalculationRadiusStep = 0.1,
                    StraitArea = 100,
                    AmbientAirDensity = 1.2,
                    AccidentDateTime = new DateTime(2024, 6, 21, 12, 0, 0)
                }
            };
            // Северный ветер 3 м/с: пламя наклонено к югу.
            task.InputData.Weather.Wind.Speed = 3;
            task.InputData.Weather.Wind.Direction = 0;
            var wave = (Func<double, object, double?, double?, ThermalRadiationValue>)Delegate.CreateDelegate(
                typeof(Func<double, object, double?, double?, ThermalRadiationValue>),
                typeof(PoolFireModule).GetMethod("calculateThermalRadiationValue", BindingFlags.NonPublic | BindingFlags.Static));
            Func<double?, FireResult> calculate = windDirection => FireCalculator.CreateResult(wave, new PoolFireContext { Task = task, Characteristics = Petrol },
                task.InputData, geoService, new MaterialProvider(), new PeopleDamageProvider(), PoolFireCalculator.d(100) / 2,
                (result, safeZone) => new AccidentZonePopulationCalculator().GetAccidentZonePopulation(result, safeZone, geoService, 1000, task.InputData.AccidentDateTime),
                windDirection);

            // 4.2 кВт/м² (брезентовая одежда): по ветру q(36.8 м) = 4.2, против ветра (θ = 0) q(27.9 м) = 4.2 -
            // корни той же цепочки формул; зона - два сектора: к югу 36.8 м, к северу 27.9 м.
            var result = calculate(0);
            var zone = result.PeopleZones.Single(z => z.Title == "Безопасно для человека в брезентовой одежде");
            Assert.Equal(36.8, zone.Radius, 0.15);
            var extent = Primitive.FromWkt(zone.Wkt).Extent;
            Assert.Equal(1000 - 36.8, extent.YMin, 0.3);
            Assert.Equal(1000 + 27.9, extent.YMax, 0.3);
            // 100 % - круг пролива радиусом d / 2.
            Assert.Equal(5.642, result.PeopleProbabilityZones.Single(z => z.Value == 100).Radius, 0.001);
            // Пострадавшие объекты сведены в население зоны: посёлок и дом в 30-40 м к югу.
            var settlement = result.AccidentZonePopulations.Single();
            Assert.Equal("Посёлок", settlement.Name);
            Assert.Equal(20, settlement.ChildObjects.Single().PopulationInAccidentZone);

            // Наихудший вариант (без направления ветра) - круг по подветренному радиусу.
            extent = Primitive.FromWkt(calculate(null).PeopleZones.Single(z => z.Title == zone.Title).Wkt).Extent;
            Assert.Equal(1000 + 36.8, extent.YMax, 0.3);

            // Радиус расчёта 20 м не доходит до 4 кВт/м² (~38 м): безопасная зона пуста, население не считается.
            task.InputData.MaxCalculationRadius = 20;
            result = calculate(0);
            Assert.True(result.PeopleZones.Single(z => z.Title == zone.Title).IsEmpty);
            Assert.Null(result.AccidentZonePopulations);
        }

        [Fact]
        public void PoolFireServiceCatalogueForcesAndLicence()
        {
            Assert.True(CommonSettings.FromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")));
            var service = new PoolFireService();

            Assert.Equal(new[] { "Бензин", "Дизельное топливо", "Нефть", "Ацетон" }, service.GetFuelNames());
            Assert.Equal(0.06, service.GetFuel("бензин").FuelBurnMassFlowRate);

            // 10 пострадавших, пролив 100 м² (периметр π * 11.28 = 35.4 м), радиус зоны 36.8 м:
            // пожарных машин round(1.3 * ceil(35.4 / 50) + 0.5) = 2, скорой помощи round(10 * 0.2 + 0.8) = 3;
            // ремонтов на сетях не меньше 4: ceil(2 * 50 * 4 * 1.2 / 10) = 48, на каждую сеть 12.
            var forces = service.GetRequiredForces(10, 100, 36.8);
            Assert.Equal(5, forces.Count);
            Assert.Equal(3, forces[0].ForcesAndEquipment[0].Amount);
            Assert.Equal(2, forces[1].ForcesAndEquipment[0].Amount);
            Assert.Equal(12, forces[4].ForcesAndEquipment[0].Amount);

            // Масса переводится в килограммы (1 цистерна = 50 м³ * 740 кг/м³), затем модуль отказывает без лицензии.
            var task = service.CreateTask();
            task.InputData.Mass = 1;
            task.InputData.UnitName = "Цистерна";
            Assert.Throws<UnauthorizedAccessException>(() => service.ExecuteTask(task));
            Assert.Equal(37000, task.InputData.Mass);
        }
    }
}
