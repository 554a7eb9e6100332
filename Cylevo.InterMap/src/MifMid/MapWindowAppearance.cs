/*
 * Map window appearance: none, Min or Max state.
 */
namespace Cylevo.InterMap.MifMid
{
    internal enum MapWindowAppearance
    {
        None = 0,
        Min = 1,
        Max = 2
    }
}
