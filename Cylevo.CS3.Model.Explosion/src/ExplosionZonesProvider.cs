/*
 * Fills a five-row damage table of classes 1 to 5. Overpressure falls from 100000 to 2000 as K
 * rises from 3.8 to 56, and each row's name describes the damage seen at that level.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Explosion
{
	public class ExplosionZonesProvider : XmlProvider<ExplosionDamage>
	{
		protected override void Fill()
		{
			// Class 1 is complete destruction of buildings with massive walls.
			List.Add(new ExplosionDamage
			{
				Class = 1,
				K = 3.8,
				Overpressure = 100000,
				Name = "Полное разрушение зданий с массивными стенами",
			});
			List.Add(new ExplosionDamage
			{
				Class = 2,
				K = 5.6,
				Overpressure = 70000,
				Name = "Разрушение стен кирпичных зданий толщиной в 1,5 кирпича; перемещение цилиндрических резервуаров; разрушение трубопроводных эстакад",
			});
			List.Add(new ExplosionDamage
			{
				Class = 3,
				K = 9.6,
				Overpressure = 28000,
				Name = "Разрушение перекрытий промышленных зданий; разрушение промышленных стальных несущих конструкций; деформации трубопроводных эстакад",
			});
			List.Add(new ExplosionDamage
			{
				Class = 4,
				K = 28,
				Overpressure = 14000,
				Name = "Разрушение перегородок и кровли зданий; повреждение стальных конструкций каркасов, ферм",
			});
			// Class 5 marks the outer edge of building damage, where glazing is partly broken.
			List.Add(new ExplosionDamage
			{
				Class = 5,
				K = 56,
				Overpressure = 2000,
				Name = "Граница зоны повреждений зданий; частичное повреждение остекления",
			});
		}
	}
}
