// The Updater and the tests use Common.dll's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Updater")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
