using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using ZalriLix.DataClasses;
using ZalriLix.ScanClasses;
using static ZalriLix.DataClasses.ScanCategories;

// The tests share the working folder, the registry and Progress' static events.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriLix.Tests
{
    /// <summary>
    /// A temporary folder and a test key under HKEY_CURRENT_USER\Software for the scan to find,
    /// and the program's own Sets files removed so each test starts from the defaults.
    /// </summary>
    public class TestSetup : IDisposable
    {
        public const string KeyPath = @"Software\ZalriLixTest";
        public const string FullKeyPath = @"HKEY_CURRENT_USER\" + KeyPath;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "zalrilix-test-" + Guid.NewGuid().ToString("N"));

        public TestSetup()
        {
            File.Delete(Path.Combine("Sets", "Settings.xml"));
            File.Delete(Path.Combine("Sets", "ScanCategories.xml"));
            if (Directory.Exists("Backups")) Directory.Delete("Backups", true);
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);

            Directory.CreateDirectory(Path.Combine(Dir, "sub"));
            File.WriteAllBytes(Path.Combine(Dir, "a.tmp"), new byte[2048]);
            File.WriteAllBytes(Path.Combine(Dir, "sub", "b.tmp"), new byte[10]);
            File.WriteAllText(Path.Combine(Dir, "keep.txt"), "x");
            Directory.CreateDirectory(Path.Combine(Dir, "my tools"));
            File.WriteAllText(Path.Combine(Dir, "my tools", "sync.exe"), "x");
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("present", Dir);
                key.SetValue("missing", "\"" + Path.Combine(Dir, "gone.exe") + "\" /run");
                key.SetValue("plain", "not a path");
                key.SetValue("command", Path.Combine(Dir, "my tools", "sync.exe") + " /background");
                key.CreateSubKey("Empty").Close();
                using (var full = key.CreateSubKey("Full")) full.SetValue("v", "text");
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            Directory.Delete(Dir, true);
        }

        public static Problem Problem(string name, bool on, params string[] paths)
        {
            return new Problem { Name = name, IsTurnedOn = on, Paths = new List<string>(paths) };
        }

        public static Category Category(string name, params Problem[] problems)
        {
            return new Category { Name = name, Problems = new List<Problem>(problems) };
        }

        /// <summary>
        /// Registry: the test key, once on and once off. Files: the folder's *.tmp files, the
        /// recycle bin, and the whole folder turned off. Privacy: the subfolder.
        /// </summary>
        public ScanCategoriesData Categories()
        {
            return new ScanCategoriesData
            {
                Registry = new RegistryBlock { Problems = new List<Problem> { Problem("Test keys", true, FullKeyPath), Problem("Turned off", false, FullKeyPath) } },
                Files = new CategoryBlock { Categories = new List<Category> { Category("Test", Problem("Temp", true, Path.Combine(Dir, "*.tmp")), Problem("Empty Recycle Bin", true), Problem("Off", false, Dir)) } },
                Privacy = new CategoryBlock { Categories = new List<Category> { Category("Browser", Problem("Cache", true, Path.Combine(Dir, "sub"))) } }
            };
        }

        /// <summary>
        /// Management as MainWindow creates it, scanning the test categories.
        /// </summary>
        public Management Manager()
        {
            var manager = new Management();
            manager.SelectedScanCategories.Data = Categories();
            return manager;
        }

        public static void Scan(Management manager)
        {
            manager.ScanAsync();
            Assert.True(SpinWait.SpinUntil(() => manager.ErrorScanner.IsScanCancelled, 60000), "the scan did not end");
        }
    }
}
