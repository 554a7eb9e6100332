/*
 * Named object source: list available names, fetch an object by name.
 */
namespace Cylevo.CS3.Model.Common
{
    public interface IObjectProvider<out TObject>
    {
        string[] GetNames();
        TObject GetObject(string name);
    }
}
