// The tests reach the program's internal view models (AutostartModel).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
