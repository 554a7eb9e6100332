using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Линейная паролляция ф-ции
    /// </summary>
    public class LinearInterpolation
    {

        /// <summary>
        /// Конструктор с инициализацией
        /// </summary>
        /// <param name="nodes">Набор точек через которые должна проходить ф-ция</param>
        public LinearInterpolation(IList<PointFunction> nodes)
        {
            // At least two nodes are needed to form a segment.
            if (nodes.Count()<2)
            {
                throw new Exception("Количество точке для апроксимации меньше 2-х что не достаточно");
            }
            // Nodes must be in non-decreasing order of argument. The list is stored by reference,
            // so later changes to it bypass this check.
            testNodes(nodes);
            _nodes = nodes;
            СalculateValuesOutRange = true;
        }

        /// <summary>
        /// Набор точек через которые должна проходить ф-ция
        /// </summary>
        private IList<PointFunction> _nodes;

        /// <summary>
        /// Набор точек через которые должна проходить ф-ция
        /// </summary>
        public IList<PointFunction> Nodes
        {
            get
            {
                return _nodes;
            }
            set
            {
                // Unlike the constructor, this path does not reject lists with fewer than two
                // nodes.
                testNodes(value);
                _nodes = value;
            }
        }

        /// <summary>
        /// Рассчитавать значение вне диапазона. TRUE - на вне диапазона будет считатся линейную ф-цию. FALSE - значение за пределами диапазона будет double.NaN
        /// </summary>
        public bool СalculateValuesOutRange { get; set; }

        /// <summary>
        /// Тест массива точек на последовательность значений меньшего аргумента к большему
        /// </summary>
        /// <param name="nodes">Набор точек через которые должна проходить ф-ция</param>
        private void testNodes(IList<PointFunction> nodes)
        {
            for (int i = 0; i < nodes.Count()-1; i++)
            {
                if (nodes[i].Argument> nodes[i+1].Argument)
                {
                    throw new Exception("Аргументы точечной ф-ции должны задаваться от наименьшего к наибольшему");
                }
            }
        }


        /// <summary>
        /// Вычислить апроксимированное значение ф-ции в заданной точке
        /// </summary>
        /// <param name="argument">Опорный аргумент ф-ции</param>
        /// <returns>Если argument меньше нижней границы диапазона значений аргумента, то возвращается значения опорного элемента опорной
        /// Если argument не входит в диапазон значений -> исключение</returns>
        public double F(double argument)
        {
            // At or below the first argument the first node's value is returned as a constant, not
            // extended linearly, despite the property comment.
            if (argument <= _nodes[0].Argument)
            {
                if (СalculateValuesOutRange)
                {
                    return _nodes[0].Value;
                }
                return double.NaN;
            }
            for (int i = 0; i < _nodes.Count-1; i++)
            {
                // Segments are half-open (a, b], so an argument equal to a node falls in the
                // segment that ends at it. Nodes with equal arguments give an empty segment and
                // are skipped.
                if (argument>_nodes[i].Argument && argument<= _nodes[i + 1].Argument)
                {
                    // Example: nodes (0,0) and (2,10) at argument 1 give 0 + 10/2*1 = 5.
                    return _nodes[i].Value + (_nodes[i + 1].Value - _nodes[i].Value) / (_nodes[i + 1].Argument - _nodes[i].Argument) * (argument - _nodes[i].Argument);
                }
            }
            if (argument > _nodes[_nodes.Count - 1].Argument)
            {
                if (СalculateValuesOutRange)
                {
                    return _nodes[_nodes.Count - 1].Value;
                }
                return double.NaN;
            }
            // Reached only for NaN arguments, since every other value is caught by one of the
            // branches above.
            throw new Exception("При рассчете апроксимированного значения произошла ошибка");
        }
    }
}
