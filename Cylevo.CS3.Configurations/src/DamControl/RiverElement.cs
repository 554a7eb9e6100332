/*
 * River configuration element adding nothing to the shared hydro object attributes.
 */
namespace Cylevo.CS3.Configurations.DamControl
{
    public class RiverElement : HydroObjectElement
    {
    }
}
