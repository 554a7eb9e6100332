/*
 * Describes a project provider type by display name, full type name and assembly name, held in a
 * TypeDescription, and creates providers from it. The base CreateProjectProvider instantiates the
 * resolved type through Activator, so that type needs a public parameterless constructor;
 * subclasses override it to construct directly.
 */
using Cylevo.InterMap.Helpers;
using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Описание провайдера проекта.
    /// </summary>
    public class ProjectProviderDescription : ProviderDescription
    {
        #region Constructors
        public ProjectProviderDescription(string name, string typeFullName, string assemblyFullName)
        {
            this.typeDescription = new Managers.TypeDescription(name, typeFullName, assemblyFullName);
        }
        public ProjectProviderDescription(string name, Type type) : this(name, type.FullName, type.Assembly.FullName) { }
        /// <summary>
        /// The name comes from the type's DisplayName attribute through TypesHelper, as set on
        /// FileProjectProvider.
        /// </summary>
        public ProjectProviderDescription(Type type) : this(
            TypesHelper.GetDisplayNameAttribute(type),
            type.FullName,
            type.Assembly.FullName) { }
        #endregion
        #region Methods
        public virtual IProjectProvider CreateProjectProvider(string initString)
        {
            Type type = typeDescription.Type;
            if (type != null)
            {
                IProjectProvider result = (IProjectProvider)Activator.CreateInstance(type);
                // An empty string keeps the provider's default InitString; a null string is
                // assigned.
                if (initString != "") result.InitString = initString;
                return result;
            }
            else throw new Exception("Ошибка при создании провайдера");
        }
        public IProjectProvider CreateProjectProvider()
        {
            return CreateProjectProvider(string.Empty);
        }
        #endregion
    }
}
