/*
 * Pooled-bund layer height: H = q0 / Square / density, e.g. 10 / 100 / 1 = 0.1.
 */
using System;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public class GroupBund : PalletBunds
    {
        public double Square { get; set; }

        public override void CalcHeight(double q0, double density)
        {
            H = q0/Square/density;
        }
    }
}
