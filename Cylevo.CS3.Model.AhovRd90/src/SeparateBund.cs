/*
 * Separate-bund layer height: Height minus 0.2, e.g. 1.5 gives 1.3; q0 and density are ignored.
 */
using System;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public class SeparateBund: PalletBunds
    {
        public double Height { get; set; }
        public override void CalcHeight(double q0, double density)
        {
            H = Height - 0.2;
        }
    }
}
