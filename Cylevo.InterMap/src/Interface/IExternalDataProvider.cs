using System.Threading;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Interface
{
    /// <summary> 
    /// Обеспечивает взаимодействия с любыми внешними источниками 
    /// </summary>
    public interface IExternalDataProvider
    {
        /// <summary>
        /// Строка инициализации провайдера
        /// </summary>
        string InitData { get; set; }

        /// <summary>
        /// Имя поля, по которому строить Join
        /// </summary>
        string MapObjectFieldName { get; set; }

        /// <summary>
        /// Takes no arguments; any setup it needs comes from InitData and MapObjectFieldName, the
        /// only inputs this interface offers, so set them first.
        /// </summary>
        void Create();

        /// <summary>
        /// Возвращает объект, связанный с объектом карты
        /// </summary>
        /// <param name="mapObject">Объект карты</param>
        /// <param name="selectPoint">Точка в координатах карты</param>
        /// <param name="cancellationToken">Признак отмены операции, требуется опрашивать, чтобы операция была отменяемой</param>
        object GetObject(MapObject mapObject, Primitive selectPoint, CancellationToken cancellationToken);
    }
}
