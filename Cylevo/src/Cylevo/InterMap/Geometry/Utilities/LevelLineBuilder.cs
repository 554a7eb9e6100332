using System;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;


namespace Cylevo.InterMap.Geometry.Utilities
{
    /// <summary>
    /// Класс, реализующий построение примитивов-изолиний на регулярной сетке.
    /// </summary>
    [Obsolete( "Использовать LevelLineBuilder из пространства имён Cylevo.InterMap.Grids.Utilities" )]
    public class LevelLineBuilder
    {
        /// <summary>
        /// Возвращает примитивы-изолинии для заданного набора значенний уровней коллекцией.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолиний.</param>
        /// <param name="levels">Уровни, примитивы-изолинии для которых необходимо получить.</param>
        /// <param name="mode">Режим построения примитивов-изолиний.</param>
        /// <returns>Массив примитивов-изолиний.</returns>
        public static Primitive[] BuildLevelLines( Grid grid, double[] levels, LevelLineMode mode )
        {
            // The three-argument overloads pass a fixed closing tolerance of 0.25; the overloads
            // taking a tolerance forward it unchanged, so both paths must stay in step if the
            // default changes.
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelLines( grid, levels, mode, 0.25 );
        }

        /// <summary>
        /// Возвращает примитив-изолинию для заданного значения уровня изолинии.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолиний.</param>
        /// <param name="level">Уровень, примитивы-изолинии для которых необходимо получить.</param>
        /// <param name="mode">Режим построения примитива-изолинии.</param>
        /// <returns>Примитив-изолиния.</returns>
        public static Primitive BuildLevelLine( Grid grid, double level, LevelLineMode mode )
        {
            // Same default closing tolerance of 0.25 as the other short overloads; the result is
            // whatever the builder in the Grids.Utilities namespace returns, with no extra checks
            // here.
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelLine( grid, level, mode, 0.25 );
        }

        /// <summary>
        /// Возвращает примитив-полилинию для заданного диапазона уровней.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолинии.</param>
        /// <param name="minLevel">Нижняя граница диапазона уровней.</param>
        /// <param name="maxLevel">Верхняя граница диапазона уровней.</param>
        /// <returns>Примитив-полилиния, соответствующая диапазону.</returns>
        public static Primitive BuildLevelRange( Grid grid, double minLevel, double maxLevel )
        {
            // Bands use the same 0.25 default; minLevel and maxLevel are passed in the given order
            // without being swapped or validated here.
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelRange( grid, minLevel, maxLevel, 0.25 );
        }

        /// <summary>
        /// Возвращает примитивы-полилинии для заданного набора уровней. Каждый
        /// диапазон образует примитив, который содержит полилинии для линий заданных уровней.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолинии.</param>
        /// <param name="levels">Набор уровней, ограничивающих диапазоны.</param>
        /// <returns>Коллекция примитивов-полилиний, соответствующая набору уровней.</returns>
        public static Primitive[] BuildLevelRanges( Grid grid, double[] levels )
        {
            // Each pair of neighbouring values in levels bounds one band; the levels array is
            // forwarded as is, so its ordering and empty-array behaviour are decided by the
            // builder being called.
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelRanges( grid, levels, 0.25 );
        }

        /// <summary>
        /// Возвращает примитивы-изолинии для заданного набора значенний уровней коллекцией.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолиний.</param>
        /// <param name="levels">Уровни, примитивы-изолинии для которых необходимо получить.</param>
        /// <param name="mode">Режим построения примитивов-изолиний.</param>
        /// <param name="tolerance">Погрешность для замыкания изолинии.</param>
        /// <returns>Массив примитивов-изолиний.</returns>
        public static Primitive[] BuildLevelLines( Grid grid, double[] levels, LevelLineMode mode, double tolerance )
        {
            // Pure pass-through: the grid, levels, mode and tolerance go to the newer builder
            // untouched, so this class adds no behaviour of its own.
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelLines( grid, levels, mode, tolerance );
        }

        /// <summary>
        /// Возвращает примитив-изолинию для заданного значения уровня изолинии.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолиний.</param>
        /// <param name="level">Уровень, примитивы-изолинии для которых необходимо получить.</param>
        /// <param name="mode">Режим построения примитива-изолинии.</param>
        /// <param name="tolerance">Погрешность для замыкания изолинии.</param>
        /// <returns>Примитив-изолиния.</returns>
        public static Primitive BuildLevelLine( Grid grid, double level, LevelLineMode mode, double tolerance )
        {
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelLine( grid, level, mode, tolerance );
        }

        /// <summary>
        /// Возвращает примитив-полилинию для заданного диапазона уровней.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолинии.</param>
        /// <param name="minLevel">Нижняя граница диапазона уровней.</param>
        /// <param name="maxLevel">Верхняя граница диапазона уровней.</param>
        /// <param name="tolerance">Погрешность для замыкания полилинии.</param>
        /// <returns>Примитив-полилиния, соответствующая диапазону.</returns>
        public static Primitive BuildLevelRange( Grid grid, double minLevel, double maxLevel, double tolerance )
        {
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelRange( grid, minLevel, maxLevel, tolerance );
        }

        /// <summary>
        /// Возвращает примитивы-полилинии для заданного набора уровней. Каждый
        /// диапазон образует примитив, который содержит полилинии для линий заданных уровней.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолинии.</param>
        /// <param name="levels">Набор уровней, ограничивающих диапазоны.</param>
        /// <param name="tolerance">Погрешность для замыкания полилиний.</param>
        /// <returns>Коллекция примитивов-полилиний, соответствующая набору уровней.</returns>
        public static Primitive[] BuildLevelRanges( Grid grid, double[] levels, double tolerance )
        {
            return Cylevo.InterMap.Grids.Utilities.LevelLineBuilder.BuildLevelRanges( grid, levels, tolerance );
        }
}
}
