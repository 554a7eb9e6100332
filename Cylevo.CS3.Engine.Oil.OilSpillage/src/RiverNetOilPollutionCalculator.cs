/*
 * Estimates how spilled oil spreads downstream through a river network from one joint. Calculate
 * works through a queue of joints: along each outflow segment the volume decays exponentially at a
 * rate set by river width, and travel time grows with segment length over flow speed. The queue,
 * joint map and segment set hold the state for one call, and the finally block empties them, so
 * one instance can be reused but its calls must not overlap. The result is copies of the reached
 * joints, with their links trimmed to polluted segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.CS3.Model.Oil.OilSpillage;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public class RiverNetOilPollutionCalculator
    {
        private const double SECONDS_PER_HOUR = 3600;
        private const double METERS_PER_KILOMETER = 1000;

        /// <summary>
        /// Joints whose pollution point changed and whose outflow segments must be propagated
        /// again.
        /// </summary>
        private PriorityQueue<double, PollutedRiverNetJoint> _Queue =
            new PriorityQueue<double, PollutedRiverNetJoint>();

        /// <summary>
        /// Maps each original joint to its single polluted copy, so a joint reached by several
        /// paths updates one record.
        /// </summary>
        private Dictionary<RiverNetJoint, PollutedRiverNetJoint> _PollutedJoints =
            new Dictionary<RiverNetJoint, PollutedRiverNetJoint>();

        /// <summary>
        /// Segments along which the oil stayed above MinVolume; used at the end to prune joint
        /// links.
        /// </summary>
        private HashSet<RiverNetSegment> _PollutedSegments = new HashSet<RiverNetSegment>();

        /// <summary>
        /// Propagation along a segment stops when the volume left at its end is at or below this
        /// threshold.
        /// </summary>
        public double MinVolume { get; set; } = 1;

        public string RiverWidthFieldName { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverWidthField;

        public string RiverDepthFieldName { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverDepthField;

        public string RiverSpeedFieldName { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverVelocityField;

        /// <summary>
        /// These defaults are used when a segment lacks the matching field, the field name is
        /// empty, or the stored value is zero.
        /// </summary>
        public double DefaultRiverWidth { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageWidth;

        public double DefaultRiverDepth { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageDepth;

        public double DefaultRiverSpeed { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageStreamSpeed;

        public PollutedRiverNetJoint[] Calculate(RiverNetSegment[] riverNetSegments,
            RiverNetJoint pollutionStartJoint, double oilVolume)
        {
            double negatedVolume = 0;
            PollutedRiverNetJoint riverNetJoint = null;

            try
            {
                var pollutedJoint = _GetOrCreatePollutedRiverNetJoint(pollutionStartJoint);
                pollutedJoint.OilPollutionPoint = new RiverOilPollutionPoint()
                {
                    Volume = oilVolume,
                    Pos = 0,
                    Time = 0
                };

                // Priority is the negated volume, so the queue order follows volume rather than
                // distance; the dequeued key lands in negatedVolume.
                _Queue.Enqueue(-pollutedJoint.OilPollutionPoint.Volume, pollutedJoint);

                while (_Queue.Count > 0)
                {
                    // The code below reads the joint's current point rather than the dequeued key,
                    // so a joint queued more than once is processed with its latest volume.
                    _Queue.Dequeue(out negatedVolume, out riverNetJoint);

                    if (riverNetJoint.OutflowSegments == null)
                    {
                        continue;
                    }

                    foreach (var segment in riverNetJoint.OutflowSegments)
                    {
                        double riverWidth = GetRiverWidth(segment);
                        double riverSpeed = GetRiverSpeed(segment);

                        double kk = _GetAdsorptionCoefficient(riverWidth);
                        double length = (segment.Length / METERS_PER_KILOMETER);

                        double remainingVolume = riverNetJoint.OilPollutionPoint.Volume;
                        // Time is stored in hours. It is turned into seconds here so that segment
                        // length over speed can be added, and it is converted back when stored.
                        double time = riverNetJoint.OilPollutionPoint.Time * SECONDS_PER_HOUR;
                        double pos = riverNetJoint.OilPollutionPoint.Pos;

                        // Decay gives remaining = volume * exp(-kk * km). For example, width 5 m
                        // gives kk 0.5, and a 2000 m segment is 2 km; exp(-1) is about 0.368, so
                        // 100 units leave about 36.8.
                        double diff = (1 - Math.Exp(-kk * length)) * remainingVolume;
                        remainingVolume -= diff;

                        // Only a volume strictly above MinVolume continues; a segment whose end
                        // falls to the threshold is neither marked nor followed.
                        if (!(remainingVolume <= MinVolume))
                        {
                            _PollutedSegments.Add(segment);

                            time += segment.Length / riverSpeed;//sum time;
                            pos += segment.Length;//sum  total distance;

                            var nextJoint = _GetOrCreatePollutedRiverNetJoint(segment.End);
                            if (nextJoint.OilPollutionPoint == null)
                            {
                                nextJoint.OilPollutionPoint = new RiverOilPollutionPoint();
                            }

                            // A joint keeps the largest volume that reaches it and is requeued
                            // only when that volume strictly increases. Volume cannot grow along a
                            // segment of non-negative length, so cycles cannot requeue joints
                            // forever.
                            if (nextJoint.OilPollutionPoint.Volume < remainingVolume)
                            {
                                nextJoint.OilPollutionPoint.Volume = remainingVolume;
                                nextJoint.OilPollutionPoint.Time = time / SECONDS_PER_HOUR;
                                nextJoint.OilPollutionPoint.Pos = pos;

                                nextJoint.OilPollutionPoint.Segment = null;

                                _Queue.Enqueue(-remainingVolume, nextJoint);
                            }
                        }
                    }
                }

                // Links are trimmed to polluted segments so the returned joints describe only the
                // path the oil took. Inflows that carried no oil are dropped, and so is any
                // outflow that fell below MinVolume.
                foreach (var pollutedRiverNetJoint in _PollutedJoints.Values)
                {
                    if (pollutedRiverNetJoint.InflowSegments != null)
                    {
                        pollutedRiverNetJoint.InflowSegments = pollutedRiverNetJoint.InflowSegments.Where(
                            segment => _PollutedSegments.Contains(segment)).ToArray();
                    }

                    if (pollutedRiverNetJoint.OutflowSegments != null)
                    {
                        pollutedRiverNetJoint.OutflowSegments = pollutedRiverNetJoint.OutflowSegments.Where(
                            segment => _PollutedSegments.Contains(segment)).ToArray();
                    }
                }

                return _PollutedJoints.Values.ToArray();
            }
            finally
            {
                // Clearing here, even after an exception, lets the next calculation start from
                // empty state.
                _Queue.Clear();
                _PollutedJoints.Clear();
                _PollutedSegments.Clear();
            }
        }

        public double GetRiverWidth(RiverNetSegment segment)
        {
            double value;
            // A missing field, an empty field name and a stored zero all fall back to the default.
            // Other values, negative ones included, are returned as read.
            if (!string.IsNullOrEmpty(RiverWidthFieldName) &&
                segment.MapObject.Semantics.TryGetValue<double>(RiverWidthFieldName, out value))
            {
                if (value == 0)
                {
                    return DefaultRiverWidth;
                }
                return value;
            }
            return DefaultRiverWidth;
        }

        public double GetRiverDepth(RiverNetSegment segment)
        {
            double value;
            // Uses the same fallback rules as GetRiverWidth, with the depth field and default.
            if (!string.IsNullOrEmpty(RiverDepthFieldName) &&
                segment.MapObject.Semantics.TryGetValue<double>(RiverDepthFieldName, out value))
            {
                if (value == 0)
                {
                    return DefaultRiverDepth;
                }
                return value;
            }
            return DefaultRiverDepth;
        }

        public double GetRiverSpeed(RiverNetSegment segment)
        {
            double value;
            // Uses the same fallback rules as GetRiverWidth, with the speed field and default.
            if (!string.IsNullOrEmpty(RiverSpeedFieldName) &&
                segment.MapObject.Semantics.TryGetValue<double>(RiverSpeedFieldName, out value))
            {
                if (value == 0)
                {
                    return DefaultRiverSpeed;
                }
                return value;
            }
            return DefaultRiverSpeed;
        }

        private PollutedRiverNetJoint _GetOrCreatePollutedRiverNetJoint(RiverNetJoint riverNetJoint)
        {
            PollutedRiverNetJoint pollutedJoint;
            if (_PollutedJoints.TryGetValue(riverNetJoint, out pollutedJoint))
            {
                return pollutedJoint;
            }

            // The arrays are cloned so the pruning in Calculate changes only the copy's links,
            // never the input joint's arrays.
            pollutedJoint = new PollutedRiverNetJoint()
            {
                Point = riverNetJoint.Point,
                Index = riverNetJoint.Index,
                Offset = riverNetJoint.Offset,
                InflowSegments = (RiverNetSegment[])riverNetJoint.InflowSegments?.Clone(),
                OutflowSegments = (RiverNetSegment[])riverNetJoint.OutflowSegments?.Clone()
            };
            _PollutedJoints[riverNetJoint] = pollutedJoint;
            return pollutedJoint;
        }

        private double _GetAdsorptionCoefficient(double riverWidth)
        {
            // Denominator grows linearly with width: 2 at 5 m, 100 at 50 m, so narrow rivers
            // absorb far more per kilometre. Widths below 5 m are held at the 5 m value of 2.
            double denominator = Math.Max(2, 2 + 98 * (riverWidth - 5) / 45);
            // For example, width 27.5 m gives a denominator of 2 + 98 * 22.5 / 45 = 51, so about
            // 0.0196 per kilometre.
            return 1 / denominator;
        }
    }
}
