using System;
using System.IO;

namespace Common
{
	// Where the program's files lie on the device: the customization plug-in sits beside the program.
	internal sealed class Device
	{
		private Device()
		{
		}

		public static string CustomizationPluginPath
		{
			get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(Device).Assembly.CodeBase).LocalPath), "fsmscpl.dll"); }
		}
	}
}
