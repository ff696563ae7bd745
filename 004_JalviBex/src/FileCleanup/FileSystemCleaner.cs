/*
 * Deletes files and directory trees, optionally clearing read-only attributes first, and lists
 * root-level directories marked as temporary. All members are static, and the private constructor
 * stops anyone creating an instance. When forced, DeleteDirectory clears read-only flags level by
 * level and recurses into subdirectories before the final recursive delete.
 */
using System;
using System.Collections;
using System.IO;

using Microsoft.Win32;


namespace FileCleanup
{
	public sealed class FileSystemCleaner
	{
		#region Public static methods

		public static void DeleteFile(string file, bool force )
		{
			FileInfo f = new FileInfo(file);
			if (f.Exists)
			{
				// The read-only flag is cleared only when force is set; otherwise a read-only file
				// goes to Delete unchanged.
				if(force && (f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					f.Attributes = f.Attributes & ~FileAttributes.ReadOnly;
				}
				f.Delete();
			}
		}
		
		public static void DeleteDirectory(string dir, bool force )
		{
			DirectoryInfo d = new DirectoryInfo(dir);
			if (d.Exists)
			{
				if(force)
				{
					if((d.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						d.Attributes = d.Attributes & ~FileAttributes.ReadOnly;
					}
					foreach(FileSystemInfo f in d.GetFileSystemInfos())
					{
						if((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						{
							f.Attributes = f.Attributes & ~FileAttributes.ReadOnly;
						}
						if(f is DirectoryInfo)
						{
							// Each forced recursive call deletes that subdirectory itself, so the
							// Delete(true) below only removes what remains.
							DeleteDirectory(f.FullName, true);
						}
					}
				}
				d.Delete(true);
			}
		}

        public static string[] GetTemporaryDirectoryNames()
        {
            try
            {
                const string ROOT = @"\";

                FileAttributes removableFlags = FileAttributes.Temporary | FileAttributes.Directory;
                ArrayList paths = new ArrayList();

                DirectoryInfo storage = new DirectoryInfo(ROOT);

                DirectoryInfo[] dirs = storage.GetDirectories();
                foreach (DirectoryInfo dir in dirs)
                {
                    // Both flags must be present: a directory carrying only Directory fails the
                    // test because Temporary is missing.
                    if ((dir.Attributes & removableFlags) == removableFlags)
                    {
                        paths.Add(dir.Name);
                    }
                }
                // Only names are collected, not full paths; any exception, such as denied access
                // to the root, yields an empty array instead.
                return paths.ToArray(typeof(string)) as string[] ?? new String[0];
            }
            catch (Exception)
            {
                return new String[0];
            }
        }

		#endregion
		#region Private methods and constructors

		private FileSystemCleaner() {}

		#endregion
	}
}
