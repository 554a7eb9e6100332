using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using Cylevo.InterMap;

using Cylevo.Sys;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Enums;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Internal;
using Cylevo.InterMap.Resources;

using System.Security.Permissions;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Класс, представляющий производный отрисовщик объекта карты. 
    /// </summary>
    [Serializable]
    public abstract class Renderer : InterMapObject, IDisposable
    {
        /// <summary>
        /// Случайные числа
        /// </summary>
        internal static Random Random = new Random();

        /// <summary>
        /// Настройки поворота.
        /// </summary>
        [Serializable]
        public class RotateSettings : ISerializable, ICloneable
        {
            private string angleValue = "";

            PointF center = new PointF(0, 0);
            float angle = 0;

            private static readonly string OFFSET_X_FIELD = "offsetX";
            private static readonly string OFFSET_Y_FIELD = "offsetY";
            private static readonly string ANGLE_VALUE_FIELD = "angleValue";

            public RotateSettings()
            {

            }

            public RotateSettings(SerializationInfo info, StreamingContext context)
            {
                // The centre is stored as two separate floats, which keeps PointF out of the
                // serialized stream.
                float x = info.GetSingle(OFFSET_X_FIELD), y = info.GetSingle(OFFSET_Y_FIELD);
                center = new PointF(x, y);
                // The angle goes through the setter, so a stored string is parsed again as either
                // a column or a number, and an invalid one makes deserialization throw.
                AngleValue = info.GetString(ANGLE_VALUE_FIELD);

            }

            /// <summary>
            /// Центр поворота
            /// </summary>
            public PointF Center
            {
                get { return center; }
                set { center = value; }
            }

            /// <summary>
            /// Угол поворота в градусах. Равен нулю, если угол задан столбцом данных.
            /// </summary>
            public float Angle
            {
                get
                {
                    // A column-based angle can only be known per object, so this property gives 0
                    // and callers must read DataColumn instead.
                    if (IsDataColumn)
                        return 0;
                    // A freshly constructed instance has an empty angleValue, which counts as no
                    // rotation.
                    if (angleValue == "")
                        return 0;
                    else
                        return angle;
                }
            }

            /// <summary>
            /// Признак того, что угол поворота задан именем столбца данных.
            /// </summary>
            public bool IsDataColumn
            {
                get
                {
                    return Renderer.IsDataColumn(angleValue);
                }
            }

            /// <summary>
            /// Имя столбца данных, задающего угол поворота.
            /// </summary>
            public string DataColumn
            {
                get
                {
                    if (!IsDataColumn)
                    {
                        return "";
                    }

                    return Renderer.GetColumnName(angleValue);
                }
            }

            /// <summary>
            /// Получает или задает значение угла поворота.
            /// </summary>
            /// <remarks>Угол в градусах, положительные значения - поворот по часовой стрелке, отрицательные - против часовой стрелки. 
            /// Также, может содержать имя столбца БД, используемого в качестве источника угла. В этом случае сам угол поворота задается как имя столбца в квадратных скобках (например, [angle]).</remarks>
            public string AngleValue
            {
                get
                {
                    return angleValue;
                }
                internal set
                {
                    // A bracketed column name is stored as it is. The numeric angle field keeps
                    // its old value, but Angle reports 0 while a column is set.
                    if (Renderer.IsDataColumn(value))
                    {
                        angleValue = value;
                        return;
                    }

                    // An empty string is stored as "0" through a recursive call, so angleValue is
                    // never empty after a set.
                    if (value == "")
                    {
                        AngleValue = "0";
                        return;
                    }
                    else
                    {
                        try
                        {
                            // Convert.ToSingle uses the current culture, so the decimal separator
                            // that is accepted depends on the machine. On failure the value and
                            // angle stay unchanged and the exception below is thrown.
                            float val = Convert.ToSingle(value);
                            angleValue = value;
                            angle = val;
                            return;
                        }
                        catch (Exception e)
                        {
                            Trace.TraceWarning(e.Message);
                        }
                    }
                    throw new Exception(value + " - не является допустимым значением угла поворота.");
                }
            }

            #region ISerializable Members

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue(OFFSET_X_FIELD, center.X);
                info.AddValue(OFFSET_Y_FIELD, center.Y);
                info.AddValue(ANGLE_VALUE_FIELD, angleValue);
            }

            #endregion

            #region ICloneable Members

            public RotateSettings Clone()
            {
                // A shallow copy is enough here because the fields are a struct, a float and an
                // immutable string.
                return (RotateSettings)MemberwiseClone();
            }

            object ICloneable.Clone()
            {
                return Clone();
            }

            #endregion
        }

        private const string MATRIX_ELEMENT = "MatrixElement{0}";

        /// <summary>
        /// Левый разделитель для имен столбцов БД.
        /// </summary>
        public const string COLUMN_LEFT_SIGN = "[";

        /// <summary>
        /// Правый разделитель для имен столбцов БД.
        /// </summary>
        public const string COLUMN_RIGHT_SIGN = "]";

        /// <summary>
        /// Минимальный размер отображения графики в пикселях.
        /// </summary>
        protected const float MIN_GRAPHICS_SIZE = 0.5f;

        #region Отрисовка

        private double _BaseScale = 1.0;
        private bool _CanDraw_Standart = true;
        private bool _CanDraw_Highlight = true;
        private bool _CanDraw_PlacerMask = true;
        private bool _CanDraw_Mask = true;
        private bool _CanDraw_MaskSmoothed = true;

        private bool _IsScalable;
        private ThematicLayer _ThematicLayer;
        private Project _Project;

        private int _DrawLockLevel;
        private float _CurrentScale = 1.0f;

        private string _DrawOrderFieldName;
        private Enums.DrawOrder _DrawOrder;

        protected Renderer()
        {
            IsConstructingOrCloning = true;
            this.Name = ObjectNames.STR_Symbol_Name;
            IsConstructingOrCloning = false;
        }

        protected Renderer(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // A failure here is passed to the project manager for handling. Scalable and BaseScale
            // then keep their defaults of false and 1.0.
            try
            {
                _IsScalable = information.GetBoolean("Scalable");
                _BaseScale = information.GetDouble("BaseScale");
            }
            catch (Exception e)
            {
                ProjectManager.OnDeserializationError(this, e);
            }

            // If these fields are missing, no sort field is set and DrawOrder keeps its default
            // value. An unparsable order string is ignored in the same way.
            try
            {
                _DrawOrderFieldName = information.GetString("DrawOrderFieldName");
                Enums.DrawOrder drawOrder;
                if (Enum.TryParse(information.GetString("DrawOrder"), out drawOrder))
                    _DrawOrder = drawOrder;
            }
            catch
            {
                // Свойства введены поздно, для совместимости с предыдущими версиями.
            }
        }
        private RenderContext _RenderContext;
        /// <summary>
        /// Возвращает текущий рисовальный контекст
        /// </summary>
        protected RenderContext RenderContext
        {
            get
            {
                return _RenderContext;
            }
        }

        /// <summary>
        /// Возвращает признак того, допускает ли отрисовщик вложенные вызовы BeginDraw().
        /// </summary>
        protected virtual bool IsReentarable
        {
            get
            {
                return true;
            }
        }

        #region Динамические столбцы

        /// <summary>
        /// Проверяет, задано ли значение как имя динамического столбца в квадратных скобках ("[имяДинамическогоСтолбца]").
        /// </summary>
        /// <param name="value">Проверяемое значение</param>
        /// <returns>true, если значение является именем динамического столбца</returns>
        internal static bool IsDataColumn(string value)
        {
            // The value must not be null, since TrimStart is called on it. Only the outer brackets
            // are checked, so "[a b]" also counts as a column even though GetColumnName will not
            // unwrap it.
            return value.TrimStart() is string result && result.StartsWith(COLUMN_LEFT_SIGN)
                && value.TrimEnd() is string result2 && result2.EndsWith(COLUMN_RIGHT_SIGN);
        }

        /// <summary>
        /// С учетом записи "[имяДинамическогоСтолбца]" возвращает имя динамического столбца, иначе строку без изменения
        /// </summary>
        /// <param name="str">Имя динамического столбца со скобками или без</param>
        /// <returns>Строка, которая всегда является именем динамического столбца</returns>
        public static string GetColumnName(string str)
        {
            // Null passes through as null instead of throwing.
            if (str == null)
            {
                return null;
            }

            // The pattern accepts only a single word of letters, digits or underscores. Trailing
            // spaces inside the brackets stay in the result: "[angle ]" gives "angle ". Anything
            // that does not match, such as "[a b]", is returned only trimmed, brackets included.
            var match = Regex.Match(str, @"^\s*\[\s*(?<ColumnName>\w+\s*)\]\s*$");
            if (match.Success)
            {
                return match.Groups["ColumnName"].Value;
            }
            else
            {
                return str.Trim();
            }

        }

        #endregion

        /// <summary>
        /// Возвращает значение столбца строки данных или null, если столбца нет или значение пустое.
        /// </summary>
        protected static object GetValue(DataRow dataRow, string columnName)
        {
            // A missing column and DBNull both give null, so callers need only one check.
            if (dataRow.Table.Columns.Contains(columnName))
            {
                object value = dataRow[columnName];
                if (value != DBNull.Value)
                    return dataRow[columnName];
                else
                    return null;
            }
            else
                return null;
        }       

        /// <summary>
        /// Элемент буфера отложенной отрисовки: объект карты и режим отрисовки.
        /// Буфер используется, если заданы поле (DrawOrderFieldName) и порядок (DrawOrder) сортировки.
        /// Рендеринг буфера (RenderBufferedMapObjects) вызывается при закрытии рисовальщика (метод EndDraw).
        /// </summary>
        private struct MapObjectRender
        {
            public MapObject MapObject { get; set; }
            public DrawMode DrawMode { get; set; }
        }

        private List<MapObjectRender> _MapObjectBuffer;
        #endregion Отрисовка

        #region Прочие общие методы

        private static bool EqualArrays(byte[] firstArray, byte[] secondArray)
        {
            // Two null arrays are equal, while one null array never equals a non-null one, even an
            // empty one.
            if (firstArray == null && secondArray != null)
                return false;

            if (firstArray != null && secondArray == null)
                return false;

            if (firstArray == null || secondArray == null)
                return true;

            if (firstArray.Length != secondArray.Length)
                return false;

            for (int i = 0; i < firstArray.Length; i++)
                if (firstArray[i] != secondArray[i])
                    return false;

            return true;
        }

        private static Part CreateStarPart(int rayCount, Size size)
        {
            Part part = new Part();
            double a = size.Width / 2.0;
            double b = size.Height / 2.0;
            // The point count ranges from 3 to rayCount + 2, because Random.Next(n) returns a
            // value from 0 to n - 1.
            int count = 3 + Random.Next(rayCount);
            part.Reserve(count);

            for (int i = 0; i < count; i++)
            {
                // Angles go down from 2π, so the points are laid out in the opposite direction to
                // increasing angle.
                double angle = Math.PI * 2 - i * Math.PI * 2 / count;
                // Each radius is random between the half-size and twice the half-size. The star
                // therefore reaches past the requested size, around a centre at (0, 0).
                double radius1 = a + Random.NextDouble() * a;
                double radius2 = b + Random.NextDouble() * b;
                double x = radius1 * Math.Cos(angle);
                double y = radius2 * Math.Sin(angle);

                part.AddPoint((float)x, (float)y);
            }

            return part;
        }

        internal static MapObject CreatePreviewMapObject(int width, int height, bool isBroken, GeometryType geometryType, MapObject sampleMapObject = null)
        {
            Primitive primitive = new Primitive(geometryType, 0);
            Part part;
            int rayCount = 10;
            switch (geometryType)
            {
                case GeometryType.Area:
                    part = null;
                    if (isBroken)
                        part = CreateStarPart(rayCount, new Size(width, height));
                    else
                    {
                        part = new Part();
                        // The margin is 5% of the shorter side. For 100 × 50 it is 2.5 px, giving
                        // corners from (2.5, 2.5) to (96.5, 46.5).
                        float offset = 0.05f * Math.Min(width, height);
                        part.Reserve(4);
                        part.AddPoint(offset, offset);
                        part.AddPoint(offset, height - 1 - offset);
                        part.AddPoint(width - 1 - offset, height - 1 - offset);
                        part.AddPoint(width - 1 - offset, offset);
                    }

                    primitive.AddPart(part);
                    break;
                case GeometryType.Line:
                    part = null;
                    if (isBroken)
                        part = CreateStarPart(rayCount, new Size(width, height));
                    else
                    {
                        part = new Part();
                        // Here the margin is 5% of the width only, and the line runs horizontally
                        // through the vertical middle. For width 100 it goes from x = 5 to x = 95.
                        float offset = 0.05f;
                        part.Reserve(2);
                        part.AddPoint(offset * width, height / 2);
                        part.AddPoint((1 - offset) * width, height / 2);
                    }

                    primitive.AddPart(part);
                    break;
                case GeometryType.Point:
                    // A point preview is a single vertex at the integer centre of the image.
                    part = new Part(width / 2, height / 2);
                    primitive.AddPart(part);
                    break;
            }

            MapObject mapObject = new MapObject(primitive);
            if (sampleMapObject != null)
            {
                // Semantics are copied by field name, so the preview object carries the same
                // attribute values as the sample and column-based settings have data to read.
                for (int i = 0; i < sampleMapObject.Semantics.Count; i++)
                {
                    string key = sampleMapObject.Semantics.FieldNames[i];
                    mapObject.Semantics[key] = sampleMapObject.Semantics[i];
                }
            }

            return mapObject;
        }

        #endregion

        public abstract UserControl UserControl { get; }

        /// <summary>
        /// Определяет, может ли отрисовщик рисовать объекты с заданным типом геометрии.
        /// </summary>
        /// <param name="geometryType">Тип геометрии</param>
        public abstract bool CanDraw(GeometryType geometryType);

        /// <summary>
        /// Рисует объект карты на заданной поверхности.
        /// </summary>
        /// <param name="graphics">Поверхность рисования</param>
        /// <param name="mapObject">Объект карты</param>
        /// <param name="drawMode">Режим отрисовки</param>
        protected abstract void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode);

        public override Project OwnerProject
        {
            get
            {
                // The owning symbol's project takes precedence. The directly assigned project is
                // used only when there is no symbol or the symbol has no project.
                return (Symbol != null) ? (Symbol.OwnerProject ?? _Project) : _Project;
            }
        }

        public Project Project
        {
            get
            {
                return (Symbol != null) ? (Symbol.OwnerProject ?? _Project) : _Project;
            }
            set
            {
                _Project = value;
            }
        }

        public Symbol Symbol
        {
            get
            {
                // A renderer belongs to a symbol either directly or through a Renderers collection
                // whose parent is the symbol. Any other parent means no symbol.
                if (Parent != null)
                {
                    if (Parent is Symbol symbol)
                    {
                        return symbol;
                    }
                    if (Parent is Renderers)
                    {
                        return (Parent as Renderers).Parent as Symbol;

                    }

                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Возвращает или задает масштаб, при котором размер символа будет равен единице.
        /// </summary>
        public double BaseScale
        {
            get
            {
                return _BaseScale;
            }
            internal set
            {
                if (_BaseScale != value)
                {
                    _BaseScale = value;
                    OnPropertyChanged("BaseScale");
                }
            }
        }

        /// <summary>
        /// Возвращает или задает признак того, нужно ли масштабировать символ в зависимости от масштаба отображения карты.
        /// </summary>
        public bool Scalable
        {
            get
            {
                return _IsScalable;
            }
            internal set
            {
                if (_IsScalable != value)
                {
                    _IsScalable = value;
                    OnPropertyChanged("Scalable");
                }
            }
        }

        /// <summary>
        /// Возвращает тематический слой, в котором выполняется текущая отрисовка.
        /// </summary>
        protected ThematicLayer ThematicLayer
        {
            get
            {
                return _ThematicLayer;
            }
        }

        protected float CurrentScale
        {
            get
            {
                return _CurrentScale;
            }
        }

        internal virtual Symbol[] UsedSymbols
        {
            get
            {
                return new Symbol[0];
            }
        }


        /// <summary>
        /// Имя поля объекта, по которому происходит сортировка перед отрисовкой. 
        /// Свойство игнорируется, если сортировка не нужна => DrawOrder равно None
        /// </summary>
        public string DrawOrderFieldName
        {
            get
            {
                return _DrawOrderFieldName;
            }
            internal set
            {
                if (value != _DrawOrderFieldName)
                {
                    _DrawOrderFieldName = value;
                    OnPropertyChanged(true, "DrawOrderFieldName");
                }
            }
        }

        /// <summary>
        /// Порядок сортировки объектов перед отрисовкой. 
        /// Особое значение None - объекты отрисовываются в порядке, в котором они были поставлены в очередь, без сортировки
        /// Свойство игнорируется, если не указано значение свойства "DrawOrderFieldName"
        /// </summary>
        public Enums.DrawOrder DrawOrder
        {
            get
            {
                return _DrawOrder;
            }
            internal set
            {
                if (value != _DrawOrder)
                {
                    _DrawOrder = value;
                    // Listeners are told whether the change matters: a new order has an effect
                    // only when a sort field is set.
                    OnPropertyChanged(!string.IsNullOrEmpty(DrawOrderFieldName), "DrawOrder");
                }
            }
        }

        protected void OnRendererPropertyChanged()
        {
            OnPropertyChanged("OnRendererPropertyChanged");
        }

        protected override Bitmap CreatePreview(Size size)
        {
            GeometryType type = GeometryType.Area;
            // Without a symbol the preview is drawn as an area.
            if (this.Symbol != null) type = this.Symbol.GeometryType;

            return CreatePreview(size, DrawMode.Preview, false, type);
        }
        
        #region SerializationHelpers
        protected void SerializeMatrix(System.Drawing.Drawing2D.Matrix matrix, SerializationInfo info)
        {

            for (int i = 0; i < matrix.Elements.Length; i++)
                info.AddValue(string.Format(MATRIX_ELEMENT, i), matrix.Elements[i]);
        }

        protected System.Drawing.Drawing2D.Matrix DeserializeMatrix(SerializationInfo info)
        {
            System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();

            try
            {
                float[] elements = new float[matrix.Elements.Length];

                // The six elements are read under the same indexed names that SerializeMatrix
                // writes, MatrixElement0 to MatrixElement5.
                for (int i = 0; i < matrix.Elements.Length; i++)
                    elements[i] = info.GetSingle(string.Format(MATRIX_ELEMENT, i));

                // If any element is missing, the identity matrix created above is returned
                // unchanged.
                matrix = new System.Drawing.Drawing2D.Matrix(elements[0], elements[1], elements[2],
                    elements[3], elements[4], elements[5]);
            }
            //при очень "старых" сериализованных растровых символах матрица может не десериализоваться корректно - в этом случае заменяем её единичной.
            catch (SerializationException ex) { ex.Ignore("Не удалось десеарелизовать матрицу"); }

            return matrix;
        }

        /// <summary>
        /// Десериализация настроек поворота. 
        /// </summary>
        /// <param name="rotateField">Имя поля для устаревшего свойства - угол поворота без центра вращения</param>
        /// <returns>Новый экземпляр <see cref="RotateSettings"/></returns>
        protected RotateSettings DeserializeRotateSettings(SerializationInfo information, string rotateSettingsField, string rotateField = null)
        {
            RotateSettings rs = null;
            // The newer combined settings take precedence. The legacy angle field is read only
            // when they are absent, and it never carries a centre, so the centre stays at (0, 0).
            if (!information.TryGetValue(rotateSettingsField, ref rs))
            {
                rs = new RotateSettings();
                if (rotateField != null)
                {
                    // Случай когда есть старое свойство с углом поворота и нет новых настроек поворота.                                                            
                    string angle = null;
                    if (information.TryGetValue(rotateField, ref angle))
                        rs.AngleValue = angle; // класс самостоятельно парсит строку как колонку или число
                }
            }
            return rs;
        }

        #endregion

        #region пересчет примитивов/полигонов
        /// <summary>
        /// Пересчёт примитива из мировых координат в координаты экрана
        /// </summary>
        /// <param name="primitive">Примитив в мировых координатах</param>
        /// <returns>Примитив в координатах экрана</returns>
        protected Primitive PrimitiveToScreen(Primitive primitive)
        {
            return (this.RenderContext.ViewTransform != null) ? this.RenderContext.ViewTransform.WorldToPixel(primitive) : primitive;
        }

        /// <summary>
        /// Пересчёт примитива из координат экрана в мировые координаты
        /// </summary>
        /// <param name="primitive">Примитив в координатах экрана</param>
        /// <returns>Примитив в мировых координатах</returns>
        protected Primitive PrimitiveToWorld(Primitive primitive)
        {
            return (this.RenderContext?.ViewTransform != null) ? this.RenderContext.ViewTransform.PixelToWorld(primitive) : primitive;
        }

        /// <summary>
        /// Пересчёт точки из мировых координат в координаты экрана
        /// </summary>
        /// <param name="point">Точка в мировых координатах</param>
        /// <returns>Точка в координатах экрана</returns>
        protected PointF PointToScreen(PointF point)
        {
            return (this.RenderContext?.ViewTransform != null) ? this.RenderContext.ViewTransform.WorldToPixel(point) : point;
        }

        /// <summary>
        /// Пересчёт точки из координат экрана в мировые координаты
        /// </summary>
        /// <param name="point">Точка в координатах экрана</param>
        /// <returns>Точка в мировых координатах</returns>
        protected PointF PointToWorld(PointF point)
        {
            return (this.RenderContext?.ViewTransform != null) ? this.RenderContext.ViewTransform.PixelToWorld(point) : point;
        }
        #endregion

        /// <summary>
        /// Возвращает цвет для заданного режима отрисовки.
        /// </summary>
        protected Color GetColorForMode(Color standartColor, DrawMode drawMode)
       {
            switch (drawMode)
            {
                case DrawMode.Preview:
                case DrawMode.Web:
                case DrawMode.Standard:
                    return standartColor;
                case DrawMode.Highlight:
                    // Highlight and mask colours come from the current context, so this must be
                    // called between BeginDraw and EndDraw. PlacerMask also needs the thematic
                    // layer, whose PlacerColor is an ARGB integer.
                    return _RenderContext.HighlightColor;
                case DrawMode.PlacerMask:
                    return Color.FromArgb(_ThematicLayer.PlacerColor);
                case DrawMode.Mask:
                case DrawMode.MaskSmoothed:
                    return _RenderContext.MaskColor;
                default:
                    // Any draw mode not listed here is treated as an error.
                    throw new Exception();
            }
        }

        /// <summary>
        /// Подготовка геометрии перед отрисовкой. Выполняет трансформацию без промежуточных полигонов.
        /// </summary>
        /// <param name="mapObject">Объект карты</param>
        /// <param name="renderContext">Контекст</param>
        /// <param name="isClip">Обрезать ли геометрию по области отображения.</param>
        /// <returns></returns>
        protected Primitive PrepareGeometry(MapObject mapObject, RenderContext renderContext, bool isClip = false)
        {
            // Null means "nothing to draw": the object has no geometry, or it lies entirely
            // outside the visible world extent.
            Primitive mapObjectPrimitive = mapObject.Geometry;
            if (mapObjectPrimitive == null)
                return null;

            // Without a view transform the world geometry is returned untransformed, so
            // coordinates are used as pixels.
            if (renderContext?.ViewTransform == null)
                return mapObjectPrimitive;

            ExtentF visibleExtent = (ExtentF)renderContext.ViewTransform.WorldRect;
            if (!mapObjectPrimitive.Extent.IntersectsWith(visibleExtent))
            {
                return null;
            }
            // преобразование
            Primitive pixelPrimitive = renderContext.ViewTransform.WorldToPixel(mapObjectPrimitive);

            if (!isClip)
            {
                return pixelPrimitive;
            }

            ExtentF clipExtent = (ExtentF)renderContext.ViewTransform.ViewRect;
            //расширяем клип-область в 1.5 раза - что бы стиль не очень сильно "скакал" при сдвиге/зуме и не было пунктирной линии там, где вне области отображения.
            clipExtent = ExtentF.Scale(clipExtent, 1.5f);

            // Geometry already inside the enlarged view skips the costly intersection.
            if (pixelPrimitive.Extent.IsInside(clipExtent))
            {
                return pixelPrimitive;
            }
            else
            {
                try
                {

                    pixelPrimitive = PrimitiveOp.Intersection(pixelPrimitive, PrimitiveFactory.Rectangle(clipExtent, GeometryType.Area));
                    // An empty intersection is reported as null, the same as for an object that is
                    // off screen.
                    if (pixelPrimitive == null || pixelPrimitive.IsEmpty)
                    {
                        return null;
                    }
                    else
                    {
                        return pixelPrimitive;
                    }
                }
                catch (Exception ex)
                {
                    // If the intersection fails, the unclipped pixel geometry is drawn instead of
                    // nothing.
                    Trace.TraceWarning(ex.Message);
                    // Если топология побилась - НЕ клипаем
                    return pixelPrimitive;
                }
            }
        }

        internal override InterMapObject[] GetChildren()
        {
            return new InterMapObject[0];
        }

        #region ISerializable Members
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Scalable", _IsScalable);
            info.AddValue("BaseScale", _BaseScale);
            // The order is saved as its name, which the deserialization constructor parses back
            // with Enum.TryParse.
            info.AddValue("DrawOrderFieldName", _DrawOrderFieldName);
            info.AddValue("DrawOrder", this._DrawOrder.ToString());
        }

        #endregion

        #region Отрисовка

        /// <summary>
        /// Начинает рисование.
        /// </summary>
        /// <param name="thematicLayer">Объект тематического слоя, в котором рисуем</param>
        /// <param name="renderContext">Контекст для отрисовки отрисовываемых объектов</param>
        public virtual void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            // Проверяем, что не вызывали BeginDraw дважды для одного класса.
            int lockLevel = Interlocked.Increment(ref _DrawLockLevel);
            // A rejected nested call undoes its own increment before throwing, so the counter
            // still matches the calls that were accepted.
            if (lockLevel > 1 && !IsReentarable)
            {
                Interlocked.Decrement(ref _DrawLockLevel);
                throw new InvalidOperationException("Метод BeginDraw() был вызван повторно без EndDraw() для нереентерабельного отрисовщика.");
            }

            // Инициализируем внутреннюю память.
            if (lockLevel == 1)
            {
                _ThematicLayer = thematicLayer;
                _RenderContext = renderContext;
                // Если в настройках указана сортировка - объекты копятся в буфере
                if (!string.IsNullOrEmpty(DrawOrderFieldName) && DrawOrder != DrawOrder.Unordered)
                {
                    _MapObjectBuffer = new List<MapObjectRender>();
                }
            }
            // Иначе, проверяем, что во вложенных вызовах передаются те же аргументы.
            else
            {
                if (_ThematicLayer != thematicLayer)
                {
                    throw new InvalidOperationException("При повторном вызове метода BeginDraw() был передан thematicLayer, отличный от переданного в прошлом вызове");
                }
                if (_RenderContext != renderContext)
                {
                    throw new InvalidOperationException("При повторном вызове метода BeginDraw() был передан renderContext, отличный от переданного в прошлом вызове");
                }
            }

            // Вычисляем коэффициент масштабирования.
            if (_IsScalable && _RenderContext.ViewTransform != null)
            {
                double baseScale = _BaseScale;
                double curScale = this.RenderContext.ViewTransform.Scale;
                _CurrentScale = (float)(baseScale / curScale);
            }
            else
            {
                _CurrentScale = 1;
            }
        }

        /// <summary>
        /// Рисует на базе <see cref="System.Drawing.Graphics"/>.
        /// </summary>
        /// <param name="mapObject">Объект карты</param>
        /// <param name="drawMode">Режим отрисовки</param>
        public void Draw(MapObject mapObject, DrawMode drawMode)
        {
            // Draw is valid only between BeginDraw and EndDraw, because RenderContext is set only
            // there.
            if (_DrawLockLevel == 0)
                throw new InvalidOperationException("Не был вызван метод BeginDraw()");

            if (!CanDraw(drawMode))
                return;

            // With sorting configured, objects are only queued here and actually drawn in EndDraw.
            // Any graphics state the caller changes in between does not apply to them.
            if (_MapObjectBuffer != null)
            {
                // Объект копим в буфер
                _MapObjectBuffer.Add(new MapObjectRender() { MapObject = mapObject, DrawMode = drawMode });
                return;
            }
            Graphics g = this.RenderContext.LockGraphics(drawMode);
            try
            {
                // Если выбран режим, важный для отрисовки привязок / маски, сглаживание делать нельзя!
                if ((drawMode == DrawMode.PlacerMask || drawMode == DrawMode.Mask))
                {
                    if (g.SmoothingMode != SmoothingMode.None)
                        throw new Exception("При отрисовке в данном режиме параметр graphics.SmoothingMode должен быть равен SmoothingMode.None");

                    if (g.InterpolationMode != InterpolationMode.NearestNeighbor)
                        throw new Exception("При отрисовке в данном режиме параметр graphics.InterpolationMode должен быть равен InterpolationMode.NearestNeighbor");
                }
                this.DrawObject(g, mapObject, drawMode);
            }
            finally
            {
                // The graphics object is returned in finally, so an exception in DrawObject does
                // not leave it locked.
                this.RenderContext.UnlockGraphics(g, drawMode);
            }
        }

        /// <summary>
        /// Заканчивает рисование.
        /// </summary>
        /// <remarks>Этот метод должен вызываться после метода <see cref="BeginDraw"/> и в том же самом порядке. То есть каждый новый метод BeginDraw() должен быть закрыт методом EndDraw(). В противном случае возникнет ошибка.</remarks>
        public virtual void EndDraw()
        {
            // The counter is decremented first. Only the call that brings it to 0 renders the
            // buffer and releases the context.
            int num = Interlocked.Decrement(ref _DrawLockLevel);
            // An unmatched EndDraw pushes the counter below zero. It is reset to 0 so that later
            // BeginDraw calls start from a clean state.
            if (num < 0)
            {
                _DrawLockLevel = 0;
                throw new InvalidOperationException("Метод EndDraw() был вызван без метода BeginDraw()");
            }
            if (num == 0)
            {
                try
                {
                    if (_MapObjectBuffer != null)
                    {
                        RenderBufferedMapObjects();
                    }
                }
                finally
                {
                    _RenderContext = null;
                    _ThematicLayer = null;
                }
            }
        }

        /// <summary>
        /// Создает изображение заданного размера с отрисованным объектом карты.
        /// </summary>
        /// <param name="width">Ширина изображения</param>
        /// <param name="height">Высота изображения</param>
        /// <param name="drawMode">Режим отрисовки</param>
        /// <param name="mapObject">Object to draw.</param>
        /// <param name="thematicLayer">Тематический слой</param>
        /// <param name="placer">Объект, управляющий глобальной привязкой.</param>
        /// <param name="viewTransform">Преобразование координат отображения</param>
        /// <returns>Растровое изображение</returns>
        public virtual Bitmap CreatePreview(int width, int height, DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer, IPlacer placer, IViewTransform viewTransform)
        {
            Bitmap bitmapToDrawIn = new Bitmap(width, height);

            // Subclasses can fill in the preview object's data before it is drawn.
            SpecifyPreviewMapObjectRow(mapObject, bitmapToDrawIn.Size, drawMode);

            using (Graphics graphics = Graphics.FromImage(bitmapToDrawIn))
            {
                try
                {
                    RenderContext renderContext = new RenderContext(graphics, Color.Gray, placer, viewTransform);
                    this.BeginDraw(thematicLayer, renderContext);

                    // Стандартный режим отрисовывается как предпросмотр
                    if (drawMode == DrawMode.Standard)
                    {
                        GraphicsHelper.TuneGraphics(graphics, DrawMode.Preview);
                        this.Draw(mapObject, DrawMode.Preview);
                    }
                    else
                    {
                        GraphicsHelper.TuneGraphics(graphics, drawMode);
                        this.Draw(mapObject, drawMode);
                    }
                }
                finally
                {
                    // EndDraw runs in finally so that the nesting counter stays balanced when
                    // drawing throws. The counter belongs to this renderer, not to the temporary
                    // context.
                    this.EndDraw();
                }
            }

            return bitmapToDrawIn;
        }

        /// <summary>
        /// Создает изображение предпросмотра символа заданного размера.
        /// </summary>
        /// <param name="imageSize">Размер создаваемого изображения в пикселях.</param>
        /// <param name="drawMode">Режим отрисовки.</param>
        /// <param name="broken">true - для предпросмотра используется ломаная (звездообразная) геометрия.</param>
        /// <param name="geometryType">The geometry type.</param>
        /// <returns>Созданное изображение.</returns>
        public Bitmap CreatePreview(Size imageSize, DrawMode drawMode, bool broken, GeometryType geometryType)
        {
            var width = imageSize.Width;
            var height = imageSize.Height;

            Bitmap tbImage;
            // The previous SecurityOff value is saved and restored in finally, so previews never
            // leave the flag changed, even on error.
            bool saveSecurityOff = SecurityManager.SecurityOff;
            try
            {
                SecurityManager.SecurityOff = true;

                Placer placer = new Placer(width, height);
                ThematicLayer thematicLayer = new ThematicLayer();
                MapObject sampleMapObject = CreatePreviewMapObject(width, height, broken, geometryType);

                tbImage = new Bitmap(width, height);
                // A disabled renderer returns a blank, transparent bitmap of the requested size
                // rather than null.
                if (Enabled)
                {
                    TrivialViewTransform viewTransform = new TrivialViewTransform(width, height);
                    using (Graphics graphics = Graphics.FromImage(tbImage))
                    {
                        using (Bitmap layerImage = CreatePreview(width, height, drawMode, sampleMapObject, thematicLayer, placer, viewTransform))
                        {
                            // Накладываем изображение слоя на изображение карты
                            graphics.DrawImage(layerImage, 0, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                tbImage = new Bitmap(width, height);
                using (Graphics graphics = Graphics.FromImage(tbImage))
                {
                    using (Bitmap error = SystemIcons.Error.ToBitmap())
                    {
                        graphics.DrawImage(error, (width - error.Width) / 2, (height - error.Height) / 2);
                    }
                }
            }
            finally
            {
                SecurityManager.SecurityOff = saveSecurityOff;
            }

            return tbImage;
        }

        /// <summary>
        /// Определяет, разрешена ли отрисовка в заданном режиме.
        /// </summary>
        public bool CanDraw(DrawMode drawMode)
        {
            switch (drawMode)
            {
                case DrawMode.Standard:
                case DrawMode.Preview:
                case DrawMode.Web:
                    // Standard, Preview and Web share one flag, so disabling Standard also
                    // disables previews and web output.
                    return _CanDraw_Standart;
                case DrawMode.Highlight:
                    return _CanDraw_Highlight;
                case DrawMode.PlacerMask:
                    return _CanDraw_PlacerMask;
                case DrawMode.Mask:
                    return _CanDraw_Mask;
                case DrawMode.MaskSmoothed:
                    return _CanDraw_MaskSmoothed;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Разрешает или запрещает отрисовку в заданном режиме.
        /// </summary>
        public void SetCanDraw(DrawMode drawMode, bool value)
        {
            // Only Standard sets the shared flag. Passing Preview, Web or an unknown mode changes
            // nothing.
            switch (drawMode)
            {
                case DrawMode.Standard:
                    _CanDraw_Standart = value;
                    break;
                case DrawMode.Highlight:
                    _CanDraw_Highlight = value;
                    break;
                case DrawMode.PlacerMask:
                    _CanDraw_PlacerMask = value;
                    break;
                case DrawMode.Mask:
                    _CanDraw_Mask = value;
                    break;
                case DrawMode.MaskSmoothed:
                    _CanDraw_MaskSmoothed = value;
                    break;
            }
        }

        public virtual void SpecifyPreviewMapObjectRow(MapObject previewMapObject, Size size, DrawMode drawMode = DrawMode.Preview)
        {
        }

        public virtual RectangleF GetBounds(MapObject mapObject)
        {
            return RectangleF.Empty;
        }

        #region protected внутренние методы
        /// <summary>
        /// Этот метод вызывается во время закрытия отрисовщика, если объекты копились в буфере.
        /// </summary>
        protected void RenderBufferedMapObjects()
        {
            // The buffer is copied and the field cleared before drawing. Any Draw call made during
            // rendering then draws directly instead of adding to a list that is being enumerated,
            // and a second call finds nothing to render.
            var buffer = _MapObjectBuffer?.ToArray();
            _MapObjectBuffer = null;
            if (buffer == null || buffer.Length == 0)
            {
                return;
            }

            // Режимы отрисовки, встречающиеся в буфере
            IEnumerable<DrawMode> DrawModes = buffer.Select(render => render.DrawMode).Distinct();

            //DrawOrder: если задано имя динамического поля, то получаем имя поля; иначе имя поля не меняется.
            string drawOrderFieldName;
            // This pattern is not anchored, unlike the one in GetColumnName. The first bracketed
            // word anywhere in the name is used, so "a[b]c" sorts by "b"; a name without brackets
            // is used as it stands.
            Match match = Regex.Match(DrawOrderFieldName, @"\[\s*(?<FieldName>\w+)\s*\]");
            if (match.Success)
                drawOrderFieldName = match.Groups["FieldName"].Value;
            else
                drawOrderFieldName = DrawOrderFieldName;

            // A missing field gives a null key rather than an exception, so objects without the
            // field still get drawn.
            var drawOrder = buffer.Select(render => render.MapObject.Semantics.TryGetValue(drawOrderFieldName)).ToArray();
            // Array.Sort(keys, items) reorders the buffer in step with the field values. The
            // default comparer puts null values (objects without the field) first, so after the
            // reverse for Descending they come last. Equal values may change their relative order
            // because the sort is not stable.
            Array.Sort(drawOrder, buffer); //вместе с "drawOrder" сортируется и "buffer"
            if (this._DrawOrder == DrawOrder.Descending)
            {
                // Reversing the ascending result gives the descending order. This only holds
                // because the buffer was sorted just above by the same keys.
                Array.Reverse(buffer);//будет сортировка по убыванию
            }

            // Each draw mode takes the graphics lock once and draws its objects in sorted order.
            // Modes follow the order in which they first appear in the buffer, so all objects of
            // one mode are drawn before any of the next.
            foreach (DrawMode mode in DrawModes)
            {
                Graphics g = this.RenderContext.LockGraphics(mode);
                try
                {
                    // Если выбран режим, важный для отрисовки привязок / маски, сглаживание делать нельзя!
                    if ((mode == DrawMode.PlacerMask || mode == DrawMode.Mask))
                    {
                        if (g.SmoothingMode != SmoothingMode.None)
                            throw new Exception("При отрисовке в данном режиме параметр graphics.SmoothingMode должен быть равен SmoothingMode.None");
                        if (g.InterpolationMode != InterpolationMode.NearestNeighbor)
                            throw new Exception("При отрисовке в данном режиме параметр graphics.InterpolationMode должен быть равен InterpolationMode.NearestNeighbor");
                    }

                    foreach (MapObjectRender render in buffer)
                    {
                        if (render.DrawMode == mode)
                        {
                            DrawObject(g, render.MapObject, mode);
                        }
                    }
                }
                finally
                {
                    this.RenderContext.UnlockGraphics(g, mode);
                }
            }
        }

        /// <summary>
        /// Копирует свойства из другого объекта.
        /// </summary>
        /// <param name="sourceInterMapObject">Объект-источник</param>
        protected override void CopyPropertiesFrom(InterMapObject sourceInterMapObject)
        {
            base.CopyPropertiesFrom(sourceInterMapObject);

            if (sourceInterMapObject is Renderer sourceRenderer)
            {
                // Only settings are copied. Drawing state such as the lock level, context and
                // buffer stays with this instance.
                _BaseScale = sourceRenderer._BaseScale;
                _IsScalable = sourceRenderer._IsScalable;
                _DrawOrderFieldName = sourceRenderer._DrawOrderFieldName;
                _DrawOrder = sourceRenderer._DrawOrder;
            }
        }

        internal void CopyPropertiesFrom(Renderer sourceRenderer)
        {
            CopyPropertiesFrom((InterMapObject)sourceRenderer);
        }

        #endregion

        public virtual void Dispose()
        {
        }
        #endregion
    }

    /// <summary>
    /// Представляет собой масштаб генерализации объекта карты.
    /// </summary>
    /// <remarks>Генерализация — выделение существенных свойств, связей, отношений объекта. Любой объект может выступать в нескольких масштабах. В процессе упрощения (генерализация) объекта карты сокращается детализация объекта, происходит усреднение особенностей объекта на фоне соседних объектов. </remarks>
    [Serializable]
    public sealed class Scale : InterMapObject
    {
        public const int MIN_SCALE = 10;

        public const int MAX_SCALE = 1000000000;

        public static string ValueToString(float value)
        {
            // Rounds to whole units and groups digits by three with spaces, trimming the padding.
            // For example, 25000 becomes "25 000".
            return Math.Round(value).ToString("### ### ### ### ###").Trim();
        }

        private float scale = MIN_SCALE;

        public Scale()
        {
            IsConstructingOrCloning = true;
            this.Name = ObjectNames.STR_Scale_Name;
            IsConstructingOrCloning = false;
        }

        private Scale(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            try
            {
                scale = information.GetSingle("Scale");
            }
            catch (Exception e)
            {
                ProjectManager.OnDeserializationError(this, e);
            }
        }

        public override Project OwnerProject
        {
            get
            {
                // A scale has a project only through its map, either directly or through a Scales
                // collection.
                return this.Map != null ? this.Map.OwnerProject : null; 
            }
        }

        /// <summary>
        /// Возвращает или задает значение масштаба.
        /// </summary>
        public float Value
        {
            get
            {
                return scale;
            }
            internal set
            {
                // The name follows the value, so a scale appears in lists under its number.
                if (scale != value)
                {
                    scale = value;
                    OnPropertyChanged("Value");
                    Name = ValueToString(value);
                }
            }
        }

        /// <summary>
        /// Возвращает карту, которой он принадлежит. 
        /// </summary>
        public Map Map
        {
            get
            {
                if (Parent != null)
                {
                    if (Parent is Map)
                    {
                        return Parent as Map;
                    }
                    else if (Parent is Scales)
                    {
                        return (Parent as Scales).Parent as Map;

                    }
                    else
                    {
                        return null;

                    }

                }

                return null;

            }
        }

        internal override InterMapObject[] GetChildren()
        {
            return new InterMapObject[0];
        }

        protected override Bitmap CreatePreview(Size size)
        {
            throw new NotSupportedException();
        }

        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);
            // The source must be a Scale; any other type fails when its value is read.
            Scale sourceScale = source as Scale;
            this.scale = sourceScale.scale;
        }

        #region ISerializable Members
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Scale", this.scale);
        }

        #endregion

        public override string ToString()
        {
            // Shown as a ratio, for example "1 : 25 000".
            return string.Format("1 : {0}", ValueToString(this.scale));
        }
    }

    /// <summary>
    /// Сравнивает масштабы по значению.
    /// </summary>
    public class ScaleComparer : IComparer<Scale>
    {
        #region IComparer Members

        int IComparer<Scale>.Compare(Scale x, Scale y)
        {
            // Orders scales from small to large values. Neither argument may be null.
            if (x.Value > y.Value)
                return 1;
            else if (x.Value < y.Value)
                return -1;
            else
                return 0;
        }
        #endregion
    }
}
