/*
 * Keeps the list of registry backup files found in a Backups folder under the working directory,
 * and writes and replays them. SaveNewBackup writes the active RegError items of one group as a
 * line-per-tag text file and then reloads the list. RestoreAsync reads one listed file back and
 * writes each entry into the registry. Files is the shared state: the indexes given to
 * RestoreAsync and DeleteBackupFileAt point into it, so they match the list only as it stood after
 * the last Load or change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace ZalriLix.DataClasses
{
    public class BackUps : INotifyPropertyChanged
    {
        /// <summary>
        /// One listed backup, holding its path, the group name taken from the file name, and the
        /// creation time on disk; all three are set only by the constructor.
        /// </summary>
        public class BackUpFile : INotifyPropertyChanged
        {
            public BackUpFile(string path, string name, DateTime date)
            {
                FullPath = path;
                Name = name;
                Create = date;
            }

            #region Properties

            private string _name;
            public string Name
            {
                get { return _name; }
                private set
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            private string _fullPath;
            public string FullPath
            {
                get { return _fullPath; }
                private set
                {
                    _fullPath = value;
                    OnPropertyChanged("FullPath");
                }
            }

            private DateTime _create;
            public DateTime Create
            {
                get { return _create; }
                private set
                {
                    _create = value;
                    OnPropertyChanged("Create");
                }
            }

            #endregion

            #region Property Changed

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            #endregion
        }

        private ObservableCollection<BackUpFile> _files;

        public BackUps()
        {
            Files = new ObservableCollection<BackUpFile>();
            Load();
        }

        public ObservableCollection<BackUpFile> Files
        {
            get { return _files; }
            private set
            {
                _files = value;
                OnPropertyChanged("Files");
            }
        }

        /// <summary>
        /// Rebuilds Files from the files in Backups, in the order the directory listing returns
        /// them. A missing folder is created, and the list is left empty.
        /// </summary>
        private void Load()
        {
            Files.Clear();
            if (!Directory.Exists("Backups"))
            {
                Directory.CreateDirectory("Backups");
                return;
            }
            var filesInDir = Directory.GetFiles("Backups");
            foreach (var s in filesInDir)
            {
                var name = s;
                // Drops the "Backups\" prefix, then ".bak" plus the digits just before it, which
                // strips the stamp. Example: "Registry 20250312101500.bak" ends in 14 digits, so 18
                // characters go and "Registry " is left; digits in the group's name stay.
                name = name.Substring(name.IndexOf('\\') + 1);
                // Starts at 4 for the extension, then counts the digits just before it; the loop
                // stops at index 0, so a name made only of digits keeps its first character.
                var numLength = 4;
                for (var i = name.Length - 5; i > 0 && char.IsDigit(name[i]); i--)
                {
                    numLength++;
                }
                name = name.Remove(name.Length - numLength);
                // The date shown is the file's creation time, not the stamp in its name.
                Files.Add(new BackUpFile(s, name, File.GetCreationTime(s)));
            }
        }

        /// <summary>
        /// Writes nothing when the group is null or empty, when its first item is not a RegError,
        /// or when no item is active; only active items go into the file.
        /// </summary>
        public void SaveNewBackup(ErrorGroup regErrors)
        {
            if (regErrors == null || regErrors.Items == null
                || regErrors.Items.Count == 0 || !(regErrors.Items[0] is RegError))
            {
                return;
            }

            if (!regErrors.Items.Cast<RegError>().Any(err => err.IsActive))
            {
                return;
            }

            // The stamp is the year down to the second, padded, so 12 March 2025 10:15:00 gives
            // "20250312101500" and an earlier backup of the same group keeps its own file.
            var backupPath = $"Backups\\{regErrors.Name} {DateTime.Now:yyyyMMddHHmmss}.bak";

            // Load runs after the file is created, so the new backup is already listed while its
            // contents are still being written.
            var file = File.CreateText(backupPath);
            Load();
            file.WriteLine("<Errors>");

            foreach (var erItem in regErrors.Items.Cast<RegError>().Where(err => err.IsActive))
            {
                // A null name or value is written as the literal 'null' marker, which RestoreAsync
                // turns back into null.
                var erName = erItem.ValueName ?? "'null'";
                var erValue = erItem.Value ?? "'null'";

                // Each entry is exactly five lines, <Error>, <Key>, <Name>, <Value> and </Error>,
                // which is the fixed layout RestoreAsync reads back.
                file.WriteLine("<Error>");

                file.WriteLine("<Key>{0}</Key>", erItem.Key);
                file.WriteLine("<Name>{0}</Name>", erName);
                file.WriteLine("<Value>{0}</Value>", erValue);

                file.WriteLine("</Error>");
            }

            file.WriteLine("</Errors>");
            file.Close();
        }

        /// <summary>
        /// Replays one listed backup on a background task. Reading stops quietly at a wrong header,
        /// at the first line that is not &lt;Error&gt;, or when the file ends inside an entry.
        /// </summary>
        public async Task RestoreAsync(int index)
        {
            await Task.Factory.StartNew(() =>
            {
                using (var file = File.OpenText(Files[index].FullPath))
                {
                    var str = file.ReadLine();
                    if (str != "<Errors>")
                    {
                        return;
                    }
                    str = file.ReadLine();
                    while (str == "<Error>")
                    {
                        str = file.ReadLine();
                        if (str == null)
                        {
                            return;
                        }
                        // Takes the text between the first '>' and the last '<', so
                        // <Key>HKEY_CURRENT_USER\Software\X</Key> yields
                        // HKEY_CURRENT_USER\Software\X.
                        var key = str.Substring(str.IndexOf('>') + 1, str.LastIndexOf('<') - str.IndexOf('>') - 1);
                        str = file.ReadLine();
                        if (str == null)
                        {
                            return;
                        }
                        var erName = str.Substring(str.IndexOf('>') + 1, str.LastIndexOf('<') - str.IndexOf('>') - 1);

                        if (erName == "'null'")
                            erName = null;

                        str = file.ReadLine();
                        if (str == null)
                        {
                            return;
                        }
                        var value = str.Substring(str.IndexOf('>') + 1, str.LastIndexOf('<') - str.IndexOf('>') - 1);

                        if (value == "'null'")
                            value = null;

                        file.ReadLine();

                        // The next entry's opening line is read before the try, so an entry
                        // skipped by a continue below still leaves str on the following <Error> or
                        // </Errors> line.
                        str = file.ReadLine();
                        // A registry failure on one entry is swallowed by the catch below, and the
                        // loop moves on to the next entry.
                        try
                        {
                            RegistryKey regKey;

                            // The hive is picked by its name appearing anywhere in the key,
                            // checked in this order; a key naming none of the three is skipped.
                            if (key.IndexOf("HKEY_CLASSES_ROOT", StringComparison.Ordinal) != -1)
                                regKey = Registry.ClassesRoot;
                            else if (key.IndexOf("HKEY_CURRENT_USER", StringComparison.Ordinal) != -1)
                                regKey = Registry.CurrentUser;
                            else if (key.IndexOf("HKEY_LOCAL_MACHINE", StringComparison.Ordinal) != -1)
                                regKey = Registry.LocalMachine;
                            else
                                continue;

                            // Everything after the first backslash is the subkey path, which
                            // CreateSubKey opens for writing or creates when missing; a key with
                            // no backslash stays on the hive itself.
                            if (key.IndexOf('\\') != -1)
                                regKey = regKey.CreateSubKey(key.Substring(key.IndexOf('\\') + 1));

                            if (regKey == null)
                                continue;

                            // When the saved name or value was null, only the key is recreated;
                            // otherwise the value is written back as a string.
                            if (erName != null && value != null)
                                regKey.SetValue(erName, value);
                            regKey.Flush();
                            regKey.Close();
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Deletes each backup created more than the given number of days before midnight today.
        /// Example: with 7, a file made eight days ago at 10:00 is 7.58 days old and goes.
        /// </summary>
        public void RemoveBackupOlderThan(int days)
        {
            if (Files == null) return;
            var today = DateTime.Today;
            for (var i = 0; i < Files.Count; i++)
            {
                if ((today - Files[i].Create).TotalDays <= days) continue;
                DeleteBackupFileAt(i);
                // Steps back because RemoveAt shifts the next file into slot i.
                i--;
            }
        }

        /// <summary>
        /// The file on disk is deleted first, so a failing delete throws before the entry leaves
        /// Files.
        /// </summary>
        public void DeleteBackupFileAt(int index)
        {
            File.Delete(Files[index].FullPath);
            Files.RemoveAt(index);
        }

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
