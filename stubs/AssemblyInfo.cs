// The stand-ins' own internals (engine driver, scene builder) are open to the host and the tests only.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Example")]
[assembly: InternalsVisibleTo("Tests")]
