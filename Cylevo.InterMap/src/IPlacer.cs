using System.Drawing;
using System.Drawing.Drawing2D;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Расстановщик подписей: растровая маска занятых мест, в которой подписи размещаются
    /// без наложения на объекты слоёв, указанных маской цветов.
    /// </summary>
    public interface IPlacer
    {
        /// <summary>Кэш размещений текущей компоновки.</summary>
        DynamicPlacing.PlacerCache PlacerCache { get; }

        /// <summary>Размер маски в пикселах.</summary>
        Size Size { get; }

        /// <summary>Захватывает графический объект маски для рисования.</summary>
        Graphics LockGraphics();

        /// <summary>Освобождает графический объект маски.</summary>
        void UnlockGraphics(Graphics lockedGraphics);

        /// <summary>Размещает подпись точечного объекта.</summary>
        bool PlacePointLabel(bool[] maskArray, int placeColor, PointF point, Size size, int recSize, out Matrix labelMatrix);

        /// <summary>Размещает подпись линейного объекта побуквенно.</summary>
        bool PlacePolylineLabel(bool[] maskArray, int placeColor, Part part, RectangleF[] letterExtents, float distance,
            float radius, float minCheckDistance, PolylineLabelDirection direction, Matrix[] letterMatrices);

        /// <summary>Размещает символ вдоль линейного объекта.</summary>
        bool PlacePolylineSymbol(bool[] maskArray, int placeColor, Part part, RectangleF symbolBounds, float distance,
            float step, PolylineLabelDirection direction, PolylineLabelAlignment alignment, out Matrix symbolMatrix);

        /// <summary>Размещает подпись полигонального объекта.</summary>
        PolygonLabelType PlacePolygonLabel(bool[] maskArray, int placeColor, Primitive primitive, Size size_First,
            Size size_Second, int iOnEdgeDistance, bool isPlaceOnEdge, bool isPlaceOnCenter, out Matrix labelMatrix);
    }
}
