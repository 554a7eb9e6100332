/*
 * Supplies material names and looks up a material's characteristics by name.
 */
namespace Cylevo.CS3.Model.Fire
{
    public interface IMaterialProvider
    {
        string[] GetNames();
        MaterialCharacteristics GetCharacteristics(string name);
    }
}
