/*
 * Which to keep fixed, scale or zoom; Scale is 0, Zoom 1.
 */
namespace Cylevo.InterMap.MifMid
{
    internal enum Preserve
    {
        Scale,
        Zoom
    }
}
