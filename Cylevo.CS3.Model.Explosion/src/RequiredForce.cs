/*
 * Holds one Operation for each rescue activity, from deblocking and opening through medical aid
 * and firefighting to protection.
 */
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Model.Explosion
{
	public class RequiredForce
	{
		public Operation Deblocking { get; set; }
		public Operation Opening { get; set; }
		public Operation MedicalAid { get; set; }
		public Operation FireExtinguishing { get; set; }
		public Operation ClearingDriveways { get; set; }
		public Operation EliminationOfAccidents { get; set; }
		public Operation Protection { get; set; }
	}
}
