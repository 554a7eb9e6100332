/*
 * Checks report output end to end: a Word report for a freshet task with a map image fetched from
 * a local WMS server, a pool-fire calculation report filled from a template embedded in the module
 * assembly, a chart saved as PNG, and latitude/longitude text formatting. The WMS test writes its
 * own settings file, starts the server, waits for its port, loads the settings, fills the report
 * and reads the resulting document back to compare its paragraphs, table rows, image size and
 * pixels. The server process and its work directory are removed in a finally block even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Cylevo.CS3;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Fire.PoolFire;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.CS3.Model.Fire.PoolFire;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Report.Common;
using Cylevo.CS3.Report.Freshet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using OxyPlot.Series;
using Xunit;
using Color = System.Drawing.Color;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Cylevo.Tests.Reports
{
    /// <summary>
    /// The class loads process-wide settings through CommonSettings.FromXml, so it shares a
    /// collection with the other settings-loading tests and none of them run in parallel.
    /// </summary>
    [Collection(Cylevo.Tests.Providers.CommonSettingsCollection.Name)]
    public class ReportTests
    {
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void FreshetReportFromShippedTemplateHoldsResultAndWmsSnapshot()
        {
            // The port is only chosen here; the shell script started below binds it.
            int port = _GetFreePort();
            // A unique work directory per run keeps concurrent or leftover runs from sharing
            // files; the settings file and the server's files live in it.
            string work = Path.Combine(Path.GetTempPath(), "cylevo-wms-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(work, "Cylevo.CS3.Reports.config");
            Directory.CreateDirectory(work);
            // The settings point wmsService at the chosen local port and describe one snapshot,
            // made from the zones map layer (server layer flood), sized 400×300, which the image
            // asserts below check.
            File.WriteAllText(config,
                "<Cylevo.Configuration defaultCS=\"3857\">" +
                $"<reportSettings wmsService=\"http://127.0.0.1:{port}/cgi-bin/mapserv\">" +
                "<freshetReport reportTemplatePath=\"Templates/FreshetReport.docx\"><mapSnapshots>" +
                "<mapSnapshot name=\"Зоны ЧС\" layers=\"zones\" sizeName=\"snapshot\" /></mapSnapshots></freshetReport>" +
                "<mapLayers><mapLayer name=\"zones\" layers=\"flood\" /></mapLayers>" +
                "<sizes><size name=\"snapshot\" width=\"400\" heigth=\"300\" /></sizes>" +
                "</reportSettings></Cylevo.Configuration>");
            // Тестовый сервер MapServer с WMS-картой снимков (слой flood).
            Process server = Process.Start(new ProcessStartInfo("sh", $"\"{Path.Combine(BaseDirectory, "Wfs", "wfs-server.sh")}\" {port} \"{work}\" \"{Path.Combine(BaseDirectory, "Reports", "Data", "wms.map")}\"") { UseShellExecute = false });
            try
            {
                // Settings are loaded and the report filled only after the server accepts
                // connections, because the snapshot is requested from it.
                _WaitForPort(port);
                Assert.True(CommonSettings.FromXml(config));
                var task = new FreshetZoneTask
                {
                    InputData = { AccidentDateTime = new DateTime(2024, 4, 15, 6, 30, 0) },
                    // Зона затопления в WGS 84; сервер рисует тот же многоугольник синим.
                    Result = new FreshetZoneResult { FloodZoneWkt = "POLYGON((30 59,30.5 59,30.5 59.5,30 59.5,30 59))", CoordSystemCode = 4326, MaxDepth = 3.1, TotalFloodingArea = 1542.25 },
                };
                var report = new FreshetPredictionReport(task);
                report.SetFloodedLocalities(new[] { new PopulatedLocalityInfo { Name = "Ивановка", Population = 1200 }, new PopulatedLocalityInfo { Name = "Петровка", Population = 350 } });
                report.SetFloodedBuildings(new[] { new FloodedBuildingInfo { Adress = "ул. Речная, 1", Population = 40 } });
                // The second argument is an empty array, so no rows come from it.
                report.SetAccommodationPoints(new[] { new EvacuationPoint { Name = "Школа №2", Capacity = 500 } }, new EvacuationPoint[0]);
                var boat = new SquadType { Name = "Звено на плавсредствах" };
                report.SetFreshetRescueOperationsTask(new FreshetRescueOperationsTask
                {
                    Result = new FreshetRescueOperationsResult { Operations = new[] { new Operation { Name = "Спасение населения", Amount = 300, Units = "чел", ForcesAndEquipment = { new ResourceAmount { Type = boat, Amount = 4 } } } } },
                });
                var food = new ResourceType { Name = "Хлеб", Units = "кг", Category = "Продовольствие" };
                var water = new ResourceType { Name = "Вода питьевая", Units = "л", Category = "Вода" };
                report.SetResourceNorms(new[]
                {
                    new ResourceNorm { Type = food, Minimum = 1, Maximum = 2 },
                    new ResourceNorm { Type = water, Minimum = 3, Maximum = 3 },
                }, 300, TimeSpan.FromHours(30), 2);
                // The snapshot is prepared before GenerateReport, and the asserts below expect
                // exactly one image part.
                report.PrepareMapSnapshot(Guid.NewGuid());

                // The template path comes from the settings just loaded and is resolved against
                // the test output directory.
                string templatePath = Path.Combine(BaseDirectory, CommonSettings.Instance.ReportSettings.FreshetReport.ReportTemplatePath);
                using (var template = File.OpenRead(templatePath))
                using (var output = new MemoryStream())
                {
                    report.GenerateReport(template, output);
                    using (var document = WordprocessingDocument.Open(output, false))
                    {
                        Body body = document.MainDocumentPart.Document.Body;
                        // Elements<Paragraph> takes only the body's direct paragraphs, so text
                        // inside table cells is not in this list.
                        string[] paragraphs = body.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
                        Assert.Contains("Чрезвычайная ситуация: Паводковое наводнение", paragraphs);
                        // Формат даты и времени отчёта — dd.MM.yyyy HH:mm; precision=2 — два знака, запятая (ru).
                        Assert.Contains("Дата и время начала: 15.04.2024 06:30", paragraphs);
                        Assert.Contains("Максимальная глубина затопления, м: 3,10", paragraphs);
                        // 1200 + 350 = 1550 чел. в двух пунктах.
                        Assert.Contains("Затоплено населённых пунктов: 2, население: 1550 чел.", paragraphs);
                        // 30 ч эвакуации — 2 сут. (округление вверх).
                        Assert.Contains("Эвакуируемое население: 300 чел., продолжительность эвакуации: 2 сут.", paragraphs);

                        // Each table becomes its rows after the header row, with cell texts joined
                        // by "|"; rows[i] follows the order of the tables in the body.
                        string[][] rows = body.Elements<Table>().Select(t => t.Elements<TableRow>().Skip(1).Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))).ToArray()).ToArray();
                        Assert.Equal(new[] { "Ивановка|1200", "Петровка|350" }, rows[0]);
                        Assert.Equal(new[] { "1|ул. Речная, 1|40" }, rows[1]);
                        Assert.Equal(new[] { "1|Школа №2|500" }, rows[2]);
                        // Строка группы (категория), под ней строки её норм.
                        Assert.Equal(new[] { "Продовольствие||", "Хлеб|1 - 2|кг", "Вода||", "Вода питьевая|3|л" }, rows[3]);
                        // Обеспечение продовольствием добавляется к спасательным работам после их задания.
                        Assert.Equal(new[] { "1|Спасение населения|300|чел", "2|Обеспечение продовольствием эвакуированного населения|300|чел" }, rows[4]);
                        // The sixth table has only its header row, so no data rows were added to
                        // it.
                        Assert.Empty(rows[5]);
                        // No SimpleField elements remain in the body, so every field in the
                        // template was replaced.
                        Assert.Empty(body.Descendants<SimpleField>());

                        // Снимок 400×300 px вставлен шириной 16 см (высота 12 см), в EMU по 360000 на см.
                        DW.Extent extent = body.Descendants<DW.Extent>().Single();
                        Assert.Equal(16 * 360000L, extent.Cx.Value);
                        Assert.Equal(12 * 360000L, extent.Cy.Value);
                        // The image is read back from the document's only image part, not from the
                        // server.
                        using (var bitmap = new Bitmap(document.MainDocumentPart.ImageParts.Single().GetStream()))
                        {
                            Assert.Equal(new Size(400, 300), bitmap.Size);
                            // Экстент зоны расширен в 1.1 раза: зона в центре снимка, у края — фон.
                            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bitmap.GetPixel(200, 150).ToArgb());
                            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(3, 3).ToArgb());
                        }
                    }
                }
            }
            finally
            {
                // Kill is followed by WaitForExit so the process has ended before its work
                // directory is deleted.
                server.Kill();
                server.WaitForExit();
                Directory.Delete(work, true);
            }
        }

        /// <summary>
        /// No settings or server are needed: the model is filled directly and rendered with the
        /// template that ships inside the module assembly.
        /// </summary>
        [Fact]
        public void PoolFireCalculationReportFromEmbeddedTemplateHoldsModelValues()
        {
            // Расчёт, как в PoolFireModule.CreateReport за проверкой лицензии: бензин, пролив 100 м², ветер 2 м/с, 30 м.
            var fuel = new Fuel { Name = "Бензин", IsOilProduct = true, HeatOfCombustion = 44000, FuelBurnMassFlowRate = 0.06, FuelVaporDensity = 3.1 };
            var inputData = new PoolFireInputData { StraitArea = 100, AmbientAirDensity = 1.2, Weather = new Weather { Wind = new Wind { Speed = 2 } } };
            var model = new CalculationModel { InputData = inputData, Fuel = fuel, g = 9.81, d = PoolFireCalculator.d(100), distance = 30 };
            model.u0 = PoolFireCalculator.u0(2, fuel.FuelBurnMassFlowRate, model.g, model.d, fuel.FuelVaporDensity);
            // The formula label follows the same threshold the test expects in the text: u* =
            // 1.5514 is not below 1, so "П3.59" is chosen.
            model.L_Formula = (model.u0 < 1) ? "П3.59.1" : "П3.59";
            model.L = PoolFireCalculator.L(fuel.FuelBurnMassFlowRate, inputData.AmbientAirDensity, model.g, model.d, model.u0);
            model.Ef = PoolFireCalculator.Ef(model.d);
            model.tay = PoolFireCalculator.tay(model.distance, model.d);

            // The resource name is the module's namespace plus ".CalculationReport.docx"; NotNull
            // below fails the test if that name is not embedded.
            Stream template = typeof(PoolFireModule).Assembly.GetManifestResourceStream(typeof(PoolFireModule).Namespace + ".CalculationReport.docx");
            Assert.NotNull(template);
            var generator = WordReportGenerator.FromTempalate(template);
            // "0.####" keeps at most four decimals and drops trailing zeros: 11.28379 becomes
            // 11.2838 and a wind speed of 2 stays 2.
            generator.DefaultNumericFormat = "0.####";
            generator.NoDataMarker = "-";
            // Template keys with no matching model member do not stop generation.
            generator.IsIgnoreKeyNotFoundError = true;
            // A Russian culture with the decimal separator switched to a dot, so the asserted
            // values read 1.5514 rather than 1,5514.
            generator.CultureInfo = new System.Globalization.CultureInfo("Ru");
            generator.CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            using (var output = new MemoryStream())
            {
                generator.GenerateReport(model, output);
                using (var document = WordprocessingDocument.Open(output, false))
                {
                    string[] paragraphs = document.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
                    Assert.Contains("Вещество: Бензин", paragraphs);
                    Assert.Contains("Скорость ветра w, м/с: 2", paragraphs);
                    // d = √(4·100/π) = 11.28379; u* = 2 / (0.06·9.81·11.28379/3.1)^(1/3) = 1.55141 ≥ 1 — формула П3.59:
                    // L = 55·d·(0.06/1.2/√(9.81·d))^0.67·u*^0.21 = 18.89724.
                    Assert.Contains("Эффективный диаметр пролива d, м: 11.2838", paragraphs);
                    Assert.Contains("Безразмерная скорость ветра u*: 1.5514", paragraphs);
                    Assert.Contains("Длина пламени L, м (формула П3.59): 18.8972", paragraphs);
                    // Ef = 140·e^(−0.12d) + 20·(1 − e^(−0.12d)) = 50.98294; τ = e^(−0.0007·(30 − d/2)) = 0.98309.
                    Assert.Contains("Среднеповерхностная плотность излучения пламени Ef, кВт/м²: 50.9829", paragraphs);
                    Assert.Contains("Коэффициент пропускания атмосферы τ: 0.9831", paragraphs);
                    // Checked on the whole document, not only the body, so no unreplaced field is
                    // left anywhere in it.
                    Assert.Empty(document.MainDocumentPart.Document.Descendants<SimpleField>());
                }
            }
        }

        [Fact]
        public void ReportPlotRendersChartToPng()
        {
            string file = Path.Combine(Path.GetTempPath(), "cylevo-plot-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                // Save renders the model from GetPlotModel and writes the PNG at the size asserted
                // below.
                new DepthPlot().Save(file);
                using (var bitmap = new Bitmap(file))
                {
                    // 16 × 12 см при 300 dpi: 16 / 2.54 × 300 = 1889.8 → 1890, 12 / 2.54 × 300 = 1417.3 → 1417.
                    Assert.Equal(new Size(1890, 1417), bitmap.Size);
                    // Every fourth pixel in each direction is sampled, about 473 × 355 ≈ 168,000
                    // samples, and strongly red ones are counted; a 4-px line still crosses enough
                    // samples to pass the threshold of 50.
                    int red = 0;
                    for (int x = 0; x < bitmap.Width; x += 4)
                        for (int y = 0; y < bitmap.Height; y += 4)
                        {
                            Color c = bitmap.GetPixel(x, y);
                            if (c.R > 200 && c.G < 80 && c.B < 80)
                                red++;
                        }
                    // More than 50 red samples is taken as proof that the series line was drawn,
                    // not merely the axes and title.
                    Assert.True(red > 50, "линия ряда не нарисована");
                }
            }
            finally
            {
                // The PNG is deleted even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void CoordinatesAreWrittenInWholeMinutesAndSeconds()
        {
            // 10,1° = 10°06'00.000"; 56,85° з. д. = 56°51'00.000" (доли градуса не точны в двоичной записи).
            Assert.Equal("10°06'00.000\" СШ", ReportHelper.FormatLatitude(10.1));
            // A negative longitude is written without a sign and gets the western suffix; 0.85 ×
            // 60 = 51 minutes.
            Assert.Equal("56°51'00.000\" ЗД", ReportHelper.FormatLongitude(-56.85));
        }

        /// <summary>
        /// Minimal ReportPlot subclass that supplies only the plot model, so the test exercises the
        /// base class's rendering and saving.
        /// </summary>
        private class DepthPlot : ReportPlot
        {
            protected override PlotModel GetPlotModel()
            {
                var model = new PlotModel { Title = "Глубина затопления" };
                // A pure red line, 4 px thick, matches the colour filter and the sampling step in
                // the test.
                var series = new LineSeries { Color = OxyColors.Red, StrokeThickness = 4 };
                series.Points.Add(new DataPoint(0, 0));
                series.Points.Add(new DataPoint(24, 3.1));
                model.Series.Add(series);
                return model;
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a free loopback port; the listener is stopped at
        /// once so the server can take that port.
        /// </summary>
        private static int _GetFreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms pauses, roughly 10 seconds plus connect time, before
        /// giving up with TimeoutException.
        /// </summary>
        private static void _WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        // A successful connect means the server is listening, so the method
                        // returns; a refused connect throws SocketException and leads to another
                        // try.
                        client.Connect("127.0.0.1", port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("WMS-сервер не запустился");
        }
    }
}
