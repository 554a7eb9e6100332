using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cylevo.InterMap.Commands
{
    /// <summary>
    /// Разрешитель контрактов JSON, который записывает в свойства и через закрытые (private,
    /// internal) методы set: объекты проекта открывают для записи не все свойства.
    /// </summary>
    public class ContractResolverWithPrivates : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (!property.Writable && member is PropertyInfo propertyInfo)
                property.Writable = propertyInfo.GetSetMethod(true) != null;
            return property;
        }
    }
}
