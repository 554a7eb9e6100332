using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Выполняет последовательный обход участков и вершин гидросети в порядке вход-устье
	/// </summary>
	public class RiverNetTopologicalProcedureExecutor<TJoint> where TJoint : RiverNetJoint
	{
		/// <summary>
		/// Выполняет последовательный обход участков и вершин гидросети в порядке вход-устье
		/// </summary>
		/// <param name="riverNetJoints">Вершины гидросети, подлежащие обходу</param>
		/// <param name="procedure">Процедура расчёта</param>
		/// <param name="startJoint">Необязательная вершина обхода. Если не задана, обход начинается с вершин-истоков рек</param>
		public void CalculateForward(
			IEnumerable<TJoint> riverNetJoints, 
			IRiverNetJointCalculationProcedure<TJoint> procedure,
			TJoint startJoint = null)
		{
			try
			{
				// Topological order gives each joint an index, used as queue priority so a joint
				// is handled after everything upstream of it.
				var arr = riverNetJoints.ToArray();
				(new RiverNetTopologicalSorter()).Sort(arr);
				for (int i = 0; i < arr.Length; i++)
				{
					_JointIndex[arr[i]] = i;
				}

				if (startJoint == null)
				{
					// Для каждой вершины - истока планируется обработка
					for (int i = 0; i < arr.Length; i++)
					{
						var joint = arr[i];
						if (joint.InflowSegments == null || joint.InflowSegments.Length == 0)
						{
							// Sources are reported before any segment is processed.
							_Queue.Enqueue(i, joint);
							procedure.ProcessStartJoint(joint);
						}
					}
				}
				else
				{
					if (Array.IndexOf(arr, startJoint) == -1)
					{
						throw new ArgumentException("Начальная вершина не входит в список вершин",
							nameof(startJoint));
					}

					// Для заданной вершины планируется обработка
					procedure.ProcessStartJoint(startJoint);
					
					// Если вершина имеет выходящие участки, то их вершины планируются для обработки
					if (startJoint.OutflowSegments != null)
					{
						foreach (var segment in startJoint.OutflowSegments)
						{
							_Queue.Enqueue(_JointIndex[segment.End], (TJoint)segment.End);
						}
					}
				}

				while (_Queue.Count > 0)
				{
					int priority = 0;
					TJoint joint = null;

					_Queue.Dequeue(out priority, out joint);

					// The sort index serves as the visit key, so a joint reached along several
					// paths is processed once.
					if (_VisitedJoints.Contains(priority))
					{
						continue;
					}

					_VisitedJoints.Add(priority);

					// Если вершина имеет входящие участки, то выполняется обработка этих участков
					if (joint.InflowSegments != null)
					{
						foreach (var parentSegment in joint.InflowSegments)
						{
							// Every inflowing segment is processed when its lower joint is taken,
							// even if it starts outside the given start joint's area.
							procedure.ProcessSegment((TJoint)parentSegment.Start, joint, parentSegment);
						}
					}

					// Если вершина имеет выходящие участки, то их вершины планируются для обработки
					if (joint.OutflowSegments != null)
					{
						foreach (var segment in joint.OutflowSegments)
						{
							_Queue.Enqueue(_JointIndex[segment.End], (TJoint)segment.End);
						}
					}
				}
			}
			finally
			{
				_Queue.Clear();
				_VisitedJoints.Clear();
				_JointIndex.Clear();
			}
		}

		/// <summary>
		/// Выполняет последовательный обход участков и вершин гидросети в порядке устье-вход
		/// </summary>
		/// <param name="riverNetJoints">Вершины гидросети, подлежащие обходу</param>
		/// <param name="procedure">Процедура расчёта</param>
		/// <param name="endJoint">Необязательная вершина обхода. Если не задана, обход начинается с вершин-устьев рек</param>
		public void CalculateBackward(
			IEnumerable<TJoint> riverNetJoints,
			IRiverNetJointCalculationProcedure<TJoint> procedure,
			TJoint endJoint = null)
		{
			try
			{
				var arr = riverNetJoints.ToArray();
				(new RiverNetTopologicalSorter()).Sort(arr);
				for (int i = 0; i < arr.Length; i++)
				{
					_JointIndex[arr[i]] = i;
				}

				if (endJoint == null)
				{
					// Для каждой вершины - устья планируется обработка
					for (int i = 0; i < arr.Length; i++)
					{
						var joint = arr[i];
						if (joint.OutflowSegments == null || joint.OutflowSegments.Length == 0)
						{
							// Negated indexes reverse the order, so mouths come first and each
							// joint follows everything below it.
							_Queue.Enqueue(-i, joint);
							procedure.ProcessStartJoint(joint);
						}
					}
				}
				else
				{
					if (Array.IndexOf(arr, endJoint) == -1)
					{
						throw new ArgumentException("Конечная вершина не входит в список вершин",
							nameof(endJoint));
					}

					// Для заданной вершины планируется обработка
					procedure.ProcessStartJoint(endJoint);

					// Если вершина имеет входящие участки, то их вершины планируются для обработки
					if (endJoint.InflowSegments != null)
					{
						foreach (var segment in endJoint.InflowSegments)
						{
							// Only joints above the given end joint are queued; the end joint's
							// own inflow segments are processed when their start joints come out
							// of the queue.
							_Queue.Enqueue(-_JointIndex[segment.Start], (TJoint)segment.Start);
						}
					}
				}

				while (_Queue.Count > 0)
				{
					int priority = 0;
					TJoint joint = null;

					_Queue.Dequeue(out priority, out joint);

					if (_VisitedJoints.Contains(priority))
					{
						continue;
					}

					_VisitedJoints.Add(priority);

					// Если вершина имеет выходящие участки, то выполняется обработка этих участков
					if (joint.OutflowSegments != null)
					{
						foreach (var parentSegment in joint.OutflowSegments)
						{
							procedure.ProcessSegment((TJoint)parentSegment.End, joint, parentSegment);
						}
					}

					// Если вершина имеет входящие участки, то их входные вершины планируются для обработки
					if (joint.InflowSegments != null)
					{
						foreach (var segment in joint.InflowSegments)
						{
							_Queue.Enqueue(-_JointIndex[segment.Start], (TJoint)segment.Start);
						}
					}
				}
			}
			finally
			{
				_Queue.Clear();
				_VisitedJoints.Clear();
				_JointIndex.Clear();
			}
		}

		private PriorityQueue<int, TJoint> _Queue = new PriorityQueue<int, TJoint>();
		private HashSet<int> _VisitedJoints = new HashSet<int>();
		private Dictionary<RiverNetJoint, int> _JointIndex = new Dictionary<RiverNetJoint, int>();
	}
}
