using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Radioactivity
{
    /// <summary>
    /// Адресный объект в зоне радиоактивного загрязнения
    /// </summary>
    [DataContract]
    public class AffectedObjectRadiactivity : AffectedAddressObject
    {
    }
}
