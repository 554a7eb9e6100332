namespace Cylevo.CS3.Configurations
{
    /// <summary>
    /// The lowercase member names let the value be written as-is in configuration text, where enum
    /// parsing is case-sensitive.
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// Ссылка на объект по признаку пространственного пересечения+
        /// </summary>
        spatial_intersect,

        /// <summary>
        /// Ссылка на Id элемента
        /// </summary>
        key_reference
    }
}
