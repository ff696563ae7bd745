/*
 * Picks a theme provider for an operator name by exact, case-sensitive comparison against five
 * names, returning a new instance on each call; a null name or any other name gets
 * DefaultThemeProvider.
 */
namespace Flags
{
	internal static class ThemeProviderFactory
	{
		public static global::c.IThemeProvider Create(string operatorName)
		{
			string name;
			if ((name = operatorName) != null)
			{
				if (!(name == "TALVILIX"))
				{
					if (!(name == "Lorrolia"))
					{
						if (!(name == "Galrotro"))
						{
							if (name == "CyteNo_Cebit")
							{
								return new CebitThemeProvider();
							}
							if (name == "Bravelor")
							{
								return new global::C.BravelorThemeProvider();
							}
						}
						else
						{
							return new global::b.GalrotroThemeProvider();
						}
					}
					else
					{
						return new global::c.LorroliaThemeProvider();
					}
				}
				else
				{
					return new TalvilixThemeProvider();
				}
			}
			// Reached by null and unmatched names; a name that differs only in letter case, such
			// as all lowercase, also ends up here.
			return new global::FileCleanup.DefaultThemeProvider();
		}
	}
}
