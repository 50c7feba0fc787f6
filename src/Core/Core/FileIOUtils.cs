using UnityEngine;
using System.IO;

namespace Core
{
	/// <summary>
	/// Utility methods for directories and files on disk.
	/// </summary>
	public static class FileIOUtils
	{
		/// <summary>
		/// Copies all files from the source path to the destination path
		/// this code was copied from http://msdn.microsoft.com/en-us/library/bb762914.aspx
		/// </summary>
		/// <param name="sourceDirectoryPath">absolute path to source directory</param>
		/// <param name="destinationDirectoryPath">absolute path to destination directory</param>
		/// <param name="recurseSubDirectories">whether to also copy all files in subdirectories of the source directories</param>
		public static void CopyDirectory(string sourceDirectoryPath, string destinationDirectoryPath, bool recurseSubDirectories)
		{
			// Get the subdirectories for the specified directory.
			var dir = new DirectoryInfo(sourceDirectoryPath);
			var dirs = dir.GetDirectories();

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
						"Source directory does not exist or could not be found: "
					+ sourceDirectoryPath);
			}
			// If the destination directory doesn't exist, create it.
			if (!Directory.Exists(destinationDirectoryPath))
			{
				// CreateDirectory also creates any missing intermediate directories.
				Directory.CreateDirectory(destinationDirectoryPath);
			}

			// Get the files in the directory and copy them to the new location.
			var files = dir.GetFiles();
			foreach (var file in files)
			{
				var temppath = Path.Combine(destinationDirectoryPath, file.Name);
				// Existing files at the destination are overwritten.
				file.CopyTo(temppath, true);
			}

			if (recurseSubDirectories)
			{
				// copy subdirectories
				foreach (var subdir in dirs)
				{
					var temppath = Path.Combine(destinationDirectoryPath, subdir.Name);
					// Each subdirectory is copied under the same name below the destination.
					CopyDirectory(subdir.FullName, temppath, recurseSubDirectories);
				}
			}
		}
	}
}
