/*
 * Copies a file into a backup folder unless an identical copy already exists there under one of
 * its candidate names. Candidates are tried in the order name.ext, name_1.ext, name_2.ext and so
 * on. Each existing candidate of the same length is compared by CRC-32, and the copy goes to the
 * first name that does not exist.
 */
using System.IO;
using UnityEngine;

public static class FileBackupUtility
{
    public static void BackupFile(string fileToBackup, string backupDirectory)
    {
        var sourceFileInfo = new FileInfo(fileToBackup);
        if (!sourceFileInfo.Exists)
            return;

        var extension = sourceFileInfo.Extension;
        var fileName = sourceFileInfo.Name;
        // Strips the extension, so "notes.txt" gives the base "notes"; a name without an extension
        // keeps its whole text.
        fileName = fileName.Substring(0, fileName.Length - extension.Length);

        if (!Directory.Exists(backupDirectory))
            Directory.CreateDirectory(backupDirectory);

        var destinationFileBase = backupDirectory + Path.DirectorySeparatorChar + fileName;
        var destinationFileExtension = extension;
        var iteration = 1;
        var destinationFile = destinationFileBase + destinationFileExtension;
        // The source is read and hashed only once, the first time a candidate of the same length
        // turns up.
        var sourceHash = default(uint?);

        while (true)
        {
            if (File.Exists(destinationFile))
            {
                if (sourceFileInfo.Length == new FileInfo(destinationFile).Length) // might be the same file
                {
                    if (!sourceHash.HasValue)
                        sourceHash = Crc32.Compute(File.ReadAllBytes(fileToBackup));

                    var backupHash = Crc32.Compute(File.ReadAllBytes(destinationFile));

                    if (backupHash == sourceHash && sourceHash.HasValue)
                    {
                        Debug.LogFormat("backup exists {0} -> {1}", fileToBackup, destinationFile);
                        return; // exact file copy exists, don't backup
                    }
                }

                // With notes.txt and notes_1.txt present and both different from the source, the
                // loop stops at notes_2.txt.
                destinationFile = destinationFileBase + "_" + iteration++ + destinationFileExtension;
            }
            else
                break;
        }

        Debug.LogFormat("backup new {0} -> {1}", fileToBackup, destinationFile);
        File.Copy(fileToBackup, destinationFile);
    }
}
