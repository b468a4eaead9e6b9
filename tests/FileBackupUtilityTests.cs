/*
 * Backs up a temporary save three times, twice unchanged and once after its text changes. It
 * checks that an unchanged file is copied once and that changed content gets a numbered name.
 */
using System.IO;
using Xunit;

public class FileBackupUtilityTests
{
    [Fact]
    public void BackupCopiesOnceAndNumbersChangedCopies()
    {
        var dir = Path.Combine(Path.GetTempPath(), "backup-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var save = Path.Combine(dir, "world.yland");
        var backups = Path.Combine(dir, "Backups");
        File.WriteAllText(save, "first");

        FileBackupUtility.BackupFile(save, backups);
        FileBackupUtility.BackupFile(save, backups);
        File.WriteAllText(save, "other");
        FileBackupUtility.BackupFile(save, backups);

        // The first copy keeps the save's name and the changed one gets _1 before the extension,
        // so the folder holds just two files.
        Assert.Equal("first", File.ReadAllText(Path.Combine(backups, "world.yland")));
        Assert.Equal("other", File.ReadAllText(Path.Combine(backups, "world_1.yland")));
        Assert.Equal(2, Directory.GetFiles(backups).Length);
    }
}
