/*
 * Registers RESTProjectProvider under its attribute-derived name and builds it directly, setting
 * InitString only for a non-empty string.
 */
using Cylevo.InterMap.ProjectProviders;

namespace Cylevo.InterMap
{
    class RESTProjectProviderDescription : ProjectProviderDescription
    {
        #region Constructors
        public RESTProjectProviderDescription() : base(typeof(RESTProjectProvider)) { }
        #endregion
        #region Methods
        public override IProjectProvider CreateProjectProvider(string initString)
        {
            var restProjectProvider = new RESTProjectProvider();
            // Same empty-string rule as the base class; a null string is assigned.
            if (initString != string.Empty) restProjectProvider.InitString = initString;
            return restProjectProvider;
        }
        #endregion
    }
}
