/*
 * Source origin, internal or external, numbered from one and given display names.
 */
using Cylevo.InterMap.Annotation;

namespace Cylevo.InterMap
{
    public enum SourceTypeEnum
    {
        [Name("Внутренний")]
        Internal = 1,

        [Name("Внешний")]
        External = 2,
    }
}
