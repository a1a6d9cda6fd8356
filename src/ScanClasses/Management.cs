/*
 * Coordinates a scan-and-clean cycle over three result sections: registry, files and privacy.
 * ScanAsync walks the enabled problems of each section in turn, reports progress per stage and
 * fills FoundErrors with one group per problem that found something. DeleteRegKeysAsync and
 * DeleteFilesAsync later read the same FoundErrors, act on the items still marked active, and then
 * call CleanDeleted with a section number. _scanNumber and ErrorScanner.IsScanCancelled are shared
 * state that decide whether a scan may start and whether a running one may keep writing results.
 * Property setters raise PropertyChanged so bound views see replaced objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading.Tasks;
using ZalriLix.DataClasses;

namespace ZalriLix.ScanClasses
{
    public class Management : INotifyPropertyChanged
    {
        /// <summary>
        /// Native call that empties the recycle bin; the flags argument is a bitwise combination of
        /// RecycleFlags.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);
        /// <summary>
        /// Each value is a distinct bit, so the three can be OR-ed into one dwFlags argument that
        /// suppresses the confirmation dialog, the progress window and the sound together.
        /// </summary>
        enum RecycleFlags : uint
        {
            SherbNoConfirmation = 0x00000001,
            SherbNoProgressui = 0x00000002,
            SherbNoSound = 0x00000004
        }

        private UtilityClass _utility;
        private ScanCategories _selectedScanCategories;
        private BackUps _backUps;
        private Errors _foundErrors;
        private Scanning _errorScanner;
        /// <summary>
        /// Run counter: each ScanAsync call increments it and keeps its own copy, so an older run
        /// can tell it has been replaced. For example, run one captures 1, a second run raises it
        /// to 2, and run one sees 1 != 2 after its next await and returns.
        /// </summary>
        private int _scanNumber;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is null while no handler is subscribed, so the event is raised only when
        /// something listens.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public Management()
        {
            Utility = new UtilityClass();
            // Lets the utility object request a scan through its ScanNow event; StartScan decides
            // whether to act on it.
            Utility.ScanNow += StartScan;
            SelectedScanCategories = new ScanCategories();
            BackUps = new BackUps();
            FoundErrors = new Errors();
            ErrorScanner = new Scanning();
        }

        private void StartScan(object sender, EventArgs e)
        {
            // Starts a scan only when the flag is true, meaning no scan is running or the last one
            // was cancelled; a request that arrives mid-scan is ignored.
            if (ErrorScanner.IsScanCancelled)
            {
                ScanAsync();
            }
        }

        public UtilityClass Utility
        {
            get { return _utility; }
            private set
            {
                _utility = value;
                OnPropertyChanged("Utility");
            }
        }

        public ScanCategories SelectedScanCategories
        {
            get { return _selectedScanCategories; }
            set
            {
                _selectedScanCategories = value;
                OnPropertyChanged("SelectedScanCategories");
            }
        }

        public BackUps BackUps
        {
            get { return _backUps; }
            set
            {
                _backUps = value;
                OnPropertyChanged("BackUps");
            }
        }

        public Errors FoundErrors
        {
            get { return _foundErrors; }
            set
            {
                _foundErrors = value;
                OnPropertyChanged("FoundErrors");
            }
        }

        public Scanning ErrorScanner
        {
            get { return _errorScanner; }
            private set
            {
                _errorScanner = value;
                OnPropertyChanged("ErrorScanner");
            }
        }

        public void WindowIsClosing()
        {
            // Persists the settings and the category selection when the window closes.
            Utility.CurrentSettings.Save();
            SelectedScanCategories.Save();
        }

        public void CancelScan()
        {
            // ScanAsync never reads this flag between steps. Setting it lets StartScan begin a new
            // run, which then supersedes the current one through _scanNumber.
            ErrorScanner.IsScanCancelled = true;
        }

        /// <summary>
        /// Returns void, so callers cannot await it or see its exceptions. IsScanCancelled is false
        /// while the scan runs and true once it ends, which is how StartScan tells an idle scanner
        /// from a busy one. A scan started after a cancel takes over: the cancelled one stops at
        /// its next step without touching the new results.
        /// </summary>
        public async void ScanAsync()
        {
            int scan = ++_scanNumber;
            ErrorScanner.IsScanCancelled = false;
            FoundErrors.Refresh();

            // Counts the enabled problems for the progress denominator. current is incremented
            // before each report, so three enabled problems report 1/3, 2/3 and 3/3.
            int total = SelectedScanCategories.Data.Registry.Problems.Count(prob => prob.IsTurnedOn);
            int current = 0;
            foreach (ScanCategories.Problem problem in SelectedScanCategories.Data.Registry.Problems.Where(prob => prob.IsTurnedOn))
            {
                Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Registry", problem.Name, ++current, total));
                List<RegError> regErrors = await ErrorScanner.RegScan.AllScan(problem.Paths, problem.Name);
                // Checked after every await; a newer run has taken over FoundErrors, so this run
                // must stop before adding groups.
                if (scan != _scanNumber) return;
                // Problems that found nothing add no group, so empty groups never appear in the
                // results.
                if (regErrors.Count != 0)
                {
                    FoundErrors.Registry.Errors.Add(new ErrorGroup(problem.Name, regErrors));
                }
            }
            // The -1 pair together with the name "Complete" marks the end of a stage rather than a
            // step count.
            Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Registry", "Complete", -1, -1));

            // The total spans all categories and current is not reset per category, so categories
            // with 2 and 3 enabled problems report steps 1 through 5.
            total = SelectedScanCategories.Data.Files.Categories.Sum(cat => cat.Problems.Count(prob => prob.IsTurnedOn));
            current = 0;
            foreach (ScanCategories.Category category in SelectedScanCategories.Data.Files.Categories)
            {
                foreach (ScanCategories.Problem problem in category.Problems.Where(prob => prob.IsTurnedOn))
                {
                    // Group names are prefixed with the category, so category A with problem B
                    // becomes "A: B".
                    string groupName = string.Format("{0}: {1}", category.Name, problem.Name);
                    Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Files", groupName, ++current, total));
                    // A problem with exactly this name empties the bin during the scan instead of
                    // listing files. It still counts as a progress step but adds no group, and
                    // since there is no await the run token is not checked.
                    if (problem.Name == "Empty Recycle Bin")
                    {
                        CleanRecycleBin();
                        continue;
                    }
                    // Uses the static Scanning.Files scanner, not a member of the ErrorScanner
                    // instance.
                    List<FileError> fileErrors = await Scanning.Files.AllScan(problem.Paths);
                    if (scan != _scanNumber) return;
                    if (fileErrors.Count != 0)
                    {
                        FoundErrors.Files.Errors.Add(new ErrorGroup(groupName, fileErrors));
                    }
                }
            }
            Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Files", "Complete", -1, -1));

            total = SelectedScanCategories.Data.Privacy.Categories.Sum(cat => cat.Problems.Count(prob => prob.IsTurnedOn));
            current = 0;
            foreach (ScanCategories.Category category in SelectedScanCategories.Data.Privacy.Categories)
            {
                foreach (ScanCategories.Problem problem in category.Problems.Where(prob => prob.IsTurnedOn))
                {
                    string groupName = string.Format("{0}: {1}", category.Name, problem.Name);
                    Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Privacy", groupName, ++current, total));
                    // Privacy problems reuse the file scanner but store their groups in the
                    // Privacy section and have no recycle-bin special case.
                    List<FileError> privacyErrors = await Scanning.Files.AllScan(problem.Paths);
                    if (scan != _scanNumber) return;
                    if (privacyErrors.Count != 0)
                    {
                        FoundErrors.Privacy.Errors.Add(new ErrorGroup(groupName, privacyErrors));
                    }
                }
            }
            Progress.SetCategoryProgress(new Progress.CategoryProgressParams("Privacy", "Complete", -1, -1));

            // Marks the scanner idle so StartScan can run again. A superseded run returns early
            // and never reaches this line, which leaves the flag to the newer run.
            ErrorScanner.IsScanCancelled = true;
        }

        private static void CleanRecycleBin()
        {
            try
            {
                // A null root path targets every drive's bin. The returned result is ignored and
                // exceptions are swallowed, so a failure leaves no trace.
                SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.SherbNoConfirmation | RecycleFlags.SherbNoProgressui | RecycleFlags.SherbNoSound);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Groups are handled one at a time: a backup of the group is saved first, then its active
        /// items are deleted on a worker task that is awaited before the next group.
        /// CleanDeleted(1) runs only after every group is done.
        /// </summary>
        public async Task DeleteRegKeysAsync()
        {
            // Shared by every item in the worker lambda and reset at the start of each item.
            RegistryKey regKey = null;
            foreach (ErrorGroup group in FoundErrors.Registry.Errors)
            {
                BackUps.SaveNewBackup(group);
                await Task.Factory.StartNew(() =>
                {
                    foreach (RegError error in group.Items.OfType<RegError>().Where(p => p.IsActive))
                    {
                        try
                        {
                            regKey = null;
                            // The hive is picked by substring anywhere in the key, checked in the
                            // order classes root, current user, local machine; keys naming none of
                            // these are skipped.
                            if (error.Key.IndexOf("HKEY_CLASSES_ROOT", StringComparison.Ordinal) != -1)
                            {
                                regKey = Registry.ClassesRoot;
                            }
                            else if (error.Key.IndexOf("HKEY_CURRENT_USER", StringComparison.Ordinal) != -1)
                            {
                                regKey = Registry.CurrentUser;
                            }
                            else if (error.Key.IndexOf("HKEY_LOCAL_MACHINE", StringComparison.Ordinal) != -1)
                            {
                                regKey = Registry.LocalMachine;
                            }
                            else
                            {
                                continue;
                            }

                            if (regKey == null)
                            {
                                continue;
                            }

                            // Everything after the first backslash becomes the subkey, so
                            // "HKEY_CURRENT_USER\Software\X" gives "Software\X". With no
                            // backslash, IndexOf returns -1 and the whole string is used.
                            string subKey = error.Key.Substring(error.Key.IndexOf('\\') + 1);
                            // When both ValueName and Value are null the whole key tree is
                            // removed; otherwise only the named value is deleted.
                            if (error.ValueName == null && error.Value == null)
                            {
                                regKey.DeleteSubKeyTree(subKey);
                            }
                            else
                            {
                                // Replaces the hive with the opened subkey, so the later Flush and
                                // Close act on that subkey. After a tree delete they act on the
                                // hive root instead.
                                regKey = regKey.OpenSubKey(subKey, true);
                                if (regKey != null)
                                {
                                    regKey.DeleteValue(error.ValueName);
                                }
                            }

                            // Null here means the subkey could not be opened, so there is nothing
                            // to flush.
                            if (regKey == null)
                            {
                                continue;
                            }
                            regKey.Flush();
                            regKey.Close();
                        }
                        catch (Exception)
                        {
                            // A failure on one item is swallowed after closing any open key, and
                            // the loop moves on to the next item.
                            if (regKey != null) regKey.Close();
                        }
                    }
                });
            }
            FoundErrors.CleanDeleted(1);
        }

        public async Task DeleteFilesAsync()
        {
            // Deletion runs on a worker task. The Files (2) and Privacy (3) sections are cleaned
            // only after every delete has been attempted.
            await Task.Factory.StartNew(DeleteActiveFiles);
            FoundErrors.CleanDeleted(2);
            FoundErrors.CleanDeleted(3);
        }

        private void DeleteActiveFiles()
        {
            // File.Delete does not throw for a missing file. Other failures are swallowed per file
            // so one locked file does not stop the rest.
            foreach (FileError error in FoundErrors.Files.Errors.SelectMany(errs => errs.Items.OfType<FileError>().Where(p => p.IsActive)))
            {
                try
                {
                    File.Delete(error.File);
                }
                catch (Exception)
                {
                }
            }
            // Privacy items are deleted the same way, after all file items.
            foreach (FileError error in FoundErrors.Privacy.Errors.SelectMany(errs => errs.Items.OfType<FileError>().Where(p => p.IsActive)))
            {
                try
                {
                    File.Delete(error.File);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
