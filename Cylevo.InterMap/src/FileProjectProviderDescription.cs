/*
 * Describes the file-based project provider and creates FileProjectProvider instances directly,
 * without the reflective path of the base class.
 */
namespace Cylevo.InterMap
{
    /// <summary>
    /// Описание провайдера проекта, находящегося в файле.
    /// </summary>
    class FileProjectProviderDescription : ProjectProviderDescription
    {
        #region Constructors
        public FileProjectProviderDescription() : base(typeof(FileProjectProvider)) { }
        #endregion
        #region Methods
        public override IProjectProvider CreateProjectProvider(string initString)
        {
            FileProjectProvider result = new FileProjectProvider();
            // An empty initString leaves the path empty; null differs from string.Empty and is
            // assigned as is.
            if (initString != string.Empty) result.InitString = initString;
            return result;
        }
        #endregion
    }
}
