/*
 * Names three simplify modes, Center, Left and Right, numbered 0 to 2 by default.
 */
namespace Cylevo.InterMap
{
    public enum SimplifyMode
    {
        Center,
        Left,
        Right
    }
}
