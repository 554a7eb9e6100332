using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Utilities
{
    /// <summary>
    /// Polyline parts become graph nodes through their two endings. The closest free pairs of
    /// endings are linked greedily, and the resulting chains are emitted as parts.
    /// </summary>
    public class LineJoinUtility
    {
        /// <summary>
        /// Максимальное допустимое расстояние, на котором линии считаются соединёнными
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// Режим, при котором сохраняется напрвление соединяемых линий. Данный режим следует использовать, когда
        /// линии ориентированы, например, это графы потоков, т.е. по ним течёт некий поток, например, реки по рельефу, 
        /// газ по газопроводу, информация по сети. По умолчанию включён.
        /// </summary>
        public Boolean IsPreserveDirection { get; set; } = true;

        /// <summary>
        /// Scans the primitives having the {Polyline, Line} type and joins the lines if their ends are operationally 
        /// close to each other. The feature is considered joined when some thresold value is reached.
        /// </summary>
        /// <param name="primitives">The primitives.</param>
        public Primitive JoinLines(IEnumerable<Primitive> primitives)
        {
            List<Primitive> primitiveList = primitives.ToList();
            if (primitiveList.Count == 0)
            {
                return new Primitive(GeometryType.Polyline, 0);
            }
            // A single primitive with one part is returned as the same instance, not a copy.
            if (primitiveList.Count == 1 && primitiveList.Single().Count == 1)
            {
                return primitiveList.Single();
            }

            int endingCount = primitiveList.Sum(primitive => primitive.Count * 2);

            Ending[] endings = new Ending[endingCount];
            // Code 0 is treated as unset. All non-zero codes must agree.
            Int32 coordinateSystemCode = primitiveList.Select(primitive => primitive.CoordinateSystemCode).FirstOrDefault(code => code != 0);
            if (coordinateSystemCode != 0)
            {
                if (primitiveList.Select(primitive => primitive.CoordinateSystemCode).Any(code => code != 0 && code != coordinateSystemCode))
                {
                    throw new ArgumentException("Входные примитивы заданы в разных системах координат");
                }   
            }
            Primitive joinedPrimitive = new Primitive(GeometryType.Polyline, coordinateSystemCode);

            int nextEndingIndex = 0;
            for (int primitiveIndex = 0; primitiveIndex < primitiveList.Count; primitiveIndex++)
            {
                Primitive primitive = primitiveList[primitiveIndex];
                for (int partIndex = 0; partIndex < primitive.Count; partIndex++)
                {
                    Part part = primitive[partIndex];
                    double length = LineOp.Length(part);
                    // Endings 2k and 2k+1 belong to the same part. Each records the other one's
                    // index as its opposite.
                    endings[nextEndingIndex] = new Ending
                    {
                        IsStart = true, 
                        PrimitiveIndex = primitiveIndex, 
                        PartIndex = partIndex,
                        Point = (PointD)part[0],
                        Length = (Single)length,
                        OppositeEndingIndex = nextEndingIndex+1,
                        JoinedEndingIndex = -1
                    };
                    endings[nextEndingIndex+1] = new Ending
                    {
                        IsStart = false,
                        PrimitiveIndex = primitiveIndex,
                        PartIndex = partIndex,
                        Point = (PointD)part[part.Count-1],
                        Length = (Single)length,
                        OppositeEndingIndex = nextEndingIndex,
                        JoinedEndingIndex = -1
                    };
                    nextEndingIndex += 2;
                }
            }

            double sqrTolerance = Tolerance * Tolerance;

            List<Int32> neighbourIndices = new List<Int32>();
            // Заполняем массив соседств
            for (Int32 endingIndex1 = 0; endingIndex1 < endingCount; endingIndex1++)
            {
                // The neighbours of each ending take a contiguous slice of neighbourIndices. An
                // ending with no neighbours keeps the default Empty interval, and the loop below
                // skips it.
                Int32 startIndex = neighbourIndices.Count;
                for (Int32 endingIndex2 = 0; endingIndex2 < endingCount; endingIndex2++)
                {
                    // The comparison is negated so that a distance exactly equal to the tolerance
                    // still counts as a neighbour.
                    if (!(_SqrDist(endings[endingIndex1].Point, endings[endingIndex2].Point) > sqrTolerance))
                    {
                        // Две точки соседствуют друг с другом в пределах допуска
                        if (endings[endingIndex1].PrimitiveIndex != endings[endingIndex2].PrimitiveIndex ||
                            endings[endingIndex1].PartIndex != endings[endingIndex2].PartIndex)
                        {
                            // Они принадлежат разным линиям
                            if (!IsPreserveDirection || endings[endingIndex1].IsStart != endings[endingIndex2].IsStart)
                            {
                                // Если мы ориентируем линии, то они должны иметь разное направление внутри линии. 
                                // Оба условия выполняются. Добавляем соседний объект в перечень.
                                neighbourIndices.Add(endingIndex2);
                            }
                        }
                    }
                }
                Int32 endIndex = neighbourIndices.Count;
                if (endIndex > startIndex)
                {
                    endings[endingIndex1].NeighboursInterval = new IntervalI(startIndex, endIndex);
                }
            }

            // Соединяем все дуги.
            while (true)
            {
                // Each pass joins only the globally nearest free pair, so the cost is quadratic in
                // the number of endings per join.
                Int32 closestEndingIndex1 = -1;
                Int32 closestEndingIndex2 = -1;
                Double closestDistance = Double.PositiveInfinity;
                Double closestDistanceWeight = Double.PositiveInfinity;
                for (Int32 endingIndex1 = 0; endingIndex1 < endingCount; endingIndex1++)
                {
                    if (endings[endingIndex1].JoinedEndingIndex == -1)
                    {
                        // Бежим по массиву соседств. Всего соседей по диапазону
                        IntervalI neighboursInterval = endings[endingIndex1].NeighboursInterval;
                        for (Int32 neighboursIndex = neighboursInterval.Start; neighboursIndex < neighboursInterval.End; neighboursIndex++)
                        {
                            Int32 endingIndex2 = neighbourIndices[neighboursIndex];
                            if (endings[endingIndex2].JoinedEndingIndex == -1)
                            {
                                // Расстояние между точками
                                Double sqrDist = _SqrDist(endings[endingIndex1].Point, endings[endingIndex2].Point);
                                // Вес расстояния. Суммарная длина линий
                                Double sqrDistWeight = endings[endingIndex1].Length + endings[endingIndex2].Length;
                                // On equal distances, the pair with the longer combined line
                                // length wins.
                                if (sqrDist < closestDistance || (sqrDist == closestDistance && sqrDistWeight > closestDistanceWeight))
                                {
                                    // Данный вариант соединения ближе
                                    closestDistance = sqrDist;
                                    closestDistanceWeight = sqrDistWeight;
                                    closestEndingIndex1 = endingIndex1;
                                    closestEndingIndex2 = endingIndex2;
                                }
                            }
                        }
                    }
                }
                if (closestEndingIndex1 == -1)
                {
                    // Нету информации о ближайших точках
                    break;
                }
                // The link is stored in both directions so that either ending can walk the chain.
                endings[closestEndingIndex1].JoinedEndingIndex = closestEndingIndex2;
                endings[closestEndingIndex2].JoinedEndingIndex = closestEndingIndex1;
            }

            // Сохраняем направления линий (в зависимости от того, начало мы или конец)
            if (IsPreserveDirection)
            {
                // Окончательно определяем линии и добавляем в результат
                for (Int32 startEndingIndex = 0; startEndingIndex < endingCount; startEndingIndex++)
                {
                    // In directed mode, a chain can only be entered through a start ending.
                    if (endings[startEndingIndex].IsUsed || !endings[startEndingIndex].IsStart)
                    {
                        continue;
                    }
                    // Goto the chain end
                    Int32 endingIndex = startEndingIndex;
                    // The walk goes back to the far end of the chain. The checks against
                    // startEndingIndex stop it on closed loops.
                    while (true)
                    {
                        Ending currentEnding = endings[endingIndex];
                        Int32 joinedEndingIndex = currentEnding.JoinedEndingIndex;
                        if (joinedEndingIndex == -1)
                        {
                            break;
                        }
                        Ending joinedEnding = endings[joinedEndingIndex];
                        if (joinedEnding.OppositeEndingIndex == startEndingIndex)
                        {
                            break;
                        }
                        endingIndex = joinedEnding.OppositeEndingIndex;
                        if (endingIndex == startEndingIndex)
                        {
                            break;
                        }
                    }
                    Part joinedPart = new Part();
                    // IsUsed prevents a closed loop from being emitted twice.
                    while (endingIndex != -1)
                    {
                        Ending ending = endings[endingIndex];
                        Int32 oppositeEndingIndex = ending.OppositeEndingIndex;
                        Ending oppositeEnding = endings[oppositeEndingIndex];
                        if (ending.IsUsed)
                        {
                            break;
                        }
                        _AppendSegment(joinedPart, primitiveList[ending.PrimitiveIndex][ending.PartIndex]);
                        endings[endingIndex].IsUsed = true;
                        endings[oppositeEndingIndex].IsUsed = true;
                        endingIndex = oppositeEnding.JoinedEndingIndex;
                    }
                    joinedPrimitive.AddPart(joinedPart);
                }
            }
            else
            {
                // Окончательно определяем линии и добавляем в результат
                for (Int32 startEndingIndex = 0; startEndingIndex < endingCount; startEndingIndex++)
                {
                    // In undirected mode, an ending of either kind can begin a chain.
                    if (endings[startEndingIndex].IsUsed)
                    {
                        continue;
                    }
                    // Goto the chain end
                    Int32 endingIndex = startEndingIndex;
                    while (true)
                    {
                        Ending currentEnding = endings[endingIndex];
                        Int32 joinedEndingIndex = currentEnding.JoinedEndingIndex;
                        if (joinedEndingIndex == -1)
                        {
                            break;
                        }
                        Ending joinedEnding = endings[joinedEndingIndex];
                        if (joinedEnding.OppositeEndingIndex == startEndingIndex)
                        {
                            break;
                        }
                        endingIndex = joinedEnding.OppositeEndingIndex;
                        if (endingIndex == startEndingIndex)
                        {
                            break;
                        }
                    }
                    Part joinedPart = new Part();
                    while (endingIndex != -1)
                    {
                        Ending ending = endings[endingIndex];
                        Int32 oppositeEndingIndex = ending.OppositeEndingIndex;
                        Ending oppositeEnding = endings[oppositeEndingIndex];
                        if (ending.IsUsed)
                        {
                            break;
                        }
                        // A part entered at its end ending is appended in reverse order.
                        if (ending.IsStart) {
                            _AppendSegment(joinedPart, primitiveList[ending.PrimitiveIndex][ending.PartIndex]);
                        } else {
                            _AppendSegmentReverse(joinedPart, primitiveList[ending.PrimitiveIndex][ending.PartIndex]);
                        }
                        endings[endingIndex].IsUsed = true;
                        endings[oppositeEndingIndex].IsUsed = true;
                        endingIndex = oppositeEnding.JoinedEndingIndex;
                    }
                    joinedPrimitive.AddPart(joinedPart);
                }
            }

            return joinedPrimitive;
        } // JoinLines

        private void _AppendSegment(Part buffer, Part segment)
        {
            if (segment.Count == 0)
            {
                return;
            }
            PointF[] decomressedSegment = segment.LockPoints(PartLockMode.ReadOnly);
            try
            {
                Int32 segmentPointIndex = 0;
                // A point shared with the previous segment is not duplicated at the joint.
                if (buffer.Count > 0 && buffer[buffer.Count-1] == decomressedSegment[segmentPointIndex]) {
                    segmentPointIndex++;
                }
                while (segmentPointIndex < segment.Count)
                {
                    buffer.AddPoint(decomressedSegment[segmentPointIndex++]);
                }
            }
            finally
            {
                segment.UnlockPoints();
            }
        } // _AppendSegment

        private void _AppendSegmentReverse(Part buffer, Part segment)
        {
            if (segment.Count == 0)
            {
                return;
            }
            PointF[] decomressedSegment = segment.LockPoints(PartLockMode.ReadOnly);
            try
            {
                // Points are read from the last one toward the first.
                Int32 segmentPointIndex = decomressedSegment.Length-1;
                if (buffer.Count > 0 && buffer[buffer.Count-1] == decomressedSegment[segmentPointIndex]) {
                    segmentPointIndex--;
                }
                while (segmentPointIndex >= 0)
                {
                    buffer.AddPoint(decomressedSegment[segmentPointIndex--]);
                }
            }
            finally
            {
                segment.UnlockPoints();
            }
        } // _AppendSegmentReverse

        /// <summary>
        /// Squared distances avoid Sqrt. They are compared against Tolerance².
        /// </summary>
        private double _SqrDist(PointD first, PointD second)
        {
            double dx = second.X - first.X;
            double dy = second.Y - first.Y;
            return dx*dx + dy*dy;
        }

        /// <summary>
        /// Описывает свойства конца линии. Каждая линия имеет два эндинга - начальная и конечная точка.
        /// </summary>
        private struct Ending
        {
            /// <summary>
            /// Координаты точки
            /// </summary>
            public PointD Point { get; set; }

            /// <summary>
            /// Индекс объекта на слое, к которому принадлежит данный конец линии
            /// </summary>
            public Int32 PrimitiveIndex { get; set; }

            /// <summary>
            /// Индекс части в примитиве, к которой принадлежит данный конец линии
            /// </summary>
            public Int32 PartIndex { get; set; }

            /// <summary>
            /// Является данный конец линии начальной или конечной точкой внутри линии.
            /// </summary>
            public Boolean IsStart { get; set; }

            /// <summary>
            /// Длина линии
            /// </summary>
            public float Length { get; set; }
            
            /// <summary>
            /// Индекс противоположного эндинга. (Конец линии является начальной точкой, а начало линии - конечной)
            /// </summary>
            public Int32 OppositeEndingIndex { get; set; }
            
            /// <summary>
            /// Индекс эндинга, к которому присоединена данная линия
            /// </summary>
            public Int32 JoinedEndingIndex { get; set; }

            /// <summary>
            /// Флаг того, что эндинг использован
            /// </summary>
            public Boolean IsUsed { get; set; }

            /// <summary>
            /// Начало и конец линии в массиве соседей линии
            /// This field is specifed only in case when there's at least one neighbour point for the current one.
            /// But it may be zero-length (i.e. for i-th sequential point the neighbour may not be found although 
            /// there's neighbour point for i-1-th one). Therefore, we must distinguish it in some sense. Start = End = 0 is a good choice
            /// (because there's 1-element case at least when StartIndex=0 EndIndex=1).
            /// </summary>
            public IntervalI NeighboursInterval { get; set; }
        } // struct Ending

    } // class LineJoinUtility
} // namespace Cylevo.InterMap.Utilities
