/*
 * An explosion zone that also records a building destruction degree.
 */
namespace Cylevo.CS3.Model.Explosion
{
	public class BuildingDamageZone: ExplosionZone
	{
		public BuildingDestructionDegree DestructionDegree { get; set; }
	}
}
