// The tests reach the program's own classes as the program joins them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
