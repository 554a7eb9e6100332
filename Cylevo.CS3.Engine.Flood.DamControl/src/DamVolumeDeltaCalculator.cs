using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Калькулятор дельт объемов воды в водохранилищах между разными состояниями режима плотин. 
    /// Производит расчеты как между двумя состояниями режима плотин, так и для состояний каскада плотин. 
    /// </summary>
    public class DamVolumeDeltaCalculator
    {
        /// <summary>
        /// Расчет дельт объема воды между состояниями режима плотин гидроузла, 
        /// которые теоретически должны повторятьь для двух разных моментов времени (произвольных или выччисленных по пездо измерениям)
        /// Состояния режима, которые явлюятся результатом обработки пездо измерений для работы Маневра Режимом 
        /// (задачи Итеррация Режима Несением Паводка), представляются вычислениями по функции 
        ///  <see cref="DamCascadeModeCalculatorTaskManager.CalculateMomentaryDamCascadeMode"/> или рершателем  <see cref="MomentaryDamStateCalculator"/>
        /// </summary>
        /// <param name="startMomentaryDamStateResult">Начальное состояние режима, имеющие состояния режима водохранилищ для одного из итоговых моментов</param>
        /// <param name="endMomentaryDamStateResult">Конечнное состояние режима, имеющие состояния режима водохранилищ для второго итогового момента</param>
        /// <returns>Массив рассчитанных дельт объемов, в том числе статус</returns>
        public DamVolumeDelta[] CalculateDamVolumeDelta(MomentaryDamStateResult startMomentaryDamStateResult, MomentaryDamStateResult endMomentaryDamStateResult)
        {
            // Only reservoirs present in both results get a delta; a reservoir missing from the
            // end result is skipped silently, so the array can be shorter than the start list.
            var deltaList = new List<DamVolumeDelta>();
            foreach (DamState startDamState in startMomentaryDamStateResult.DamStates)
            {
                // Reservoirs are matched by object Id, not by position, so the two results may
                // list them in different orders. If the end result has duplicate Ids, only the
                // first is used.
                DamState endDamState = endMomentaryDamStateResult.DamStates.FirstOrDefault(damState => damState.Object.Id == startDamState.Object.Id);
                if (endDamState != null)
                {
                    deltaList.Add(new DamVolumeDelta()
                    {
                        StartState = startDamState,
                        EndState = endDamState
                    });
                }
            }
            // An empty start list gives an empty array, not null.
            return deltaList.ToArray();
        }
        /// <summary>
        /// Вычисление разницы объемов между двумя состояниями для одного водохранилища
        /// </summary>
        /// <param name="startState">Состояние отправления</param>
        /// <param name="endState">Конечное состояние</param>
        /// <returns>Рассчитанная дельта объемов</returns>
        public DamVolumeDelta CalculateDamVolumeDelta(DamState startState, DamState endState)
        {
            // Unlike the batch overload, which skips unmatched reservoirs, this one throws when
            // the states belong to different reservoirs.
            if (startState.Object.Id != endState.Object.Id)
            {
                throw new ArgumentException("Переданы состояния разных водохранилищ");
            }

            return new DamVolumeDelta()
            {
                StartState = startState,
                EndState = endState
            };
        }
    }
}
