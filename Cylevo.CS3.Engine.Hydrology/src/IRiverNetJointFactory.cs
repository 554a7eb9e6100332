/*
 * Declares one method that constructs and returns a RiverNetJoint.
 */
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
	public interface IRiverNetJointFactory
	{
		RiverNetJoint ConstructRiverNetJoint();
	}
}
