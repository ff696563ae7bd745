namespace Common
{
	using System.IO;

	/// <summary>
	/// Deletes files and folders; forced, read-only ones too.
	/// </summary>
	internal sealed class FileHelper
	{
		private FileHelper()
		{
		}

		public static void DeleteFile(string path, bool force)
		{
			FileInfo file = new FileInfo(path);
			if (file.Exists)
			{
				if (force)
				{
					file.Attributes &= ~FileAttributes.ReadOnly;
				}
				file.Delete();
			}
		}

		public static void DeleteDirectory(string path, bool force)
		{
			DirectoryInfo folder = new DirectoryInfo(path);
			if (folder.Exists)
			{
				if (force)
				{
					foreach (FileSystemInfo entry in folder.GetFileSystemInfos())
					{
						entry.Attributes &= ~FileAttributes.ReadOnly;
						if (entry is DirectoryInfo)
						{
							DeleteDirectory(entry.FullName, true);
						}
					}
				}
				folder.Delete(true);
			}
		}
	}
}
