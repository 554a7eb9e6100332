/*
 * Whether text is a constant or is taken from a column name.
 */
namespace Cylevo.InterMap
{
    public enum TextType
    {
        Const = 0,
        ColumnName = 1
    }
}
