using System.Runtime.CompilerServices;

// WfsClient и WfsLayer внутренние; тесты обращаются к ним за проверкой лицензии WfsProvider.
[assembly: InternalsVisibleTo("Cylevo.Tests")]

// Импорт слоёв в shape-файлы (ShapeDownloader) загружает данные клиентом WfsClient поставщика WFS.
[assembly: InternalsVisibleTo("Cylevo.CS3.Engine.ShapeImport")]
