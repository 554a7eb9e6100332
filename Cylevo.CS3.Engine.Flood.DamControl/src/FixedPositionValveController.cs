using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{

    namespace ValveControllers
    {
        /// <summary>
        /// Контроллер затворов, определяющий фиксированную позцию затворов.
        /// </summary>
        public class FixedPositionValveController : ValveController
        {
            /// <summary>
            /// Positions from the records are applied in sequence order; for duplicate gate ids,
            /// the last record wins.
            /// </summary>
            public static FixedPositionValveController FromValveRecords(IEnumerable<ValveRecord> valveRecords, DamState damState = null)
            {
                var controller = new FixedPositionValveController() { DamState = damState };
                foreach (ValveRecord record in valveRecords)
                {
                    controller.SetValvePosition(record.ValveId, record.Position);
                }
                return controller;
            }

            /// <summary>
            /// Позиции затворов, где ключ - это идентификатор затвора <see cref="Valve.ValveId"/>,
            /// а значение - это его позиция. (число в диапазоне от 0.0 jo 1.0 включительно)
            /// </summary>
            public Dictionary<string, double> ValvePositions { get; } = new Dictionary<string, double>();

            public void SetValvePosition(string valveId, double position)
            {
                if (string.IsNullOrEmpty(valveId))
                {
                    throw new ArgumentOutOfRangeException("valveId", "Не задан идентификатор затвора");
                }

                // The range check applies only when the dam state has this gate. Otherwise any
                // value is stored unchecked.
                ValveState valveState = DamState?.ValveStates
                    .FirstOrDefault(vState => vState.Valve.ValveId == valveId);
                if (valveState != null)
                {
                    if (position < 0 || position > valveState.Valve.MaxPosition)
                    {
                        throw new ArgumentOutOfRangeException(nameof(position));
                    }
                }
                ValvePositions[valveId] = position;
            }

            /// <summary>
            /// The range is checked against the gate's own maximum, with or without a dam state.
            /// </summary>
            public void SetValvePosition(Valve valve, double position)
            {
                if (position < 0 || position > valve.MaxPosition)
                {
                    throw new ArgumentOutOfRangeException(nameof(position));
                }

                if (string.IsNullOrEmpty(valve.ValveId))
                {
                    throw new ArgumentOutOfRangeException("valve", "Не задан идентификатор затвора");
                }

                ValvePositions[valve.ValveId] = position;
            }

            /// <summary>
            /// Регулирует затворы согласно состоянию плотины и затворов, определенных в <see cref="ValveState.DamState"/>,
            /// используюя позиции затворов в качестве позиций затворов водохранилищ
            /// </summary>
            /// <param name="timeDelta">минимально возможный интервал времени для которого можно считать систему статичной.</param>
            public override void ControlDamValves(TimeSpan timeDelta)
            {
                // This isn't strictly speaking a control algorithm, because the method
                // doesn't obey the timeDelta parameter (the valve position is immediately
                // set to the desired position).
                foreach (ValveState valveState in DamState.ValveStates)
                {
                    double position;
                    // Gates with no stored position keep their current position.
                    if (ValvePositions.TryGetValue(valveState.Valve.ValveId, out position))
                    {
                        valveState.Position = position;
                    }
                }
            }
        }
    }
}
