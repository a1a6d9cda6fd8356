/*
 * Tests that fix scan results, built on a TestSetup that supplies a manager, a temp folder and a
 * test key under HKEY_CURRENT_USER. Each test scans first. The first test deletes only the
 * registry and file errors still marked active and checks that a registry backup is written. The
 * second restores that backup, deletes it, and checks that old backups are aged out. The third
 * checks that a rescan with everything turned off leaves a total of zero.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using ZalriLix.DataClasses;

namespace ZalriLix.Tests
{
    public class FixTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance per test, so each test gets its own setup, which Dispose
        /// releases.
        /// </summary>
        readonly TestSetup _setup = new TestSetup();

        public void Dispose()
        {
            _setup.Dispose();
        }

        RegistryKey TestKey(string sub = "")
        {
            // sub is appended as-is, so it must start with a backslash. The result is null when
            // the key is gone, which the tests use to check deletion.
            return Registry.CurrentUser.OpenSubKey(TestSetup.KeyPath + sub);
        }

        [Fact]
        public async Task FixDeletesTheActiveErrorsOnlyAndBacksUpTheRegistry()
        {
            var manager = _setup.Manager();
            TestSetup.Scan(manager);
            // Clearing IsActive keeps an item out of the fix.
            var keptFile = manager.FoundErrors.Files.Errors[0].Items.Cast<FileError>().Single(f => f.File.EndsWith("a.tmp"));
            keptFile.IsActive = false;
            var keptKey = manager.FoundErrors.Registry.Errors[0].Items.Cast<RegError>().Single(r => r.Type == RegErrorType.EmptyKey);
            keptKey.IsActive = false;

            await manager.DeleteRegKeysAsync();
            await manager.DeleteFilesAsync();

            Assert.True(File.Exists(keptFile.File));
            // b.tmp was found under both Files and Privacy, and it is deleted.
            Assert.False(File.Exists(Path.Combine(_setup.Dir, "sub", "b.tmp")));
            Assert.NotNull(TestKey(@"\Empty"));
            using (var key = TestKey())
            {
                Assert.Null(key.GetValue("missing"));
                Assert.NotNull(key.GetValue("present"));
            }
            // Fixed items leave their lists. Privacy empties because its only item, b.tmp, was
            // deleted.
            Assert.Same(keptFile, Assert.Single(manager.FoundErrors.Files.Errors[0].Items));
            Assert.Empty(manager.FoundErrors.Privacy.Errors[0].Items);
            Assert.Same(keptKey, Assert.Single(manager.FoundErrors.Registry.Errors[0].Items));
            // The 2 is the kept file plus the kept key.
            Assert.Equal(2, manager.FoundErrors.TotalCount);

            var backup = Assert.Single(manager.BackUps.Files);
            var text = File.ReadAllText(backup.FullPath);
            // The backup holds the deleted value but nothing for the kept empty key; the check
            // ignores case.
            Assert.Contains("<Name>missing</Name>", text);
            Assert.DoesNotContain("empty", text, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task BackupsRestoreDeleteAndRemoveTheOldOnes()
        {
            var manager = _setup.Manager();
            TestSetup.Scan(manager);
            // The value is read before the delete so it can be compared after the restore.
            var stored = (string)TestKey().GetValue("missing");
            await manager.DeleteRegKeysAsync();
            Assert.Null(TestKey(@"\Empty"));
            Assert.Null(TestKey().GetValue("missing"));

            var backup = Assert.Single(manager.BackUps.Files);
            // Index 0 is the only backup.
            await manager.BackUps.RestoreAsync(0);
            Assert.NotNull(TestKey(@"\Empty"));
            Assert.Equal(stored, TestKey().GetValue("missing"));

            manager.BackUps.DeleteBackupFileAt(0);
            Assert.False(File.Exists(backup.FullPath));
            Assert.Empty(manager.BackUps.Files);

            // The relative paths point into the Backups folder under the current directory.
            string old = Path.Combine("Backups", "Old 1.bak"), recent = Path.Combine("Backups", "Recent 2.bak");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            // At 8 and 6 days old, the two files fall on either side of the 7-day limit below.
            File.SetLastWriteTime(old, DateTime.Today.AddDays(-8));
            File.SetLastWriteTime(recent, DateTime.Today.AddDays(-6));
            // A new BackUps lists the folder afresh, so it sees both written files.
            var backUps = new BackUps();
            backUps.RemoveBackupOlderThan(7);
            Assert.False(File.Exists(old));
            Assert.Equal(recent, Assert.Single(backUps.Files).FullPath);
        }

        [Fact]
        public void RescanThatFindsNothingLeavesNoTotal()
        {
            var manager = _setup.Manager();
            TestSetup.Scan(manager);
            Assert.NotEqual(0, manager.FoundErrors.TotalCount);

            // Turns off every problem in all three blocks; the rescan must then replace the old
            // results.
            foreach (var problem in manager.SelectedScanCategories.Data.Registry.Problems) problem.IsTurnedOn = false;
            foreach (var category in manager.SelectedScanCategories.Data.Files.Categories.Concat(manager.SelectedScanCategories.Data.Privacy.Categories))
                foreach (var problem in category.Problems) problem.IsTurnedOn = false;
            TestSetup.Scan(manager);

            Assert.Equal(0, manager.FoundErrors.TotalCount);
        }
    }
}
