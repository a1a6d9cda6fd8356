using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ZalriLix.DataClasses;

namespace ZalriLix.ScanClasses
{
    /// <summary>
    /// Finds registry and file problems. IsScanCancelled true means idle; a scan stops at the next
    /// item once it turns true and returns what it found so far.
    /// </summary>
    public class Scanning : INotifyPropertyChanged
    {
        // Static so that the static file scan sees it too.
        private static bool _isScanCancelled = true;

        public Scanning()
        {
            RegScan = new RegScanner();
        }

        public bool IsScanCancelled
        {
            get { return _isScanCancelled; }
            set
            {
                _isScanCancelled = value;
                OnPropertyChanged("IsScanCancelled");
            }
        }

        public RegScanner RegScan { get; private set; }

        public class RegScanner
        {
            /// <summary>
            /// Each path is a full key name such as "HKEY_CURRENT_USER\Software\X"; a missing key is
            /// skipped. The checks do not depend on name.
            /// </summary>
            public Task<List<RegError>> AllScan(IEnumerable<string> paths, string name)
            {
                return Task.Factory.StartNew(() =>
                {
                    // The path's own key is never reported empty, only the keys below it.
                    var keys = new List<Tuple<RegistryKey, string, bool>>();
                    foreach (string path in paths)
                    {
                        RegistryKey root = RootOf(path);
                        if (root != null)
                        {
                            CollectKeys(root, path.Substring(path.IndexOf('\\') + 1), true, keys);
                        }
                    }

                    var errors = new List<RegError>();
                    for (int i = 0; i < keys.Count && !_isScanCancelled; i++)
                    {
                        try
                        {
                            using (RegistryKey key = keys[i].Item1.OpenSubKey(keys[i].Item2))
                            {
                                if (key == null) continue;
                                Progress.SetProgress(new Progress.ProgressParams(key.Name, i + 1, keys.Count));
                                CheckKey(key, keys[i].Item3, errors);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return errors;
                });
            }

            /// <summary>
            /// The root is found by name, in the order Management.DeleteRegKeysAsync tries it.
            /// </summary>
            private static RegistryKey RootOf(string path)
            {
                if (path.IndexOf("HKEY_CLASSES_ROOT", StringComparison.Ordinal) != -1) return Registry.ClassesRoot;
                if (path.IndexOf("HKEY_CURRENT_USER", StringComparison.Ordinal) != -1) return Registry.CurrentUser;
                if (path.IndexOf("HKEY_LOCAL_MACHINE", StringComparison.Ordinal) != -1) return Registry.LocalMachine;
                return null;
            }

            private static void CollectKeys(RegistryKey root, string subKey, bool isTop, List<Tuple<RegistryKey, string, bool>> keys)
            {
                if (_isScanCancelled) return;
                string[] names;
                try
                {
                    using (RegistryKey key = root.OpenSubKey(subKey))
                    {
                        if (key == null) return;
                        names = key.GetSubKeyNames();
                    }
                }
                catch (Exception)
                {
                    return;
                }
                keys.Add(Tuple.Create(root, subKey, isTop));
                foreach (string name in names)
                {
                    CollectKeys(root, subKey.TrimEnd('\\') + "\\" + name, false, keys);
                }
            }

            private static void CheckKey(RegistryKey key, bool isTop, List<RegError> errors)
            {
                string[] valueNames = key.GetValueNames();
                if (!isTop && valueNames.Length == 0 && key.SubKeyCount == 0)
                {
                    errors.Add(new RegError(RegErrorType.EmptyKey, key.Name));
                    return;
                }
                foreach (string valueName in valueNames)
                {
                    try
                    {
                        RegistryValueKind kind = key.GetValueKind(valueName);
                        if (kind != RegistryValueKind.String && kind != RegistryValueKind.ExpandString) continue;
                        var text = (string)key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        if (!PathExists(text))
                        {
                            errors.Add(new RegError(RegErrorType.FileOrFolderDoesNotExist, key.Name, valueName, text));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// False only for a rooted path where neither a file nor a folder exists; of a text
            /// that starts with a quote only the quoted part counts, and an unquoted text also
            /// counts as present when the text up to one of its spaces names a file, the way
            /// Windows reads an unquoted command line.
            /// </summary>
            private static bool PathExists(string text)
            {
                string path = Environment.ExpandEnvironmentVariables(text);
                if (path.StartsWith("\""))
                {
                    int end = path.IndexOf('"', 1);
                    path = end == -1 ? path.Substring(1) : path.Substring(1, end - 1);
                }
                else if (Path.IsPathRooted(path))
                {
                    for (int i = path.IndexOf(' '); i != -1; i = path.IndexOf(' ', i + 1))
                        if (File.Exists(path.Substring(0, i))) return true;
                }
                return !Path.IsPathRooted(path) || File.Exists(path) || Directory.Exists(path);
            }
        }

        public static class Files
        {
            /// <summary>
            /// Each path names a folder, or a folder and a file mask where its last part holds * or
            /// ?; a missing or unreadable folder is skipped.
            /// </summary>
            public static Task<List<FileError>> AllScan(IEnumerable<string> paths)
            {
                return Task.Factory.StartNew(() =>
                {
                    var files = new List<FileInfo>();
                    foreach (string path in paths.Select(Environment.ExpandEnvironmentVariables))
                    {
                        string folder = path;
                        string mask = "*";
                        string last = Path.GetFileName(path);
                        if (last.IndexOfAny(new[] { '*', '?' }) != -1)
                        {
                            folder = Path.GetDirectoryName(path);
                            mask = last;
                        }
                        CollectFiles(new DirectoryInfo(folder), mask, files);
                    }

                    var errors = new List<FileError>();
                    for (int i = 0; i < files.Count && !_isScanCancelled; i++)
                    {
                        Progress.SetProgress(new Progress.ProgressParams(files[i].FullName, i + 1, files.Count));
                        errors.Add(new FileError(files[i].FullName, files[i].Length / 1024));
                    }
                    return errors;
                });
            }

            private static void CollectFiles(DirectoryInfo folder, string mask, List<FileInfo> files)
            {
                if (_isScanCancelled) return;
                try
                {
                    files.AddRange(folder.GetFiles(mask));
                    foreach (DirectoryInfo sub in folder.GetDirectories())
                    {
                        CollectFiles(sub, mask, files);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
