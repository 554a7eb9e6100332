/*
 * Renders a small project through MapRenderer and through individual symbol renderers onto 200 x
 * 200 bitmaps, then checks pixels whose positions are worked out from the view transform.
 * CreateData supplies zones, a river and a town in metres. CreateThematicMap wraps each table in a
 * layer, an object class with a symbol, and a thematic layer bound by a command. The tests cover
 * fills, pens, labels placed through a Placer and reused from its cache, metafile output, and grid
 * colouring against a fixed scale. CountDark and Count scan a pixel rectangle with a colour
 * predicate.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Commands;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class MapRenderTests
    {
        /// <summary>
        /// Собирает проект: хранилище с поставщиком в памяти, по слою на таблицу, тематическую
        /// карту из тематических слоёв этих классов объектов.
        /// </summary>
        internal static ThematicMap CreateThematicMap(MemoryDataProvider provider, params (string table, Symbol symbol)[] layers)
        {
            var project = new Project();
            var storage = new Storage { DataProvider = provider };
            project.Storages.Add(storage);
            var map = new Map();
            project.Maps.Add(map);
            // Данные в метрах (EPSG:3857); у новой карты система координат берётся из
            // SpatialObject.DefaultSpatialObject, которую задаёт приложение.
            map.CoordSystem = CoordinateSystem.FromCode(3857);
            var thematicMap = new ThematicMap();
            map.ThematicMaps.Add(thematicMap);

            foreach (var (table, symbol) in layers)
            {
                var layer = new Layer { Name = table };
                storage.Layers.Add(layer);
                layer.Source = new Source(table);
                var objectClass = new ObjectClass { Name = table };
                layer.ObjectClasses.Add(objectClass);
                objectClass.Symbol = symbol;

                var thematicLayer = new ThematicLayer { Name = table };
                thematicMap.ThematicLayers.Add(thematicLayer);
                // The command binds the object class to the thematic layer. The cache test later
                // reaches the layer's objects through thematicLayer.ObjectClass.Layer.
                new SetThematicLayerPropertiesCommand { ThematicLayer = thematicLayer, NewObjectClass = objectClass }.Execute();
            }
            return thematicMap;
        }

        internal static MemoryDataProvider CreateData()
        {
            var provider = new MemoryDataProvider();
            // At 5 m per pixel, this 100..400 m square covers columns 20..80 and rows 200 - 400/5
            // = 120 to 200 - 100/5 = 180.
            provider.Add("zones", PrimitiveFactory.Polygon(new PointF(100, 100), new PointF(100, 400), new PointF(400, 400), new PointF(400, 100)), "NAME", "Зона");
            // Зона 5 x 5 пикселов: подпись в ней не помещается.
            provider.Add("zones", PrimitiveFactory.Polygon(new PointF(50, 850), new PointF(50, 875), new PointF(75, 875), new PointF(75, 850)), "NAME", "Малая зона");
            // The river at y = 450 m lies on row 110 and spans columns 100..190.
            provider.Add("rivers", PrimitiveFactory.Polyline(new PointF(500, 450), new PointF(950, 450)), "NAME", "Река");
            // The town at (800, 800) m lands on pixel (160, 40).
            provider.Add("towns", PrimitiveFactory.Point(800, 800), "NAME", "Город");
            return provider;
        }

        /// <summary>
        /// The optional label renderer is added after the fill, so it draws over it. Its Value
        /// refers to the NAME column that every object in CreateData carries.
        /// </summary>
        private static Symbol Fill(Color color, bool withLabel)
        {
            var symbol = new FillSymbol();
            symbol.Renderers.Add(new Renderer_Fill { BrushColor = color });
            if (withLabel)
                symbol.Renderers.Add(new Renderer_Fill_DynamicText { Value = "[NAME]", FillColor = Color.Black, FontSize = 10, FontFamilyName = "DejaVu Sans" });
            return symbol;
        }

        [Fact]
        public void ThematicMapIsRenderedToPngWithLabels()
        {
            var line = new LineSymbol();
            line.Renderers.Add(new Renderer_Line { PenColor = Color.Blue, PenWidth = 5 });
            line.Renderers.Add(new Renderer_Line_DynamicText { Value = "[NAME]", FontSize = 10, FillColor = Color.Black, FontFamilyName = "DejaVu Sans" });
            var town = new PointSymbol();
            town.Renderers.Add(new Renderer_Point_TrueTypeSymbol { FontFamilyName = "DejaVu Sans", Value = "#9679", FontSize = 14, FillColor = Color.Green });
            town.Renderers.Add(new Renderer_Point_DynamicText { Value = "[NAME]", FontSize = 10, FillColor = Color.Black, FontFamilyName = "DejaVu Sans" });

            ThematicMap thematicMap = CreateThematicMap(CreateData(),
                ("zones", Fill(Color.Red, true)), ("rivers", line), ("towns", town));

            // The renderer is disposable and is released after the checks.
            using (var renderer = new MapRenderer(200, 200) { ThematicMap = thematicMap })
            {
                // 1000 x 1000 м на 200 пикселах: 5 м на пиксел, ось Y вверх, пиксел = (x / 5, 200 - y / 5).
                renderer.ViewTransform.ZoomToExtent(new ExtentD(0, 0, 1000, 1000));
                using (Bitmap bitmap = renderer.RenderToBitmap())
                {
                    // The image is saved as PNG and read back, so the pixels checked are those of
                    // the encoded file. The fixed name means each run overwrites the same file.
                    string path = Path.Combine(Path.GetTempPath(), "intermap-render.png");
                    bitmap.Save(path, ImageFormat.Png);
                    using (var png = new Bitmap(path))
                    {
                        // Угол зоны (120, 380) м -> пиксел (24, 124): заливка красным.
                        Assert.Equal(Color.Red.ToArgb(), png.GetPixel(24, 124).ToArgb());
                        // Река y = 450 м -> строка 110, x = 750 м -> столбец 150: синее перо.
                        Assert.Equal(Color.Blue.ToArgb(), png.GetPixel(150, 110).ToArgb());
                        // Вне объектов изображение прозрачно: при отрисовке на заданный графический
                        // объект буфер фон не заливает.
                        Assert.Equal(0, png.GetPixel(190, 190).A);
                        // Подпись зоны - чёрный текст внутри зоны (пикселы 20..80 x 120..180).
                        Assert.True(CountDark(png, new Rectangle(20, 120, 60, 60)) > 0);
                        // Подпись реки - чёрные буквы вдоль линии (строки 85..135).
                        Assert.True(CountDark(png, new Rectangle(100, 85, 100, 50)) > 0);
                        // Неразмещённая подпись малой зоны не рисуется (в том числе в начале координат вида).
                        Assert.Equal(0, CountDark(png, new Rectangle(0, 0, 60, 20)));
                        // Знак города (160, 40): зелёный; подпись города - чёрный текст рядом.
                        Assert.True(Count(png, new Rectangle(150, 30, 20, 20), c => c.G > 100 && c.R < 100 && c.B < 100) > 0);
                        // The town label is looked for in columns 100..200 and rows 0..60, around
                        // the marker at (160, 40).
                        Assert.True(CountDark(png, new Rectangle(100, 0, 100, 60)) > 0);
                    }
                }
            }
        }

        [Fact]
        public void MetafileRecordingEndsWithoutError()
        {
            // Without a label, only the fill is recorded.
            ThematicMap thematicMap = CreateThematicMap(CreateData(), ("zones", Fill(Color.Red, false)));
            using (var renderer = new MapRenderer(200, 200) { ThematicMap = thematicMap })
            using (var stream = new MemoryStream())
            {
                renderer.ViewTransform.ZoomToExtent(new ExtentD(0, 0, 1000, 1000));
                renderer.RenderToMetafile(stream);
                // Под Mono (libgdiplus) запись EMF проходит без ошибок, но в поток ничего не
                // записывается; в .NET на Windows метафайл не пуст.
                bool isMono = System.Type.GetType("Mono.Runtime") != null;
                // Comparing the runtime flag with an empty stream checks both cases: empty under
                // Mono, non-empty elsewhere.
                Assert.Equal(isMono, stream.Length == 0);
            }
        }

        [Fact]
        public void ZoneLabelIsRedrawnFromPlacerCache()
        {
            ThematicMap thematicMap = CreateThematicMap(CreateData(), ("zones", Fill(Color.Red, true)));
            using (var renderer = new MapRenderer(200, 200) { ThematicMap = thematicMap })
            {
                // This placer is separate from the renderer's own. Both passes below share it, so
                // the second pass finds the placement the first one stored.
                var placer = new Placer(200, 200);
                renderer.ViewTransform.ZoomToExtent(new ExtentD(0, 0, 1000, 1000));
                // A full render runs first so that the layer's Geometry holds the zones that First
                // searches below.
                renderer.RenderToBitmap().Dispose();
                ThematicLayer thematicLayer = thematicMap.ThematicLayers[0];
                MapObject zone = thematicLayer.ObjectClass.Layer.Geometry.Cast<MapObject>().First(o => "Зона".Equals(o.Semantics["NAME"]));
                Symbol label = new FillSymbol();
                label.Renderers.Add(new Renderer_Fill_DynamicText { Value = "[NAME]", FillColor = Color.Black, FontSize = 10, FontFamilyName = "DejaVu Sans" });
                // Второй проход берёт размещение подписи из кэша расстановщика.
                for (int pass = 0; pass < 2; pass++)
                    using (var bitmap = new Bitmap(200, 200))
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        // BeginDraw, Draw and EndDraw are called in this order for each pass, each
                        // time on a fresh bitmap and Graphics.
                        label.BeginDraw(thematicLayer, new RenderContext(graphics, Color.Empty, placer, renderer.ViewTransform));
                        label.Draw(zone, DrawMode.Standard);
                        label.EndDraw();
                        // This is the same 20..80 x 120..180 pixel area the zone occupies in the
                        // full render.
                        Assert.True(CountDark(bitmap, new Rectangle(20, 120, 60, 60)) > 0);
                    }
            }
        }

        [Fact]
        public void LineLabelDrawnInStandardAndPlacerMaskModesIsShown()
        {
            // Так рисуются виртуальные слои - цели расстановщика: один объект в одном проходе
            // сначала в режиме Standard, затем в PlacerMask (размещение берётся из кэша).
            var table = new System.Data.DataTable();
            table.Columns.Add("NAME", typeof(string));
            var row = table.NewRow();
            row["NAME"] = "Река";
            // The Id is set by hand because no collection assigns one to this object.
            var river = new MapObject(PrimitiveFactory.Polyline(new PointF(20, 100), new PointF(180, 100)), row) { Id = "river" };
            var label = new Renderer_Line_DynamicText { Value = "[NAME]", FontSize = 10, FillColor = Color.Black, FontFamilyName = "DejaVu Sans" };
            var placer = new Placer(200, 200);
            // The placer is cleared before the first draw.
            placer.Clear();
            using (var bitmap = new Bitmap(200, 200))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    label.BeginDraw(new ThematicLayer(), new RenderContext(graphics, Color.Empty, placer, new TrivialViewTransform(200, 200)));
                    label.Draw(river, DrawMode.Standard);
                    label.Draw(river, DrawMode.PlacerMask);
                    label.EndDraw();
                }
                // The line lies on y = 100 from x = 20 to 180. The checked band, rows 60..140,
                // surrounds it.
                Assert.True(CountDark(bitmap, new Rectangle(0, 60, 200, 80)) > 0);
            }
            placer.Dispose();
        }

        [Fact]
        public void GridIsColouredByItsOwnFixedMinMax()
        {
            // Грид из значений 5 со шкалой от 0 до 10, заданной семантикой объекта: середина шкалы
            // чёрный -> белый - серый цвет, а не нижний (чёрный) край шкалы по данным грида.
            var grid = new Cylevo.InterMap.Grids.Grid(new double[,] { { 5, 5 }, { 5, 5 } }, new PointD(0, 0), new PointD(200, 200), 0);
            var zone = new MapObject(PrimitiveFactory.Point(100, 100));
            zone["grid"] = grid;
            // With useMinMaxValue set, the value 5 on a 0..10 scale sits halfway between black and
            // white, about 127 per channel. Hence the accepted range for R is 120..135.
            zone["useMinMaxValue"] = true;
            zone["minValue"] = 0.0;
            zone["maxValue"] = 10.0;
            var renderer = new Renderer_Grid { Colors = new[] { Color.Black, Color.White } };
            using (var bitmap = new Bitmap(200, 200))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // This draw runs with no placer.
                    renderer.BeginDraw(new ThematicLayer(), new RenderContext(graphics, Color.Empty, null, new TrivialViewTransform(200, 200)));
                    renderer.Draw(zone, DrawMode.Standard);
                    renderer.EndDraw();
                }
                Assert.InRange(bitmap.GetPixel(100, 100).R, 120, 135);
            }
        }

        internal static int CountDark(Bitmap bitmap, Rectangle rect)
        {
            // A pixel counts as dark only if it is also nearly opaque. Transparent pixels, whose
            // colour channels may be 0, are not counted.
            return Count(bitmap, rect, c => c.R < 80 && c.G < 80 && c.B < 80 && c.A > 200);
        }

        internal static int Count(Bitmap bitmap, Rectangle rect, System.Func<Color, bool> predicate)
        {
            int count = 0;
            // Right and Bottom are exclusive. The rectangle must lie inside the bitmap, because
            // GetPixel throws for coordinates outside it.
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    if (predicate(bitmap.GetPixel(x, y)))
                        count++;
            return count;
        }
    }
}
