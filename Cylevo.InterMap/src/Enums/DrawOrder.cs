/*
 * Order in which items are drawn: unordered, ascending or descending.
 */
namespace Cylevo.InterMap.Enums
{
    public enum DrawOrder
    {
        Unordered = 0,
        Ascending = 1,
        Descending = 2
    }
}
