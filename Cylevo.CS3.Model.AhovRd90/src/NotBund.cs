/*
 * Without a bund the layer height is fixed at 0.05, ignoring q0 and density.
 */
using System;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public class NotBund : PalletBunds
    {
        public override void CalcHeight(double q0, double density)
        {
            H = 0.05;
        }
    }
}
