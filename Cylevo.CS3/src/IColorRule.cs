/*
 * Maps a field name and its value to a color string.
 */
namespace Cylevo.CS3
{
    public interface IColorRule
    {
        string GetColor(string fieldName, object value);
    }
}
