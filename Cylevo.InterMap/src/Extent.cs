/*
 * Holds a rectangular territory boundary (XMin, YMin, XMax, YMax) and its coordinate system, with
 * each read and change of these values checked through SecurityManager against this object.
 * Getters check Read on every call; setters check Edit only when the value actually differs, then
 * store it and raise a property-changed notification. Width, Height, ToExtent and ToString all
 * read through those getters, so each of them triggers read checks too. Serialization writes the
 * four floats plus a projection code, where -1 stands for no coordinate system, and the
 * deserialization constructor reverses this through CoordinateSystem.FromCode.
 */
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Класс границ территории контроля.
    /// </summary>
    [Serializable]
    public sealed class Extent :
        ProtectedObject
    {
        #region + Поля и свойства:

        #region Map : Map - карта, которой принадлежит данный объект.
        /// <summary>
        /// Возвращает карту, которой принадлежит данный объект.
        /// </summary>
        public Map Map
        {
            get
            {
                // The parent can be either a Map itself or an Extents collection whose own Parent
                // is the Map; any other parent, or an Extents not attached to a Map, yields null.
                return Parent == null ? null :
                    (Parent as Map ??
                    (Parent as Extents)?.Parent as Map);
            }
        }
        #endregion
        #region OwnerProject : MapApplication - коллекция, которой принадлежит объект.
        /// <summary>
        /// Возвращает коллекцию, которой принадлежит объект.
        /// </summary>
        public override Project OwnerProject
        {
            get
            {
                // Null whenever the extent is not attached to a map, so the owning project is
                // found only through the map.
                return Map?.OwnerProject;
            }
        }
        #endregion
        #region XMin : float - задает или задает координату левого угла.
        /// <summary>
        /// Возвращает или задает координату левого угла.
        /// </summary>
        public float XMin
        {
            get
            {
                // The check runs on every read, so Width costs two checks (XMax and XMin) and
                // ToString costs eight: four for the corners and two each for Width and Height.
                SecurityManager.Demand(this, ActionType.Read);
                return xMin;
            }
            internal set
            {
                // Assigning the value already stored skips both the Edit check and the
                // notification.
                if (xMin != value)
                {
                    // Проверка на права.
                    SecurityManager.Demand(this, ActionType.Edit);
                    // Сохранение координаты.
                    xMin = value;
                    // Raised only after the new value is stored, so listeners reading XMin see the
                    // updated coordinate.
                    OnPropertyChanged("XMin");
                }
            }
        }
        /// <summary>
        /// Nothing here keeps XMin at or below XMax, so Width can come out negative; for example,
        /// XMin 10 and XMax 4 give -6.
        /// </summary>
        float xMin;
        #endregion
        #region YMin : float - задает или задает координату верхнего угла.
        /// <summary>
        /// Возвращает или задает координату верхнего угла.
        /// </summary>
        public float YMin
        {
            get
            {
                // Same read check as XMin.
                SecurityManager.Demand(this, ActionType.Read);
                return yMin;
            }
            internal set
            {
                // An unchanged value is ignored, with no check and no event.
                if (yMin != value)
                {
                    // Проверка уровня доступа.
                    SecurityManager.Demand(this, ActionType.Edit);
                    // Сохранение координаты.
                    yMin = value;
                    OnPropertyChanged("YMin");
                }
            }
        }
        /// <summary>
        /// Height is derived from this field and yMax, so it can be negative if yMin is the larger
        /// value.
        /// </summary>
        float yMin;
        #endregion
        #region XMax : float - задает или задает координату правого угла.
        /// <summary>
        /// Возвращает или задает координату правого угла.
        /// </summary>
        public float XMax
        {
            get
            {
                // Same read check as the other corners.
                SecurityManager.Demand(this, ActionType.Read);
                return xMax;
            }
            internal set
            {
                // An unchanged value is ignored, with no check and no event.
                if (xMax != value)
                {
                    // Проверка на права.
                    SecurityManager.Demand(this, ActionType.Edit);
                    // Сохранение координаты.
                    xMax = value;
                    OnPropertyChanged("XMax");
                }
            }
        }
        float xMax;
        #endregion
        #region YMax : float - задает или задает координату нижнего угла.
        /// <summary>
        /// Возвращает или задает координату нижнего угла.
        /// </summary>
        public float YMax
        {
            get
            {
                // Same read check as the other corners.
                SecurityManager.Demand(this, ActionType.Read);
                return yMax;
            }
            internal set
            {
                // An unchanged value is ignored, with no check and no event.
                if (yMax != value)
                {
                    // Проверка на права.
                    SecurityManager.Demand(this, ActionType.Edit);
                    // Сохранение координаты.
                    yMax = value;
                    OnPropertyChanged("YMax");
                }
            }
        }
        float yMax;
        #endregion
        #region Width : float - ширина объекта.
        /// <summary>
        /// Возвращает ширину объекта.
        /// </summary>
        public float Width { get { return XMax - XMin; } }
        #endregion
        #region Height : float - высота объекта.
        /// <summary>
        /// Возвращает высоту объекта.
        /// </summary>
        public float Height { get { return YMax - YMin; } }
        #endregion
        #region CoordSystem : SpatialObject - задает или возвращает проекцию территории контроля.
        /// <summary>
        /// Возвращает или задает проекцию территории контроля.
        /// </summary>
        public SpatialObject CoordSystem
        {
            get
            {
                // Guarded like the coordinates, so ToExtent also performs a read check here.
                SecurityManager.Demand(this, ActionType.Read);
                return coordSystem;
            }
            internal set
            {
                // The check and the notification run only when a different coordinate system is
                // assigned.
                if (coordSystem != value)
                {
                    // Проверка на права.
                    SecurityManager.Demand(this, ActionType.Edit);
                    // Сохранение проекции.
                    coordSystem = value;
                    OnPropertyChanged("CoordSystem");
                }
            }
        }
        /// <summary>
        /// New instances start from the default spatial object. Field initializers also run before
        /// the deserialization constructor body, so this default stays if reading fails before the
        /// projection is restored.
        /// </summary>
        SpatialObject coordSystem = SpatialObject.DefaultSpatialObject;
        #endregion
        #endregion

        #region + Конструкторы:

        #region .ctor() : ctor - конструктор по умолчанию.
        /// <summary>
        /// Инициализирует новый экземлпяр класса Extent по умолчанию.
        /// </summary>
        public Extent()
        {
            // The Name assignment happens while the flag is raised; the flag is cleared right
            // after, once the default name is in place.
            IsConstructingOrCloning = true;
            Name = ObjectNames.STR_Extent_Name;
            IsConstructingOrCloning = false;
        }
        #endregion
        #region .ctor() : ctor - конструктор для десериализации объекта.
        /// <summary>
        /// Конструктор для десериализации объекта.
        /// </summary>
        /// <param name="information">Информация, необходимая для сериализации объекта.</param>
        /// <param name="context">Контекст сериализации.</param>
        private Extent(SerializationInfo information, StreamingContext context) :
            base(information, context)
        {
            // Any failure while reading is passed to ProjectManager.OnDeserializationError instead
            // of propagating. Fields read before the failure keep their values, and the rest stay
            // at their defaults.
            try
            {
                // Получение информации об объекте.
                xMin = information.GetSingle("XMin");
                // These keys must match the names written in GetObjectData exactly.
                yMin = information.GetSingle("YMin");
                xMax = information.GetSingle("XMax");
                yMax = information.GetSingle("YMax");
                // Получение проекции.
                int projectionCode = information.GetInt32("ProjectionCode");
                // Если проекции нет.
                if (projectionCode == -1)
                    coordSystem = null;
                else
                    coordSystem = CoordinateSystem.FromCode(projectionCode);
            }
            catch(Exception ex)
            {
                // Reports the failing object together with the exception, so the error handling
                // stays in one place.
                ProjectManager.OnDeserializationError(this, ex);
            }
        }
        #endregion
        #endregion

        #region + Методы:

        #region FloatToString(float) : string - приобразует число с плавающей точкой в строковое представление.
        /// <summary>
        /// Преобразует число с плавающей точкой в строковое представление.
        /// </summary>
        /// <param name="value">Значение, которое требуется преобразовать в строку.</param>
        string FloatToString(float value)
		{
            // В формате 000 000 000 000
            return value.ToString("### ### ### ##0").Trim();
		}
        #endregion
        #region CreatePreview(Size) : Bitmap - создает иконку объекта.
        /// <summary>
        /// Создает иконку объекта.
        /// </summary>
        /// <param name="size">Размер требуемой иконки.</param>
        protected override Bitmap CreatePreview(Size size)
        {
            // Extents have no icon; callers get NotSupportedException.
            throw new NotSupportedException();
        }
        #endregion
        #region GetChildren() : InterMapObject[] - возвращает дочерние объекты.
        /// <summary>
        /// Возвращает дочерние объекты.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            // An extent owns no child objects, so an empty array is returned rather than null.
            return new InterMapObject[] { };
        }
        #endregion
        #region CreateClone() : InterMapObject - создает копию объекта.
        /// <summary>
        /// Создает копию объекта.
        /// </summary>
        public override InterMapObject CreateClone()
        {
            // Cloning is not supported for extents.
            throw new NotSupportedException();
        }
        #endregion
        #region GetObjectData(SerializationInfo, StreamingContext) : void - вызывается при сериализации объекта.
        /// <summary>
        /// Вызывается при сериализации объекта.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Базовый метод.
            base.GetObjectData(info, context);
            // Координты видимой территории.
            info.AddValue("XMin", xMin);
            // Raw fields are written here, so serialization bypasses the read checks that the
            // public getters perform.
            info.AddValue("YMin", yMin);
            info.AddValue("XMax", xMax);
            info.AddValue("YMax", yMax);
            // Проекция видимой территории.
            int projectionCode = 
                coordSystem == null ? -1 : coordSystem.Code;
            // -1 records a null coordinate system; on reading, -1 restores null and any other code
            // goes through CoordinateSystem.FromCode.
            info.AddValue("ProjectionCode", projectionCode);
        }
    #endregion
        #region ToExtent() : ExtentF - возвращает ExtentF.
        /// <summary>
        /// Converts to the geometry value type, copying the corners as read through the
        /// permission-checked getters.
        /// </summary>
        public Cylevo.InterMap.Geometry.ExtentF ToExtent() {
            // A null coordinate system is passed as code 0 here, unlike the -1 that serialization
            // uses for the same case.
            return new Cylevo.InterMap.Geometry.ExtentF(
                this.XMin, this.YMin, this.XMax, this.YMax, this.CoordSystem?.Code ?? 0);
        }
#endregion

        #region ToString() : string - возвращает текстовое представление объекта.
        /// <summary>
        /// Возвращает текстовое представление объекта.
        /// </summary>
        public override string ToString()
        {
            // Each number goes through FloatToString, which rounds to a whole number, puts spaces
            // between digit groups and trims the unused leading literal spaces; for example,
            // 1234567.8 becomes "1 234 568".
            return string.Format(Resources.Strings.ExtentFormat,
                FloatToString(XMin), FloatToString(YMin), FloatToString(XMax),
                FloatToString(YMax), FloatToString(Width), FloatToString(Height));
        }
        #endregion
            #endregion
        }
    }
