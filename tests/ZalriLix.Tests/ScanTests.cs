/*
 * Tests for scanning and for the stored scan choices and settings. A manager scan raises
 * Progress.CategoryProgressEvent for each category, going through Registry, Files and Privacy in
 * turn, and ends each chapter with "Complete" at -1/-1. Along the way it collects RegError and
 * FileError items per category. The cancel test cancels from the per-item Progress.ProgressEvent,
 * then checks that a cancelled scan stops and that a scan restarted mid-way runs alone. The
 * remaining tests cover ScanCategories and Settings defaults, saving and reading back, and the
 * IsDaysEnabled rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZalriLix.DataClasses;
using ZalriLix.ScanClasses;

namespace ZalriLix.Tests
{
    public class ScanTests : IDisposable
    {
        readonly TestSetup _setup = new TestSetup();

        public void Dispose()
        {
            _setup.Dispose();
        }

        [Fact]
        public void ScanFindsTheErrorsOfTheTurnedOnProblems()
        {
            var manager = _setup.Manager();
            var chapters = new List<string>();
            // Records each category event as "chapter category current/total".
            EventHandler onCategory = (s, e) =>
            {
                var p = (Progress.CategoryProgressParams)e;
                chapters.Add(string.Format("{0} {1} {2}/{3}", p.Chapter, p.Category, p.Current, p.Total));
            };
            // The event is static, so the handler is removed in finally to keep it out of later
            // tests.
            Progress.CategoryProgressEvent += onCategory;
            try
            {
                TestSetup.Scan(manager);
            }
            finally
            {
                Progress.CategoryProgressEvent -= onCategory;
            }

            // Empty Recycle Bin is counted in the 2/2 total even though it yields no entry in the
            // results below.
            Assert.Equal(new[]
            {
                "Registry Test keys 1/1", "Registry Complete -1/-1",
                "Files Test: Temp 1/2", "Files Test: Empty Recycle Bin 2/2", "Files Complete -1/-1",
                "Privacy Browser: Cache 1/1", "Privacy Complete -1/-1"
            }, chapters);

            var registry = Assert.Single(manager.FoundErrors.Registry.Errors);
            Assert.Equal("Test keys", registry.Name);
            var regErrors = registry.Items.Cast<RegError>().ToList();
            Assert.Equal(2, regErrors.Count);
            var empty = regErrors.Single(r => r.Type == RegErrorType.EmptyKey);
            // Compared without regard to case, because the scan reports the key name as the
            // registry gives it.
            Assert.Equal(TestSetup.FullKeyPath + @"\Empty", empty.Key, StringComparer.OrdinalIgnoreCase);
            // An empty key has no value name.
            Assert.Null(empty.ValueName);
            var missing = regErrors.Single(r => r.Type == RegErrorType.FileOrFolderDoesNotExist);
            Assert.Equal(TestSetup.FullKeyPath, missing.Key, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("missing", missing.ValueName);
            // The value is kept raw, with its quotes and arguments. Only the quoted part is
            // checked, and gone.exe does not exist.
            Assert.Equal("\"" + Path.Combine(_setup.Dir, "gone.exe") + "\" /run", missing.Value);

            var files = Assert.Single(manager.FoundErrors.Files.Errors);
            Assert.Equal("Test: Temp", files.Name);
            // Sorted because the order of the recursive file walk is not fixed.
            Assert.Equal(new[] { Path.Combine(_setup.Dir, "a.tmp"), Path.Combine(_setup.Dir, "sub", "b.tmp") },
                files.Items.Cast<FileError>().Select(f => f.File).OrderBy(f => f));
            // SizeKb comes from integer division of the length by 1024, so 2 means a.tmp holds
            // 2048 to 3071 bytes.
            Assert.Equal(2, files.Items.Cast<FileError>().Single(f => f.File.EndsWith("a.tmp")).SizeKb);

            var privacy = Assert.Single(manager.FoundErrors.Privacy.Errors);
            Assert.Equal("Browser: Cache", privacy.Name);
            // b.tmp is listed under both Files and Privacy.
            Assert.Equal(Path.Combine(_setup.Dir, "sub", "b.tmp"), privacy.Items.Cast<FileError>().Single().File);

            // The 5 is 2 registry errors, 2 file errors and 1 privacy error.
            Assert.Equal(5, manager.FoundErrors.TotalCount);
        }

        [Fact]
        public void CancelScanStopsTheScanAtTheNextItem()
        {
            // Gives the file scan many items, so a cancel lands partway through.
            for (int i = 0; i < 300; i++)
            {
                File.WriteAllText(Path.Combine(_setup.Dir, i + ".tmp"), "x");
            }
            var manager = _setup.Manager();
            // With no registry problems, the first item event comes from the file scan.
            manager.SelectedScanCategories.Data.Registry.Problems.Clear();
            var ended = new ManualResetEventSlim();
            // Cancels on the first item event; the scan stops before the next item.
            EventHandler onItem = (s, e) => manager.CancelScan();
            EventHandler onCategory = (s, e) =>
            {
                // The Privacy "Complete" event marks the end of the scan, even a cancelled one.
                if (((Progress.CategoryProgressParams)e).Chapter == "Privacy" && ((Progress.CategoryProgressParams)e).Current == -1) ended.Set();
            };
            Progress.ProgressEvent += onItem;
            Progress.CategoryProgressEvent += onCategory;
            try
            {
                // Not awaited, because the end is signalled through the event instead.
                manager.ScanAsync();
                Assert.True(ended.Wait(60000), "the scan did not end");
            }
            finally
            {
                Progress.ProgressEvent -= onItem;
                Progress.CategoryProgressEvent -= onCategory;
            }

            Assert.True(manager.ErrorScanner.IsScanCancelled);
            // The one file whose progress fired is still added before the loop checks the flag.
            // After that, Privacy collects nothing because the flag is already set.
            Assert.Equal(1, manager.FoundErrors.TotalCount);
            Assert.Empty(manager.FoundErrors.Privacy.Errors);

            // A scan started while the cancelled one is still scanning runs alone.
            int restarts = 0, ends = 0;
            EventHandler restart = (s, e) =>
            {
                // Interlocked lets only the first item event restart the scan; later events from
                // either scan do nothing.
                if (Interlocked.Increment(ref restarts) != 1) return;
                // Cancelling and starting again inside the handler happens while the first scan is
                // still inside its item loop.
                manager.CancelScan();
                manager.ScanAsync();
            };
            EventHandler onEnd = (s, e) =>
            {
                if (((Progress.CategoryProgressParams)e).Chapter == "Privacy" && ((Progress.CategoryProgressParams)e).Current == -1) Interlocked.Increment(ref ends);
            };
            Progress.ProgressEvent += restart;
            Progress.CategoryProgressEvent += onEnd;
            try
            {
                manager.ScanAsync();
                Assert.True(SpinWait.SpinUntil(() => ends > 0, 60000), "the scan did not end");
                // Only one scan reaches its end within a second of the first end.
                Assert.False(SpinWait.SpinUntil(() => ends > 1, 1000), "the cancelled scan went on");
            }
            finally
            {
                Progress.ProgressEvent -= restart;
                Progress.CategoryProgressEvent -= onEnd;
            }
            // The 302 is the 300 files plus a.tmp and sub\b.tmp, showing the restarted scan ran in
            // full.
            Assert.Equal(302, Assert.Single(manager.FoundErrors.Files.Errors).Items.Count);
        }

        [Fact]
        public void ScanCategoriesLoadTheDefaultsAndReadBackASavedChoice()
        {
            var defaults = new ScanCategories();
            var windows = defaults.Data.Files.Categories.Single(c => c.Name == "Windows");
            Assert.Empty(windows.Problems.Single(p => p.Name == "Empty Recycle Bin").Paths);
            Assert.NotEmpty(defaults.Data.Registry.Problems);
            Assert.NotEmpty(defaults.Data.Privacy.Categories);
            // Every problem in the default file is turned on.
            Assert.True(defaults.Data.Registry.Problems.Concat(defaults.Data.Files.Categories.Concat(defaults.Data.Privacy.Categories).SelectMany(c => c.Problems)).All(p => p.IsTurnedOn));

            defaults.Data.Registry.Problems[0].IsTurnedOn = false;
            defaults.Save();
            // Save writes ScanCategories.xml, so a new instance reads the saved choice instead of
            // the defaults.
            Assert.False(new ScanCategories().Data.Registry.Problems[0].IsTurnedOn);

            // The broken XML makes Deserialize throw, so the load falls back to the defaults,
            // where the first problem is on again.
            File.WriteAllText(Path.Combine("Sets", "ScanCategories.xml"), "<broken");
            Assert.True(new ScanCategories().Data.Registry.Problems[0].IsTurnedOn);
        }

        [Fact]
        public void SettingsLoadTheDefaultsAndReadBackASavedChange()
        {
            var settings = new Settings();
            // The expected default settings.
            Assert.True(settings.Data.RunErrorScanAtStartup);
            Assert.True(settings.Data.CheckForUpdates);
            Assert.False(settings.Data.ScheduleScan);

            settings.Data.CheckForUpdates = false;
            settings.Data.TimeSelectedInd = 7;
            settings.Save();
            var read = new Settings();
            Assert.False(read.Data.CheckForUpdates);
            Assert.Equal(7, read.Data.TimeSelectedInd);
        }

        [Fact]
        public void DaysAreEnabledOnlyForSelectedDaysOfAScheduledScan()
        {
            // Built directly, without reading any file.
            var data = new Settings.SettingsData();
            data.DaySelectedInd = 1;
            // As the asserts show, the days count as enabled only when ScheduleScan is true and
            // DaySelectedInd is nonzero.
            Assert.False(data.IsDaysEnabled);
            data.ScheduleScan = true;
            Assert.True(data.IsDaysEnabled);
            data.DaySelectedInd = 0;
            Assert.False(data.IsDaysEnabled);
            data.DaySelectedInd = 1;
            Assert.True(data.IsDaysEnabled);
            data.ScheduleScan = false;
            Assert.False(data.IsDaysEnabled);
        }
    }
}
