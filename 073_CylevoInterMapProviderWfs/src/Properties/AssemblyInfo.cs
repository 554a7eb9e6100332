using System.Runtime.CompilerServices;

// WfsClient и WfsLayer внутренние; тесты обращаются к ним за проверкой лицензии WfsProvider.
[assembly: InternalsVisibleTo("Cylevo.Tests")]
