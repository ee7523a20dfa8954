// The tests read promotions (Promotion is internal).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
