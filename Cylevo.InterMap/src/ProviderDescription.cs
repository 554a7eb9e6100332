namespace Cylevo.InterMap
{
    /// <summary>
    /// Описание провайдера 
    /// </summary>
    public abstract class ProviderDescription
    {
        #region Data
        protected ITypeDescription typeDescription;
        #endregion

        #region Interface
        #region Data accessors
        /// <summary>
        /// Полное имя сборки, в котоорой содержится тип провайдера.
        /// </summary>
        public virtual string AssemblyFullName { get { return typeDescription.AssemblyFullName; } }
        /// <summary>
        /// Полное имя типа провайдера.
        /// </summary>
        public virtual string TypeFullName { get { return typeDescription.TypeFullName; }}
        /// <summary>
        /// Название типа провайдера.
        /// </summary>
        public virtual string Name { get { return typeDescription.Name; }}
        #endregion
        #region Other
        /// <summary>
        /// <inheritdoc/> - Reference type
        /// </summary>
        public override string ToString()
        {
            // The display name is what lists show for the provider.
            return this.Name;
        }
        #endregion
        #endregion
    }
}
