/*
 * Carries a resolved collection, the path prefix that reached it, and its color rule.
 */
using System.Collections.Generic;

namespace Cylevo.CS3
{
    class EnumerableInfo
    {
        public System.Collections.IEnumerable Collection { get; set; }
        public string Prefix { get; set; }
        public IColorRule ColorRule { get; set; }
    }
}
