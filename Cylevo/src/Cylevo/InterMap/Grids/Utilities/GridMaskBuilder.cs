using System;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids.Rasterization;
using Cylevo.InterMap.Grids.Rasterization.Procedures;
using Cylevo.InterMap.Rasterization;

namespace Cylevo.InterMap.Grids.Utilities
{
    /// <summary>
    /// Класс, позволяющий формировать "маски" для решетки (трафарет, 
    /// шаблон вырезания и т.п.)
    /// </summary>
    /// <remarks>
    /// <para><b>Маска</b> - значения решетки равны нулю везде, кроме области интереса (<see cref="Area"/>) - 
    /// составная область может содержать внешние колцеа - в них значения в решетке будут равны 1.</para>
    /// <para>Скачала создается объект <b>GridMasksBilder</b>, затем для него вызывается метод 
    /// <see cref="Begin"/>, который "открывает"
    /// процесс изменения значений в решетке. После вызова этого метода начинают работать любые 
    /// методы изменения значений в решетке - <see cref="SetValueInPrimitive"/>,
    /// <see cref="AddValueInPrimitive"/>, <see cref="MulValueInPrimitive"/> и т.п.После того, 
    /// как вызовы методов изменения значений закончились, вызов <see cref="End"/> 
    /// "закрывает" процесс изменения
    /// значений в решетке. Например:
    /// <code>
    /// var builder = new GridMasksBuilder(); // <-- создаем объект (заметьте, созданный референс может быть использован 
    /// //                                               несколько раз)
    /// 
    /// builder.Begin(grid); // <-- Открываем процесс изменения значений в решетке
    /// 
    /// builder.SetValueInPrimitive(area1, 1); // <-- где area1 это Area
    /// builder.SetValueInPrimitive(area2, 0); // <-- где area2 это Area
    /// // ... и т.п. (различные вызовы методов изменения значений в решетке
    /// 
    /// builder.End(); // <-- Закрываем процесс изменения значений в решетке
    /// </code>
    ///  Заметьте, что будет вызвано исключение если попытаться вызвать
    /// метод изменения значений вне процесса изменения (вне пары вызовов 
    /// методов <see cref="Begin"/> и <see cref="End"/>).
    /// </remarks>
    /// <seealso cref="IGrid"/>
    /// <seealso cref="Grid"/>
    /// <seealso cref="MappedGridStorage"/>
    /// <seealso cref="GridLayer"/>
    /// <example>
    /// <code>
    /// // создаем объект для формирования маски
    /// var masksBuilder = new GridMasksBuilder();
    /// 
    /// // начинаем процесс изменения значений в решетке
    /// masksBuilder.Begin(grid);
    /// 
    /// // устанавливаем значения внутри areaWithHoles равное единице:
    /// masksBuilder.SetValueInPrimitive(areaWithHoles, 1);
    /// 
    /// // устанавливаем значения внутри внутренних колец (дыр) в areaWithHoles равное нулю:
    /// masksBuilder.SetValueInPrimitive(areaWithHoles.InternalRings, 0);
    /// 
    /// // заканчиваем процесс изменения значений в решетке:
    /// masksBuilder.End();
    /// </code>
    /// </example>
    public class GridMaskBuilder : IDisposable
    {
        /// <summary>
        /// Shared instance. It holds one rasterizer slot, so only one Begin/End session can be open
        /// on it at a time; a second Begin before End throws.
        /// </summary>
        public static GridMaskBuilder Default { get; } = new GridMaskBuilder();

        /// <summary>
        /// <para>Вызывает вычисления суммы значений РЕШЕТКИ по геометрии, указанной в аргументе.</para>
        /// <para><b>Обратите внимание!</b> Такой вызов возможен лишь в процессе вызовов методов <see cref="Begin"/> и 
        /// <see cref="End"/></para>
        /// </summary>
        /// <param name="primitive"><see cref="Primitive"/> геометрии, по которой будет вычислятся сумма 
        /// значений</param>
        /// <exception cref="InvalidOperationException">Если был произведен вызов до вызова метода <see cref="Begin"/> 
        /// или после вызова парного вызова метода <see cref="End"/></exception>
        /// <example>
        /// <code>
        /// var sum = masksBuilder.SumInPrimitive(area1);
        /// </code>
        /// Где area1 является <see cref="Area"/>
        /// </example>
        /// <returns>Возвращает сумму РЕШЕТКИ в указанной геометрии</returns>
        public double SumInPrimitive(Primitive primitive)
        {
            // Every operation goes through the same null test. Calling any of them outside
            // Begin/End raises InvalidOperationException, not a null reference.
            if (_Rasterizer == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            // The procedure only reads the grid, so a sum can be taken between edits of the same
            // session. It reflects every Set, Add and Mul call made before it.
            var calcSumProcedure = new CalcGridSumProcedure(null);
            _Rasterizer.ProcessPrimitive(primitive, calcSumProcedure);
            return calcSumProcedure.Sum;
        }

        /// <summary>
        /// <para>Вызывает вычисления площади указанного объекта в координатах решетки. </para>
        /// </summary>
        /// <param name="primitive">Геометрия, площадь которой требуется вычислить</param>
        /// <exception cref="InvalidOperationException">Если был произведен вызов до вызова метода <see cref="Begin"/> 
        /// или после вызова парного вызова метода <see cref="End"/></exception>
        /// <returns>Возвращает площадь объекта.</returns>
        /// <seealso cref="Area"/>
        public double CalcArea(Primitive primitive)
        {
            if (_Rasterizer == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            // The area comes from rasterizing in grid coordinates under the mode given to Begin.
            // It is not computed from the geometry itself, so it can differ between Fractional and
            // other modes.
            var calcAreaProcedure = new CalcAreaProcedure();
            _Rasterizer.ProcessPrimitive(primitive, calcAreaProcedure);
            return calcAreaProcedure.SumArea;
        }

        /// <summary>
        /// <para>Начинает сеанс работы объекта с указанной решеткой.</para>
        /// </summary>
        /// <param name="grid">Объект Решетки, значения которой требуется изменять</param>
        /// <param name="rasterizationMode">Режим растеризации</param>
        /// <exception cref="ArgumentNullException">Если был передан null в качестве первого аргумента</exception>
        /// <exception cref="InvalidOperationException">Если был вызван метод <see cref="Begin"/> без вызова метода 
        /// <see cref="End"/></exception>
        public void Begin(IGrid grid, RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
        {
            if (grid == null)
                throw new ArgumentNullException("grid");
            // This check stops a second Begin from overwriting a rasterizer that was never passed
            // to PrimitiveRasterizer.End.
            if (_Rasterizer != null)
                throw new InvalidOperationException(
                    "Метод Begin() был вызван без вызова повторно без вызова метода End()");
            // The rasterizer returned here is the session state. Every other member checks it for
            // null, so the builder is "open" exactly while this field is set.
            _Rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
        }

        /// <summary>
        /// <para>Заканчивает сеанс работы объекта с решеткой.</para>
        /// </summary>
        /// <exception cref="InvalidOperationException">Если метод <see cref="End"/> был вызван без 
        /// предварительного вызова метода <see cref="Begin"/></exception>
        public void End()
        {
            if (_Rasterizer == null)
                throw new InvalidOperationException("Метод End() был вызван без вызова метода Begin()");
            PrimitiveRasterizer.End(_Rasterizer);
            // The field is cleared only after PrimitiveRasterizer.End returns. If End throws, the
            // field stays set, later calls still see an open session, and Begin keeps refusing.
            _Rasterizer = null;
        }

        /// <summary>
        /// <para>Посещает РЕШЕТКУ всеми клетками которые попадают в указанную геометрию изменяя его значения.</para>
        /// <para><b>Обратите внимание!</b> Такой вызов возможен лишь в процессе вызовов методов <see cref="Begin"/> и 
        /// <see cref="End"/></para>
        /// </summary>
        /// <param name="primitive"><see cref="Primitive"/> - геометрия, по которой будет требуется
        /// изменить значения в клетках решетки.</param>
        /// <param name="value">Значение, которое будет установлено в клетки решетки, попавшие в указанную область</param>
        /// <exception cref="InvalidOperationException">Если был произведен вызов до вызова метода <see cref="Begin"/> или после 
        /// вызова парного вызова метода <see cref="End"/></exception>
        /// <remarks>
        /// <example>
        /// <code>
        /// masksBuilder.Begin(grid);
        /// masksBuilder.SetValueInPrimitive(areaWithHoles1, 1);
        /// // ... 
        /// // Устанавливает внутри area1 значения равные единице/
        /// masksBuilder.End();
        /// </code>
        /// Где areaWithHoles1 является <see cref="Area"/>
        /// </example>
        /// </remarks>
        /// <seealso cref="Begin"/>
        /// <seealso cref="End"/>
        public void SetValueInPrimitive(Primitive primitive, double value)
        {
            if (_Rasterizer == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            // Set overwrites the cells, so call order matters. Setting an area to 1 and then its
            // inner rings to 0 leaves the holes at 0. The reverse order fills them.
            _Rasterizer.ProcessPrimitive(primitive, new GridSetProcedure(value));
        }

        /// <summary>
        /// <para>Посещает РЕШЕТКУ всеми клетками которые попадают в указанную геометрию добавляя указанное 
        /// значение в текущие значения клеток попавших в геометрию.</para>
        /// <para><b>Обратите внимание!</b> Такой вызов возможен лишь в процессе вызовов методов <see cref="Begin"/> и 
        /// <see cref="End"/></para>
        /// </summary>
        /// <param name="primitive"><see cref="Primitive"/> - геометрия, по которой будет требуется
        /// добавить в значения решетки значение аргумента value.</param>
        /// <param name="value">Значение, которое будет добавлено в текущие значения клеток решетки, попавшие в указанную область</param>
        /// <exception cref="InvalidOperationException">Если был произведен вызов до вызова метода <see cref="Begin"/> или после 
        /// вызова парного вызова метода <see cref="End"/></exception>
        /// <remarks>
        /// <example>
        /// <code>
        /// masksBuilder.Begin(grid1);
        /// masksBuilder.AddValueInPrimitive(areaWithHoles2, 0.1);
        /// // ... 
        /// // Добавляет внутри области areaWithHoles2 для каждой клетки попавшей туда
        /// // добавляет 0.1 (десятую долю)
        /// masksBuilder.End();
        /// </code>
        /// Где areaWithHoles2 является <see cref="Area"/>
        /// </example>
        /// </remarks>
        /// <seealso cref="Begin"/>
        /// <seealso cref="End"/>
        /// <seealso cref="SetValueInPrimitive"/>
        public void AddValueInPrimitive(Primitive primitive, double value)
        {
            if (_Rasterizer == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            // Add and Mul build on the current cell values. Repeating a call over overlapping
            // shapes compounds there: adding 0.1 twice gives +0.2, and multiplying by 0.1 twice
            // gives ×0.01.
            _Rasterizer.ProcessPrimitive(primitive, new GridAddProcedure(value));
        }

        /// <summary>
        /// <para>Посещает РЕШЕТКУ всеми клетками которые попадают в указанную геометрию умножает текущие
        /// значения на указанный множитель.</para>
        /// <para><b>Обратите внимание!</b> Такой вызов возможен лишь в процессе вызовов методов <see cref="Begin"/> и 
        /// <see cref="End"/></para>
        /// </summary>
        /// <param name="primitive"><see cref="Primitive"/> - геометрия, по которой будет требуется
        /// умножить текущие значения решетки на значение аргумента value.</param>
        /// <param name="value">Значение, на которое будут умножены все значения из клеток решетки, попавших в указанную область</param>
        /// <exception cref="InvalidOperationException">Если был произведен вызов до вызова метода <see cref="Begin"/> или после 
        /// вызова парного вызова метода <see cref="End"/></exception>
        /// <remarks>
        /// <example>
        /// <code>
        /// masksBuilder.Begin(grid);
        /// masksBuilder.MulValueInPrimitive(areaWithHoles, 0.1);
        /// // ... 
        /// // Умножает для каждой клетки попавшей внутри области areaWithHoles 
        /// // значения на 0.1 (десятую долю)
        /// masksBuilder.End();
        /// </code>
        /// </example>
        /// </remarks>
        /// <seealso cref="Begin"/>
        /// <seealso cref="End"/>
        /// <seealso cref="SetValueInPrimitive"/>
        public void MulValueInPrimitive(Primitive primitive, double value)
        {
            if (_Rasterizer == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            _Rasterizer.ProcessPrimitive(primitive, new GridMultiplyProcedure(value));
        }

        /// <summary>
        /// <para><see cref="IDisposable.Dispose"/> метод <see cref="IDisposable"/></para>
        /// <para><b>Обратите внимание!</b> На самом деле в версии 4.0 метод не делает ничего - его необходимо лишь 
        /// для обратной совместимости версий.</para>
        /// </summary>
        [Obsolete("Теперь нет необходимости вызывать метод Dispose")]
        public void Dispose()
        {
        }
    
		// Метод оставлен для обратной совместимости и обладает тем же поведением что и метод SetValueInPrimitive
		[Obsolete("Заменить на метод SetValueInPrimitive")]
        public void SetValueToPrimitive(Primitive primitive, double value)
        {
            // This delegates without changes, so it follows the same session rules and throws the
            // same exception outside Begin/End.
            SetValueInPrimitive(primitive, value);
        }

        #region Private members

        /// <summary>
        /// A null value means no session is open. It is set only by Begin and cleared only by End.
        /// </summary>
        private IPrimitiveRasterizer _Rasterizer;

        #endregion
    }

}
