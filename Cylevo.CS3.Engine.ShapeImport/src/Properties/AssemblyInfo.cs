using System.Runtime.CompilerServices;

// ShapeDownloader.Download внутренний; тесты вызывают его за проверкой лицензии поставщика WFS.
[assembly: InternalsVisibleTo("Cylevo.Tests")]
