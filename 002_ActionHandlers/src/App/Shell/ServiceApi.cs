using System;
using System.Runtime.InteropServices;
[module: DefaultCharSet(CharSet.Unicode)]

namespace App.Shell
{
	internal sealed class ServiceApi
	{
		[DllImport("coredll", EntryPoint = "GetServiceHandle")]
		public static extern IntPtr GetServiceHandle(string prefix, IntPtr dllName, uint flags);

		[DllImport("coredll", EntryPoint = "RegisterService")]
		public static extern IntPtr RegisterService(string prefix, uint index, string dllName, uint info);

		[DllImport("coredll", EntryPoint = "DeregisterService")]
		public static extern bool DeregisterService(IntPtr handle);

		private ServiceApi()
		{
		}
	}
}
