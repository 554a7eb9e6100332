using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Адресный объект в зоне лесного пожара
    /// </summary>
    [DataContract]
    public class ForestFireZoneAddressObject : AffectedAddressObject
    {
    }
}
