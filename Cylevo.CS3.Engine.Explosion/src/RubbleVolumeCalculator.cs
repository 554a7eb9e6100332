/*
 * Derives a collapsed building's rubble footprint, heap height and volume from its dimensions,
 * type and material, and estimates the volume to clear to reach victims from rubble height. Both
 * methods are static calculations with no shared state.
 */
using Cylevo.CS3.Model.Explosion;

namespace Cylevo.CS3.Engine.Explosion
{
    public static class RubbleVolumeCalculator
    {
        public static Rubble CalculateRubble(Building building)
        {
            var length = building.Length;
            var width = building.Width;
            var height = building.Height;

            int p;
            double k;
            var rubble = new Rubble();

            // Type2 buildings use p 20 and k 2.5 and all other types use p 40 and k 0.5; within
            // each branch the material picks the structure and forces-ratio coefficients.
            if (building.Type == BuildingType.Type2)
            {
                p = 20;
                k = 2.5;
                if (building.Material == MaterialType.Type2)
                {
                    rubble.StructureCoefficient = 0.65;
                    rubble.ForcesRatioCoeff = 2;
                }
                else
                {
                    rubble.StructureCoefficient = 0.9;
                    rubble.ForcesRatioCoeff = 1;
                }

            }
            else
            {
                p = 40;
                k = 0.5;
                if (building.Material == MaterialType.Type1)
                {
                    rubble.StructureCoefficient = 0.1;
                    rubble.ForcesRatioCoeff = 9;
                }
                else if (building.Material == MaterialType.Type2)
                {
                    rubble.StructureCoefficient = 0.2;
                    rubble.ForcesRatioCoeff = 8;
                }
                else
                {
                    rubble.StructureCoefficient = 0.75;
                    rubble.ForcesRatioCoeff = 3;
                }
            }

            // For a Type2 building of height 10 this gives 20*10/(100+25) = 1.6, while the other
            // branch gives 40*10/(100+5), about 3.81.
            rubble.Height = p * height / (100 + k * height);
            rubble.L = height / 3;
            // For a Type2 building measuring 30 by 12 by 9 this is 20*30*12*9/100 = 648.
            rubble.Volume = p * length * width * height / 100;
            // The footprint grows by L on each side and the upper face shrinks by L on each side:
            // height 9 gives L 3, so a length of 30 becomes 36 at the base and 24 on top.
            rubble.Length = 2 * rubble.L + length;
            rubble.LengthOfUpperBound = length - 2 * rubble.L;
            rubble.Width = 2 * rubble.L + width;
            rubble.WidthOfUpperBound = width - 2 * rubble.L;

            return rubble;
        }

        public static double VolumeToExtractVictims(int number_of_people, double rubble_height)
        {
            return 1.25 * number_of_people * rubble_height;
        }
    }
}
