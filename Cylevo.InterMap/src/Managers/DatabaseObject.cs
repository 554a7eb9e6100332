/*
 * Byte-sized kinds of database object, numbered from one, so the default zero names none.
 */
namespace Cylevo.InterMap.Managers
{
    public enum DatabaseObject : byte
    {
        Table = 1,
        View = 2,
        StoredProcedure = 3,
        Function = 4
    }
}
