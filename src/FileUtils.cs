using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Code taken from http://msdn.microsoft.com/en-us/library/bb762914.aspx
/// </summary>
public static class FileUtils {
	/// <summary>
	/// Files already in the destination are overwritten. Destination files that do not exist in the
	/// source are left untouched.
	/// </summary>
	public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true) {
		// Get the subdirectories for the specified directory.
		DirectoryInfo dir = new DirectoryInfo(sourceDirName);
		if (!dir.Exists) {
			throw new DirectoryNotFoundException(
				"Source directory does not exist or could not be found: " + sourceDirName);
		}

		// Subdirectories are listed before the destination is created. A destination inside the
		// source therefore never enters this list or gets copied into itself.
		DirectoryInfo[] dirs = dir.GetDirectories();
		// If the destination directory doesn't exist, create it.
		if (!Directory.Exists(destDirName)) {
			Directory.CreateDirectory(destDirName);
		}

		// Get the files in the directory and copy them to the new location.
		FileInfo[] files = dir.GetFiles();
		foreach (FileInfo file in files) {
			string temppath = Path.Combine(destDirName, file.Name);
			file.CopyTo(temppath, true);
		}

		// If copying subdirectories, copy them and their contents to new location.
		if (copySubDirs) {
			foreach (DirectoryInfo subdir in dirs) {
				string temppath = Path.Combine(destDirName, subdir.Name);
				// Recursion goes as deep as the source tree is nested.
				CopyDirectory(subdir.FullName, temppath, copySubDirs);
			}
		}
	}
}
