// The tests drive the internal commands directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Fractal.Tests")]
