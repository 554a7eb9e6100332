/*
 * Callback contract taking a start joint, or a segment together with its from and to joints.
 */
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
	public interface IRiverNetJointCalculationProcedure<TJoint> where TJoint : RiverNetJoint
	{
		void ProcessSegment(TJoint fromJoint, TJoint toJoint, RiverNetSegment segment);

		void ProcessStartJoint(TJoint startJoint);
	}
}
