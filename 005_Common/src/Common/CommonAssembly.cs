// The Updater, the update and licence server stand-ins (for the settings) and the tests use Common.dll's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Updater")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UpdateServer")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LicenseServer")]
