// The Updater is part of the product's release: its version is the client version it reports and compares.
[assembly: System.Reflection.AssemblyVersion("6.1.16361.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
