namespace Cylevo.InterMap.DynamicPlacing
{
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Результат размещения подписи объекта (хранится в кэше расстановщика).
    /// </summary>
    public abstract class Placement
    {
    }

    /// <summary>
    /// Размещение, состоящее из списка узлов (по одному на размещённую подпись или букву).
    /// </summary>
    /// <typeparam name="T">Тип узла размещения.</typeparam>
    public class ListPlacement<T> : Placement
    {
        private readonly T[] _Nodes;

        /// <summary>
        /// Создаёт размещение из массива узлов.
        /// </summary>
        public ListPlacement(T[] nodes)
        {
            _Nodes = nodes;
        }

        /// <summary>
        /// Узел размещения по индексу.
        /// </summary>
        public T this[int index]
        {
            get { return _Nodes[index]; }
        }

        /// <summary>
        /// Количество узлов.
        /// </summary>
        public int Count
        {
            get { return _Nodes.Length; }
        }
    }

    /// <summary>
    /// Узел размещения подписи: матрица перехода в систему координат подписи.
    /// </summary>
    public struct LabelPlacementNode
    {
        public Matrix Matrix;

        public LabelPlacementNode(Matrix matrix)
        {
            Matrix = matrix;
        }
    }

    /// <summary>
    /// Узел размещения буквы подписи вдоль линии: матрица буквы и её индекс в тексте.
    /// </summary>
    public struct LetterPlacementNode
    {
        public Matrix Matrix;
        public int LetterIndex;

        public LetterPlacementNode(Matrix matrix, int letterIndex)
        {
            Matrix = matrix;
            LetterIndex = letterIndex;
        }
    }
}
