// Пространства имён Cylevo.InterMap (и пространства имён, которые называют файлы этой сборки),
// которые файлы называют в директивах using, но типов которых код не использует.

namespace Cylevo.InterMap.Annotation
{
}

namespace Cylevo.InterMap.Controls
{
}

namespace Cylevo.InterMap.Coverage
{
}

namespace Cylevo.InterMap.Geometry.Raster
{
}

namespace Cylevo.InterMap.Internal
{
}

namespace Cylevo.InterMap.Kernel.database_structures
{
}

namespace Cylevo.InterMap.Managers.ServiceManagers
{
}

namespace Cylevo.InterMap.Parameters
{
}

namespace Cylevo.InterMap.Projections
{
}

namespace Cylevo.InterMap.Provider.Wms
{
}

namespace Cylevo.InterMap.Providers.Common
{
}

namespace Cylevo.InterMap.Providers.Common.InterMap
{
}

namespace Cylevo.InterMap.Providers.Common.UI
{
}

namespace Cylevo.InterMap.Serialization
{
}

namespace Cylevo.Global
{
}

namespace Cylevo.Text
{
}

namespace Cylevo.Data.Interfaces
{
}

namespace Cylevo.Sys.Extensions
{
}

namespace Cylevo.Sys.Properties
{
}

namespace Cylevo.Sys.Windows.Management
{
}
