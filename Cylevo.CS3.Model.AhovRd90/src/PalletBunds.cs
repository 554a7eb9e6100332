/*
 * Base for bund variants; each override must set H from its inputs.
 */
using System;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public abstract class PalletBunds
    {
        public abstract void CalcHeight(double q0, double density);
        public double H { get; set; }
    }
}
