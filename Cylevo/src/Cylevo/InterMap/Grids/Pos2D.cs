using System;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Индекс в гриде - строка и столбец.
    /// Используется тип double.
    /// </summary>
    public struct Pos2D
    {
        /// <summary>
        /// Fractional row and column indices, e.g. a position between cell centres.
        /// </summary>
        public Double Row { get; set; }

        public Double Col { get; set; }

        public Pos2D(Double row, Double col)
        {
            Row = row;
            Col = col;
        }

        /// <summary>
        /// Смещает позицию относительно указанной.
        /// </summary>
        /// <param name="source">
        /// Исходный индекс.
        /// </param>
        /// <param name="rowOffset">
        /// Смещение по строкам.
        /// </param>
        /// <param name="colOffset">
        /// Смещение по столбцам.
        /// </param>
        /// <returns>
        /// Новый индекс.
        /// </returns>
        public static Pos2D Offset(Pos2D source, double rowOffset, double colOffset)
        {
            return new Pos2D(source.Row + rowOffset, source.Col + colOffset);
        }

        /// <summary>
        /// Возвращает строковое представление данных текущего объекта.
        /// </summary>
        /// <returns>Строковое представление данных текущего объекта.</returns>
        public override string ToString()
        {
            return FormattableString.Invariant($"Row: {Row:0.###}; Col: {Col:0.###}");
        }

        // Операторы

        /// <summary>
        /// Сложение.
        /// </summary>
        public static Pos2D operator +(Pos2D first, Pos2D second)
        {
            return new Pos2D(first.Row + second.Row, first.Col + second.Col);
        }

        /// <summary>
        /// Вычитание.
        /// </summary>
        public static Pos2D operator -(Pos2D first, Pos2D second)
        {
            return new Pos2D(first.Row - second.Row, first.Col - second.Col);
        }

        /// <summary>
        /// Проверка на равенство.
        /// </summary>
        public static bool operator ==(Pos2D first, Pos2D second)
        {
            // Exact floating-point comparison, so values that differ by rounding compare unequal.
            // Equals and GetHashCode are not overridden here.
            return first.Row == second.Row && first.Col == second.Col;
        }

        /// <summary>
        /// Проверка на неравенство.
        /// </summary>
        public static bool operator !=(Pos2D first, Pos2D second)
        {
            return first.Row != second.Row || first.Col != second.Col;
        }
    }
}
