// Пространства имён, которые файлы сборки называют в директивах using, но типов которых код не
// использует (пустое пространство имён видно только внутри сборки).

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

namespace Cylevo.InterMap.Managers.ServiceManagers
{
}

namespace Cylevo.InterMap.Parameters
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
