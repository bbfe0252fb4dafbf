// The tests drive the internal commands, port settings and setup information directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Fractal.Tests")]
