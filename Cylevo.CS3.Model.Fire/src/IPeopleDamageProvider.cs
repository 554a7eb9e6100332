/*
 * Supplies people-damage names and looks up one PeopleDamage entry by name.
 */
using Cylevo.CS3.Model.Fire;

namespace Cylevo.CS3.Model.Fire
{
    public interface IPeopleDamageProvider
    {
        string[] GetNames();
        Cylevo.CS3.Model.Fire.PeopleDamage GetPeopleDamage(string name);
    }
}
