/*
 * Reorders river network joints, or segments, in place so that every joint comes after the joints
 * upstream of it. An iterative depth-first search follows each joint's InflowSegments back to
 * their Start joints. A joint is appended to _Buffer only after all of those upstream joints are
 * finished. The segment overload first collects the distinct end joints of the segments and sorts
 * them. It then rewrites the list with each joint's outflow segments that were in the input. Both
 * overloads keep their scratch state in shared instance fields, cleared in finally blocks, so one
 * instance serves one Sort at a time.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
	public class RiverNetTopologicalSorter
	{
		public static readonly RiverNetTopologicalSorter Instance = new RiverNetTopologicalSorter();
		private List<RiverNetJoint> _Joints = new List<RiverNetJoint>();
		private Dictionary<RiverNetJoint, int> _JointIndex = new Dictionary<RiverNetJoint, int>();
		private List<RiverNetJoint> _Buffer = new List<RiverNetJoint>();
		private Stack<JointVisit> _Stack = new Stack<JointVisit>();
		/// <summary>
		/// One state per joint, indexed like _Joints; it is allocated per Sort and dropped in
		/// finally.
		/// </summary>
		private JointStates[] _JointStates;

		/// <summary>
		/// When true, reaching a joint still on the current search path (a cycle) is skipped; when
		/// false, it throws.
		/// </summary>
		public bool IsIgnoreCycles { get; set; } = true;

		public void Sort(IList<RiverNetSegment> riverNetSegments)
		{
			try
			{
				_BuildJointList(_Joints, _JointIndex, riverNetSegments);

				var n = _Joints.Count;
				_JointStates = new JointStates[n];

				_Buffer.Clear();
				for (var i = 0; i < n; i++)
				{
					if (_JointStates[i] == JointStates.White)
						_DepthFirstSearch(i);
				}

				// The set keeps only segments from the input; outflow segments of a joint that
				// were not passed in are skipped.
				var segmentsSet = new HashSet<RiverNetSegment>();
				foreach (var segment in riverNetSegments)
					segmentsSet.Add(segment);

				// j counts the slots written so far. Example: segments AB and BC give joints A, B,
				// C in that order, and the list is rewritten as AB, BC.
				var j = 0;
				for (var i = 0; i < n; i++)
				{
					var joint = _Buffer[i];
					if(joint.OutflowSegments != null)
						foreach (var outflowSegment in joint.OutflowSegments)
						{
							if (segmentsSet.Contains(outflowSegment))
							{
								riverNetSegments[j] = outflowSegment;
								j++;
							}
						}
				}
			}
			finally
			{
				_Joints.Clear();
				_JointIndex.Clear();
				_Buffer.Clear();
				_JointStates = null;
			}
		}

		public void Sort(IList<RiverNetJoint> riverNetJoints)
		{
			try
			{
				_Joints.Clear();
				_JointIndex.Clear();

				_Joints.AddRange(riverNetJoints);
				// Dictionary.Add throws on a repeated joint, and that is rethrown as
				// ArgumentException naming riverNetJoints.
				try
				{
					for (var i = 0; i < _Joints.Count; i++)
						_JointIndex.Add(_Joints[i], i);
				}
				catch
				{
					throw new ArgumentException("Список riverNetJoints не должен содержать дублирования одних и тех же элементов", nameof(riverNetJoints));
				}

				var n = _Joints.Count;
				_JointStates = new JointStates[n];

				_Buffer.Clear();
				for (var i = 0; i < n; i++)
				{
					if (_JointStates[i] == JointStates.White)
						_DepthFirstSearch(i);
				}

				// Each joint turns Black exactly once and is appended then, so _Buffer has n
				// entries and fills the whole list.
				for (var i = 0; i < n; i++)
				{
					riverNetJoints[i] = _Buffer[i];
				}
			}
			finally
			{
				_Joints.Clear();
				_JointIndex.Clear();
				_Buffer.Clear();
				_JointStates = null;
			}
		}

		/// <summary>
		/// Gives each distinct Start and End joint an index in first-seen order, clearing the lists
		/// first.
		/// </summary>
		private void _BuildJointList(List<RiverNetJoint> joints, Dictionary<RiverNetJoint, int> jointIndex, IList<RiverNetSegment> segments)
		{
			joints.Clear();
			jointIndex.Clear();
			foreach (var segment in segments)
			{
				if (!jointIndex.ContainsKey(segment.Start))
				{
					var n = joints.Count;
					joints.Add(segment.Start);
					jointIndex[segment.Start] = n;
				}

				if (!jointIndex.ContainsKey(segment.End))
				{
					var n = joints.Count;
					joints.Add(segment.End);
					jointIndex[segment.End] = n;
				}
			}
		}

		/// <summary>
		/// On a first visit the joint turns Gray and is pushed back with IsVisited set, beneath its
		/// upstream joints. It is therefore popped and appended only after all of them.
		/// </summary>
		private void _DepthFirstSearch(int start)
		{
			_Stack.Clear();
			_Stack.Push(new JointVisit() { VertexIndex = start, IsVisited = false });
			while (_Stack.Count > 0)
			{
				var visit = _Stack.Pop();
				var index = visit.VertexIndex;
				var state = _JointStates[index];
				var joint = _Joints[index];

				if (visit.IsVisited)
				{
					_Buffer.Add(joint);
					_JointStates[index] = JointStates.Black;
					continue;
				}
				if (state == JointStates.White)
				{
					visit.IsVisited = true;
					_Stack.Push(visit);
					_JointStates[index] = JointStates.Gray;

					if(joint.InflowSegments != null)
						foreach (var segment in joint.InflowSegments)
						{
							// Every Start of an inflow segment must be in _JointIndex, or this
							// lookup throws KeyNotFoundException.
							var edgeIndex = _JointIndex[segment.Start];
							_Stack.Push(new JointVisit() { VertexIndex = edgeIndex, IsVisited = false });
						}
				}
				else if (state == JointStates.Black)
				{
				}
				else if (state == JointStates.Gray)
				{
					// Gray means the joint is still on the current path, so reaching it again
					// closes a cycle.
					if (!IsIgnoreCycles)
						throw new Exception("Граф содержит цикл");
				}
				else
				{
					throw new Exception();
				}
			}
		}

		/// <summary>
		/// White means not reached; Gray means expanded and waiting for its upstream joints; Black
		/// means appended to _Buffer.
		/// </summary>
		private enum JointStates : byte
		{
			White,
			Gray,
			Black,
		}
		
		/// <summary>
		/// IsVisited false is a first arrival; true is the marker that appends the joint once its
		/// upstream joints are done.
		/// </summary>
		private struct JointVisit
		{
			public int VertexIndex;
			public bool IsVisited;
		}
	}
}
