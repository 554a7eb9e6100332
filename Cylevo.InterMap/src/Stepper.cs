/*
 * Moves a position along a curve running at the signed offset m_fltDistance beside a polyline, in
 * steps of a given length, and searches along it for the spot nearest a target point. A position
 * is a point plus the index of its segment, where segment i runs from vertex i-1 to vertex i;
 * between segments the curve follows an arc of radius |m_fltDistance| around the shared vertex,
 * tracked by m_isCurRound. Where shifted segments cross, the stepper jumps to the farthest
 * crossing segment, cached in m_iNextLine and m_iPrevLine and marked current by m_iDirectionFlags.
 * Callers place it with a positioning method or Position before stepping.
 */
using System;
using System.Drawing;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap
{
    internal class Stepper
    {
        #region Constants
        /// <summary>
        /// Sentinel meaning no crossing segment was found for m_iNextLine or m_iPrevLine.
        /// </summary>
        private const int   LINE_NONE               = int.MinValue;
        private const int   ACTIVE_DIRECTION_NONE   = 0;
        /// <summary>
        /// Bits of m_iDirectionFlags: FWD set means m_iNextLine is current for this position, BWD
        /// the same for m_iPrevLine.
        /// </summary>
        private const int   ACTIVE_DIRECTION_FWD    = 1;
        private const int   ACTIVE_DIRECTION_BWD    = 2;
        private const float HALF                    = 0.5f;
        private const int   FIRST_LINE              = 1;
        private const int   FIRST_POINT             = 0;
        private const int   NEXT                    = 1;
        private const int   PREV                    = -1;
        private const int   END_LINE_OFFSET         = -1;
        #endregion

        #region Fields
        /// <summary>
        /// Polyline vertices; only the first m_iPointsCount are used, and the positioning methods
        /// need at least two.
        /// </summary>
        protected PointF[]              m_array_PointF;
        private StepperPosition         m_stepperPosition;
        protected int                   m_iPointsCount;
        protected int                   m_iNextLine;
        protected int                   m_iPrevLine;
        /// <summary>
        /// True when the position lies on the arc around vertex Index rather than on the shifted
        /// segment Index.
        /// </summary>
        protected bool                  m_isCurRound;
        private int                     m_iDirectionFlags;
        /// <summary>
        /// Signed offset; its sign picks the side and the arc direction passed to GetCross, its
        /// magnitude sets the arc radius.
        /// </summary>
        private float                   m_fltDistance;
        #endregion

        #region Constructor
        public Stepper(
            PointF[]    array_PointF,
            int         iPointsCount,
            float       fltDistance)
        {
            m_array_PointF = array_PointF;
            m_fltDistance = fltDistance;
            m_iPointsCount = iPointsCount;
            m_iDirectionFlags = 0;
        }
        #endregion

        #region Methods
        private bool _StepToNextCheckInner(
            float   fltStep,
            PointF  pointF_N)
        {
            // Reuses the cached next crossing segment unless a change of Index cleared its flag.
            if ((m_iDirectionFlags & ACTIVE_DIRECTION_FWD) == 0)
                _UpdateNextLine();
            // If the new point comes within |m_fltDistance| of the crossing segment, the stepper
            // moves onto that segment, leaves any arc and retries the full step from the stored
            // point, which is written only when no jump happens.
            if (m_iNextLine != LINE_NONE &&
                PointsHelper.GetDistance(
                pointF_N,
                m_array_PointF[m_iNextLine],
                m_array_PointF[m_iNextLine - 1]) < Math.Abs(m_fltDistance))
            {
                m_stepperPosition.Index = m_iNextLine;
                m_iDirectionFlags &= ~ACTIVE_DIRECTION_BWD;
                m_isCurRound = false;
                _UpdateNextLine();
                return StepToNext(fltStep);
            }
            m_stepperPosition.Point = pointF_N;
            return true;
        }
        /// <summary>
        /// Mirror of _StepToNextCheckInner for backward steps, testing the cached previous crossing
        /// segment with its vertices in reverse order.
        /// </summary>
        private bool _StepToPrevCheckInner(
            float   fltStep,
            PointF  pointF_N)
        {
            if ((m_iDirectionFlags & ACTIVE_DIRECTION_BWD) == 0)
                _UpdatePrevLine();
            if (m_iPrevLine != LINE_NONE &&
                PointsHelper.GetDistance(
                pointF_N,
                m_array_PointF[m_iPrevLine - 1],
                m_array_PointF[m_iPrevLine]) < Math.Abs(m_fltDistance))
            {
                m_stepperPosition.Index = m_iPrevLine;
                m_iDirectionFlags &= ~ACTIVE_DIRECTION_FWD;
                m_isCurRound = false;
                _UpdatePrevLine();
                return StepToPrev(fltStep);
            }
            m_stepperPosition.Point = pointF_N;
            return true;
        }
        private void _UpdateNextLine()
        {
            m_iDirectionFlags |= ACTIVE_DIRECTION_FWD;
            m_iNextLine = LINE_NONE;
            // On an arc vertex Index is already passed, so the search starts from the following
            // segment; Index 3 on an arc starts at i = 4.
            int i = m_stepperPosition.Index + (m_isCurRound ? NEXT : FIRST_POINT);
            // Needs segment i and segment i+1; with 5 points, i = 4 exceeds 3 and no crossing is
            // recorded.
            if (i > m_iPointsCount - 2) return;

            PointF pF_Start, pF_End;
            PointsHelper.RightShift(out pF_Start, out pF_End, m_array_PointF[i - 1], m_array_PointF[i], m_fltDistance);
            i++;
            PointF pF_StartCmp, pF_EndCmp;
            PointsHelper.RightShift(out pF_StartCmp, out pF_EndCmp, m_array_PointF[i - 1], m_array_PointF[i], m_fltDistance);
            // If the very next shifted segment does not cross, later segments are not examined at
            // all.
            if (!PointsHelper.IsCrossingRays(pF_End, pF_Start, pF_StartCmp, pF_EndCmp)) return;
            m_iNextLine = i;
            i++;
            // Scans to the last vertex and keeps overwriting, so the highest-index crossing
            // segment wins.
            for (; i < m_iPointsCount; i++)
            {
                PointsHelper.RightShift(out pF_StartCmp, out pF_EndCmp, m_array_PointF[i - 1], m_array_PointF[i], m_fltDistance);
                if (PointsHelper.IsCrossingRays(pF_End, pF_Start, pF_StartCmp, pF_EndCmp))
                    m_iNextLine = i;
            }
        }
        private void _UpdatePrevLine()
        {
            m_iDirectionFlags |= ACTIVE_DIRECTION_BWD;
            m_iPrevLine = LINE_NONE;
            // Starts from the current segment itself, because the arc at vertex Index belongs to
            // segment Index.
            int i = m_stepperPosition.Index;
            // Needs segments i and i-1 with i-1 at least 1, so Index must be 2 or more.
            if (i < FIRST_LINE + FIRST_LINE) return;

            PointF pF_Start, pF_End;
            // Vertices go in reverse order with -m_fltDistance, mirroring the forward call so the
            // shift stays on the same side.
            PointsHelper.RightShift(out pF_Start, out pF_End, m_array_PointF[i], m_array_PointF[i - 1], -m_fltDistance);
            i--;
            PointF pF_StartCmp, pF_EndCmp;
            PointsHelper.RightShift(out pF_StartCmp, out pF_EndCmp, m_array_PointF[i], m_array_PointF[i - 1], -m_fltDistance);
            if (!PointsHelper.IsCrossingRays(pF_End, pF_Start, pF_StartCmp, pF_EndCmp)) return;
            m_iPrevLine = i;
            i--;
            // Scans down to segment 1, so the lowest-index crossing segment wins.
            for (; i > 0; i--)
            {
                PointsHelper.RightShift(out pF_StartCmp, out pF_EndCmp, m_array_PointF[i], m_array_PointF[i - 1], -m_fltDistance);
                if (PointsHelper.IsCrossingRays(pF_End, pF_Start, pF_StartCmp, pF_EndCmp))
                    m_iPrevLine = i;
            }
        }
        /// <summary>
        /// Возвращает смещение от точки, к которой относится позиция
        /// </summary>
        public float MoveToPoint(
            PointF  pointF,
            float   fltMaxPrevOffset,
            float   fltMaxNextOffset,
            float   fltMaxStep,
            float   fltMinStep)
        {
            // Kept so the backward scan begins from the same place as the forward scan.
            StepperPosition stepperPosition_Start = m_stepperPosition;
            StepperPosition stepperPosition_Best = m_stepperPosition;
            float fltBestDistance = float.MaxValue;
            float fltBestOffset = 0;

            // A minimal step forward and back before the first measurement; if the forward step
            // fails at the end, no backward step is taken.
            if (StepToNext(fltMinStep))
                StepToPrev(fltMinStep);
            float fltTemp = PointsHelper.GetSqDistance(pointF, m_stepperPosition.Point);
            if (fltTemp < fltBestDistance)
            {
                fltBestDistance = fltTemp;
                stepperPosition_Best = m_stepperPosition;
                fltBestOffset = 0;
            }

            //Проверка вперед
            for (float fltOffset = 0; fltOffset <= fltMaxNextOffset; fltOffset += fltMaxStep)
            {
                // Recorded offsets are fltOffset + fltMaxStep, so step 10 with fltMaxNextOffset 25
                // visits 10, 20 and 30, one step past the limit; a failed step at the polyline end
                // stops the scan.
                if (!StepToNext(fltMaxStep)) break;
                fltTemp = PointsHelper.GetSqDistance(pointF, m_stepperPosition.Point);
                if (fltTemp < fltBestDistance)
                {
                    fltBestDistance = fltTemp;
                    stepperPosition_Best = m_stepperPosition;
                    fltBestOffset = fltOffset + fltMaxStep;
                }
            }

            // The Position setter also clears both crossing caches and recomputes the arc flag for
            // the restored point.
            Position = stepperPosition_Start;
            //Проверка назад
            for (float fltOffset = 0; fltOffset <= fltMaxPrevOffset; fltOffset += fltMaxStep)
            {
                if (!StepToPrev(fltMaxStep)) break;
                fltTemp = PointsHelper.GetSqDistance(pointF, m_stepperPosition.Point);
                if (fltTemp < fltBestDistance)
                {
                    fltBestDistance = fltTemp;
                    stepperPosition_Best = m_stepperPosition;
                    // Backward samples are recorded as negative offsets, e.g. -10 and -20.
                    fltBestOffset = - fltOffset - fltMaxStep;
                }
            }

            Position = stepperPosition_Best;

            //Уточнение положения
            for (float fltStep = fltMaxStep * HALF; fltStep >= fltMinStep; fltStep *= HALF)
            {
                //Сравнение вперед
                if (!StepToNext(fltStep))
                    fltTemp = float.MaxValue;
                fltTemp = PointsHelper.GetSqDistance(pointF, m_stepperPosition.Point);
                // The step halves each round while it is at least fltMinStep, so maxStep 10 with
                // minStep 1 tries 5, 2.5 and 1.25; a forward move is kept only if closer and
                // inside fltMaxNextOffset, and continue makes it the centre of the next round.
                if (fltTemp < fltBestDistance && fltBestOffset + fltStep < fltMaxNextOffset)
                {
                    fltBestDistance = fltTemp;
                    stepperPosition_Best = m_stepperPosition;
                    fltBestOffset += fltStep;
                    continue;
                }
                // Stepping back twice the step tests the point fltStep behind the centre.
                if (!StepToPrev(fltStep + fltStep))
                    fltTemp = float.MaxValue;
                fltTemp = PointsHelper.GetSqDistance(pointF, m_stepperPosition.Point);
                if (fltTemp < fltBestDistance && fltBestOffset - fltStep > -fltMaxPrevOffset)
                {
                    fltBestDistance = fltTemp;
                    stepperPosition_Best = m_stepperPosition;
                    fltBestOffset -= fltStep;
                    continue;
                }
                // Neither side was better, so the stepper returns to the centre.
                StepToNext(fltStep);
            }

            Position = stepperPosition_Best;
            // Positive means ahead of the start position, negative behind it.
            return fltBestOffset;
        }
        public PointF StartPosition()
        {
            m_stepperPosition.Point = m_array_PointF[FIRST_POINT];
            m_stepperPosition.Point += VectorF.GetRightNormal(m_array_PointF[1], m_array_PointF[0]) * m_fltDistance;
            m_stepperPosition.Index = FIRST_LINE;
            // The stored position is shifted off the first vertex and the caches are reset, while
            // the returned value is the unshifted vertex.
            Position = m_stepperPosition;
            return m_array_PointF[FIRST_POINT];
        }
        public PointF EndPosition()
        {
            m_stepperPosition.Point = m_array_PointF[m_iPointsCount + END_LINE_OFFSET];
            m_stepperPosition.Point += VectorF.GetRightNormal(m_array_PointF[m_iPointsCount + END_LINE_OFFSET], m_array_PointF[m_iPointsCount + END_LINE_OFFSET + PREV]) * m_fltDistance;
            // Index of the last segment, which needs at least two points.
            m_stepperPosition.Index = m_iPointsCount + END_LINE_OFFSET;
            Position = m_stepperPosition;
            return m_array_PointF[m_iPointsCount + END_LINE_OFFSET];
        }
        public PointF CenterPosition()
        {
            float fltLength = 0;
            // Total polyline length, halved below into the target distance from the first vertex.
            for (int i = 1; i < m_iPointsCount; i++)
                fltLength += PointsHelper.GetDistance(m_array_PointF[i], m_array_PointF[i - 1]);
            fltLength *= HALF;
            float fltCurrentLength;
            for (int i = 1; i < m_iPointsCount; i++)
            {
                fltCurrentLength = PointsHelper.GetDistance(m_array_PointF[i], m_array_PointF[i - 1]);
                // Lengths 3, 4 and 5 give target 6: after subtracting 3, the remaining 3 falls in
                // the 4-long second segment at fraction 3/4, Index 2; a remainder equal to a
                // segment's length moves on to the next one.
                if ((fltLength - fltCurrentLength) < 0)
                {
                    PointF pointF = PointsHelper.Interpolate(m_array_PointF[i - 1], m_array_PointF[i], fltLength / fltCurrentLength);
                    m_stepperPosition.Point = pointF;
                    m_stepperPosition.Point += VectorF.GetRightNormal(m_array_PointF[i - 1], m_array_PointF[i]) * m_fltDistance;
                    m_stepperPosition.Index = i;
                    Position = m_stepperPosition;
                    return pointF;
                }
                fltLength -= fltCurrentLength;
            }
            // Reached when no segment holds the midpoint, e.g. fewer than two points or a polyline
            // of zero length.
            throw new Exception("Невозможно найти центр реки.");
        }
        public void ToStartOfLine(int iIndex)
        {
            m_stepperPosition.Index = iIndex;
            // The point is the unshifted start vertex, and unlike the Position setter the crossing
            // caches and arc flag are left as they were.
            m_stepperPosition.Point = m_array_PointF[iIndex - 1];
        }
        public bool StepToNext(float fltStep)
        {
            // Past the last segment the index is pulled back by one and the step reports failure.
            if (m_stepperPosition.Index >= m_iPointsCount)
            {
                m_stepperPosition.Index--;
                return false;
            }
            PointF pF_Cross;
            if (m_isCurRound)
            {
                // On an arc, move fltStep along the circle around vertex Index; the result is kept
                // while a next segment exists and ScaleMul against that segment stays negative.
                if (m_stepperPosition.Index + NEXT < m_iPointsCount &&
                    PointsHelper.GetCross(
                    out pF_Cross,
                    m_stepperPosition.Point,
                    fltStep,
                    m_array_PointF[m_stepperPosition.Index],
                    Math.Abs(m_fltDistance),
                    m_fltDistance >= 0) &&
                    AnglesHelper.ScaleMul(
                    pF_Cross,
                    m_array_PointF[m_stepperPosition.Index],
                    m_array_PointF[m_stepperPosition.Index + NEXT]) < 0)
                    return _StepToNextCheckInner(fltStep, pF_Cross);
                // The arc is finished, so stepping continues on the following segment, and the
                // backward cache no longer applies.
                m_isCurRound = false;
                m_stepperPosition.Index++;
                m_iDirectionFlags &= ~ACTIVE_DIRECTION_BWD;
                if (m_stepperPosition.Index >= m_iPointsCount)
                {
                    m_stepperPosition.Index--;
                    return false;
                }
            }
            PointF pF_Start, pF_End;
            // Offset copy of segment Index along which the step is taken.
            PointsHelper.RightShift(out pF_Start, out pF_End, m_array_PointF[m_stepperPosition.Index - 1], m_array_PointF[m_stepperPosition.Index], m_fltDistance);
            if (!PointsHelper.AdvancedGetCross(
                out pF_Cross,
                pF_Start,
                pF_End,
                m_stepperPosition.Point,
                fltStep))
            {
                // The step ran past the segment end: jump to the farthest crossing segment if one
                // exists, otherwise enter the arc around vertex Index; each recursion moves Index
                // forward or switches onto the arc, which advances Index when it cannot be used.
                if ((m_iDirectionFlags & ACTIVE_DIRECTION_FWD) == 0)
                    _UpdateNextLine();
                if (m_iNextLine != LINE_NONE)
                {
                    m_stepperPosition.Index = m_iNextLine;
                    m_iDirectionFlags &= ~ACTIVE_DIRECTION_BWD;
                    _UpdateNextLine();
                    return StepToNext(fltStep);
                }
                m_isCurRound = true;
                _UpdateNextLine();
                return StepToNext(fltStep);
            }
            return _StepToNextCheckInner(fltStep, pF_Cross);
        }
        public bool StepToPrev(float fltStep)
        {
            // Before the first segment the index is pushed forward by one and the step reports
            // failure.
            if (m_stepperPosition.Index < 1)
            {
                m_stepperPosition.Index++;
                return false;
            }
            PointF pF_Cross;
            if (m_isCurRound)
            {
                // Backward arc around vertex Index toward the previous vertex, with the direction
                // flag set from m_fltDistance <= 0 instead of >= 0.
                if (m_stepperPosition.Index > 0 &&
                    PointsHelper.GetCross(
                    out pF_Cross,
                    m_stepperPosition.Point,
                    fltStep,
                    m_array_PointF[m_stepperPosition.Index],
                    Math.Abs(m_fltDistance),
                    m_fltDistance <= 0) &&
                    AnglesHelper.ScaleMul(
                    pF_Cross,
                    m_array_PointF[m_stepperPosition.Index],
                    m_array_PointF[m_stepperPosition.Index - 1]) < 0)
                    return _StepToPrevCheckInner(fltStep, pF_Cross);
                // Unlike StepToNext, Index stays: the arc at vertex Index belongs to segment
                // Index, which is walked backward next.
                m_isCurRound = false;
                m_iDirectionFlags &= ~ACTIVE_DIRECTION_FWD;
                if (m_stepperPosition.Index < 1)
                {
                    m_stepperPosition.Index++;
                    return false;
                }
            }
            PointF pF_Start, pF_End;
            // Segment Index reversed with -m_fltDistance, so the step runs from its end toward its
            // start on the same side.
            PointsHelper.RightShift(out pF_Start, out pF_End, m_array_PointF[m_stepperPosition.Index], m_array_PointF[m_stepperPosition.Index - 1], -m_fltDistance);
            if (!PointsHelper.AdvancedGetCross(
                out pF_Cross,
                pF_Start,
                pF_End,
                m_stepperPosition.Point,
                fltStep))
            {
                if ((m_iDirectionFlags & ACTIVE_DIRECTION_BWD) == 0)
                    _UpdatePrevLine();
                if (m_iPrevLine != LINE_NONE)
                {
                    m_stepperPosition.Index = m_iPrevLine;
                    m_iDirectionFlags &= ~ACTIVE_DIRECTION_FWD;
                    _UpdatePrevLine();
                    return StepToPrev(fltStep);
                }
                // With no crossing, drop to segment Index-1 and walk back around the arc at its
                // end vertex.
                m_stepperPosition.Index--;
                m_iDirectionFlags &= ~ACTIVE_DIRECTION_FWD;
                m_isCurRound = true;
                _UpdatePrevLine();
                return StepToPrev(fltStep);
            }
            return _StepToPrevCheckInner(fltStep, pF_Cross);
        }
        /// <summary>
        /// Keeps Index and rebuilds the point from the perpendicular foot on segment Index when the
        /// point projects onto it, otherwise from vertex Index along the vertex-to-point direction.
        /// </summary>
        public StepperPosition IversePosition(StepperPosition stepperPosition)
        {
            StepperPosition result = stepperPosition;
            // Both branches apply the offset against the chosen direction with magnitude
            // |m_fltDistance|: a negative distance is added, a positive one subtracted.
            if (m_fltDistance < 0)
            {
                if (PointsHelper.IsCrossingPerpendicular(result.Point, m_array_PointF[result.Index - 1], m_array_PointF[result.Index]))
                {
                    VectorF vectorF = VectorF.GetLeftNormal(m_array_PointF[result.Index - 1], m_array_PointF[result.Index]);
                    result.Point = PointsHelper.GetPerpendicularInf(stepperPosition.Point, m_array_PointF[result.Index - 1], m_array_PointF[result.Index]) + vectorF * m_fltDistance;
                }
                else
                {
                    result.Point = m_array_PointF[result.Index];
                    VectorF vectorF = VectorF.GetBaseVector(
                        m_array_PointF[result.Index],
                        stepperPosition.Point);
                    result.Point += vectorF * m_fltDistance;
                }
            }
            else
            {
                if (PointsHelper.IsCrossingPerpendicular(result.Point, m_array_PointF[result.Index - 1], m_array_PointF[result.Index]))
                {
                    VectorF vectorF = VectorF.GetRightNormal(m_array_PointF[result.Index - 1], m_array_PointF[result.Index]);
                    result.Point = PointsHelper.GetPerpendicularInf(stepperPosition.Point, m_array_PointF[result.Index - 1], m_array_PointF[result.Index]) - vectorF * m_fltDistance;
                }
                else
                {
                    result.Point = m_array_PointF[result.Index];
                    VectorF vectorF = VectorF.GetBaseVector(
                        m_array_PointF[result.Index],
                        stepperPosition.Point);
                    result.Point -= vectorF * m_fltDistance;
                }
            }
            return result;
        }
        #endregion

        #region Properties
        public StepperPosition Position
        {
            get { return m_stepperPosition; }
            set
            {
                m_stepperPosition = value;
                // Any assignment invalidates both crossing caches, which the next step recomputes
                // on demand.
                m_iDirectionFlags = ACTIVE_DIRECTION_NONE;
                // The arc flag comes from the point's relation to vertices Index and Index-1, so
                // Index must be at least 1.
                m_isCurRound = AnglesHelper.ScaleMul(
                    m_stepperPosition.Point,
                    m_array_PointF[m_stepperPosition.Index],
                    m_array_PointF[m_stepperPosition.Index - 1]) < 0;
            }
        }
        #endregion
    }
}
