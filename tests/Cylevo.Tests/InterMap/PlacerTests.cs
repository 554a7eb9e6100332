using System.Drawing;
using System.Drawing.Drawing2D;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class PlacerTests
    {
        // Цвет слоя с номером 1 в маске расстановщика: младшие 16 бит - индекс в маске цветов.
        private static readonly Color BusyColor = Color.FromArgb(ThematicMap.START_COLOR + 1);

        private static Placer CreatePlacerWithBusyRectangle(Rectangle busy, out bool[] maskArray)
        {
            var placer = new Placer(100, 100);
            placer.Clear();
            Graphics graphics = placer.LockGraphics();
            using (var brush = new SolidBrush(BusyColor))
                graphics.FillRectangle(brush, busy);
            placer.UnlockGraphics(graphics);
            maskArray = new bool[0x10000];
            maskArray[1] = true;
            return placer;
        }

        [Fact]
        public void CenterLabelMovesToNearestFreePlace()
        {
            // Занят квадрат 40..59; подпись 10x10 с центром в (50, 50) занимает 45..54 - место занято.
            // Ближайшие свободные положения левого верхнего угла: (45, 30), (30, 45), (60, 45),
            // (45, 60), все на расстоянии 15. Поиск идёт сверху вниз и берёт только строго
            // меньшее расстояние, поэтому выбирается (45, 30): центр подписи (50, 35).
            Placer placer = CreatePlacerWithBusyRectangle(new Rectangle(40, 40, 20, 20), out bool[] maskArray);
            var labelRect = new Rectangle(-5, -5, 10, 10);

            Assert.True(placer.PlacePointCenterLabel(maskArray, ThematicMap.START_COLOR + 2, new PointF(50, 50), labelRect, 20, out Matrix matrix));
            Assert.Equal(new PointF(50, 35), new PointF(matrix.OffsetX, matrix.OffsetY));

            // Без допустимого смещения подпись не размещается.
            Assert.False(placer.PlacePointCenterLabel(maskArray, ThematicMap.START_COLOR + 2, new PointF(50, 50), labelRect, 0, out matrix));
            placer.Dispose();
        }

        [Fact]
        public void PolygonLabelIsPlacedInsidePolygonOutsideBusyArea()
        {
            // Полигон 10..90, занята его середина 30..70: подпись 20x10 ложится внутрь полигона,
            // не задевая занятую область.
            Placer placer = CreatePlacerWithBusyRectangle(new Rectangle(30, 30, 40, 40), out bool[] maskArray);
            Primitive polygon = PrimitiveFactory.Polygon(new PointF(10, 10), new PointF(10, 90), new PointF(90, 90), new PointF(90, 10));
            var size = new Size(20, 10);

            PolygonLabelType result = placer.PlacePolygonLabel(maskArray, ThematicMap.START_COLOR + 2, polygon, size, size, 0, false, false, out Matrix matrix);

            Assert.Equal(PolygonLabelType.FirstInside, result);
            var label = new RectangleF(matrix.OffsetX, matrix.OffsetY, size.Width, size.Height);
            Assert.True(new RectangleF(10, 10, 80, 80).Contains(label), label.ToString());
            Assert.False(new RectangleF(30, 30, 40, 40).IntersectsWith(label), label.ToString());
            placer.Dispose();
        }

        [Fact]
        public void CenterOfLargePolygonIsInItsMiddle()
        {
            // Многоугольник 10..1990 x 10..1190 - размером с экран Full HD: строки 10..1189 от 10
            // до 1990, центр (1000, 599).
            var scanLines = new ScanLines(2000, 1200, 0);
            scanLines.AddPolygon(new[] { new PointF(10, 10), new PointF(10, 1190), new PointF(1990, 1190), new PointF(1990, 10) });
            scanLines.MakeScanLines();

            Assert.Equal(new Point(1000, 599), scanLines.CalcCenter());
        }
    }
}
