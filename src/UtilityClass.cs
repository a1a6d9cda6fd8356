/*
 * Keeps the program's activation state, update checks, Windows startup entry and scan schedule in
 * one object that raises PropertyChanged for data binding. The constructor reads the machine
 * identifier, asks the activation server for license and version data, and loads Settings. It then
 * subscribes to the settings' PropertyChanged, so later changes to the startup, update-checking or
 * scheduling options take effect at once. UpdateInfo writes server replies into the private Info
 * object, and CheckForUpdate turns them into IsUpdateAvailable, which InstallUpdate requires
 * before it downloads and launches an installer. Scheduled scans run on a DispatcherTimer that
 * Scheduler rebuilds after every tick.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Codeplex.Data;
using Ionic.Zip;
using Microsoft.Win32;
using ZalriLix.DataClasses;

namespace ZalriLix
{
    /// <summary>
    /// Bindable state holder; every property setter raises PropertyChanged with the property's
    /// name, and the handlers below react to changes in the settings object.
    /// </summary>
    public class UtilityClass : INotifyPropertyChanged
    {
        private Settings _currentSettings;
        private string _email;
        private string _license;
        private bool _isActivated;
        private bool _isUpdateAvailable;
        /// <summary>
        /// Fires every 72 hours. CheckForUpdate is attached to its Tick only while the
        /// CheckForUpdates setting is on; the timer itself keeps running either way.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _updateTimer;
        /// <summary>
        /// Null while scheduled scanning is off; otherwise holds a one-shot interval to the next
        /// scan time and is replaced after each tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _schedulerTimer;
        /// <summary>
        /// Raised when a scheduled scan is due, and also right away when scheduling is switched on.
        /// </summary>
        public event EventHandler<SimpleClass> ScanNow;
        /// <summary>
        /// Carries the request parameters (email, machine id, product, version) and the fields the
        /// server sends back.
        /// </summary>
        private ActivateInfo Info { get; set; }

        public Settings CurrentSettings
        {
            get { return _currentSettings; }
            private set
            {
                _currentSettings = value;
                OnPropertyChanged("CurrentSettings");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string License
        {
            get { return _license; }
            private set
            {
                _license = value;
                OnPropertyChanged("License");
            }
        }

        public bool IsActivated
        {
            get { return _isActivated; }
            private set
            {
                _isActivated = value;
                OnPropertyChanged("IsActivated");
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return _isUpdateAvailable;
            }

            private set
            {
                _isUpdateAvailable = value;
                OnPropertyChanged("IsUpdateAvailable");
            }
        }

        public bool InstallingUpdateNow { get; set; }

        public UtilityClass()
        {
            // Fallback machine id, used only when the Cryptography registry key cannot be opened.
            string mid = "111111-1111-1111-1111-11111111";
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography\");
            if (key != null)
            {
                mid = key.GetValue("MachineGuid").ToString();
            }

            // Info must exist before IsProgActivated, which fills in its Email and sends it to the
            // server.
            Info = new ActivateInfo
            {
                Product = "zalrilix",
                Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Mid = mid
            };

            IsProgActivated();
            CurrentSettings = new Settings();
            // This check runs synchronously inside the constructor, so both server requests finish
            // or fail silently before construction continues.
            if (CurrentSettings.Data.CheckForUpdates) CheckForUpdate();
            // A null event argument makes AddStartup apply the current RunAtWindowsStartup value
            // unconditionally; SetCheckingUpdates instead returns at once on null, so the next
            // call changes nothing.
            AddStartup(null, null);
            SetCheckingUpdates(null, null);

            // Every handler gets every settings change and filters by PropertyName itself.
            CurrentSettings.Data.PropertyChanged += AddStartup;
            CurrentSettings.Data.PropertyChanged += SetCheckingUpdates;
            CurrentSettings.Data.PropertyChanged += SetScheduleScan;
            
            _updateTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = new TimeSpan(72, 0, 0)
            };
            // This sets only the initial Tick hookup; after construction, SetCheckingUpdates adds
            // or removes it as the setting changes.
            if (CurrentSettings.Data.CheckForUpdates) _updateTimer.Tick += CheckForUpdate;
            _updateTimer.Start();

            // Raises ScanNow and arms the schedule timer, but only if ScheduleScan is already on.
            ScheduleStart();
        }

        /// <summary>
        /// A null or blank email means the email stored in the registry is used; a non-blank one is
        /// saved there first. The server is then queried, and the results are copied into the
        /// notifying License and IsActivated properties.
        /// </summary>
        public void IsProgActivated(string email = null)
        {
            Info.Email = GetEmail(email);
            Email = Info.Email;
            UpdateInfo();
            License = Info.License;
            IsActivated = Info.IsActivate;
        }

        /// <summary>
        /// Sends two GET requests with the same query values, first to the activate endpoint and
        /// then to the update endpoint. Each reply has "&lt;BR&gt;" removed, is converted to UTF-8
        /// and parsed as JSON. Fields present in a reply overwrite Info; absent fields leave
        /// earlier values, and IsActivate is only ever set to true here. Any exception leaves Info
        /// as far as it got and is swallowed.
        /// </summary>
        private void UpdateInfo()
        {
            try
            {
                var url = string.Format(
                    "http://activation.example/activate.php?usr={0}&mid={1}&prod={2}&ver={3}",
                    Info.Email, Info.Mid, "zalrilix", Info.Version);

                var request = (HttpWebRequest)WebRequest.Create(url);
                var response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Uses the charset named in the response header, or ASCII when none is given.
                    var enc = response.CharacterSet != null ? Encoding.GetEncoding(response.CharacterSet) : Encoding.ASCII;
                    var newEnc = Encoding.UTF8;
                    var sr = new StreamReader(response.GetResponseStream());

                    var shiftJisBytes = enc.GetBytes(sr.ReadToEnd().Replace("<BR>",""));
                    response.Close();

                    // The text is encoded back to bytes in the response charset and then converted
                    // to UTF-8 bytes before being decoded as UTF-8.
                    var utf8Bytes = Encoding.Convert(enc, newEnc, shiftJisBytes);

                    var data = newEnc.GetString(utf8Bytes);
                    dynamic info = DynamicJson.Parse(data);
                    
                    // With DynamicJson, calling a member as a method reports whether the key
                    // exists; activation counts only when the value is the string "yes".
                    if (info.activate() && info.activate == "yes")
                    {
                        Info.IsActivate = true;
                    }
                    if (info.@new())
                    {
                        Info.NewVersion = info.@new;
                    }
                    if (info.url())
                    {
                        Info.DownloadUrl = info.url;
                    }
                    if (info.license())
                    {
                        Info.License = info.license;
                    }
                }

                url = string.Format(
                    "http://activation.example/update.php?usr={0}&mid={1}&prod={2}&ver={3}",
                    Info.Email, Info.Mid, "zalrilix", Info.Version);

                request = (HttpWebRequest)WebRequest.Create(url);
                response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // A non-OK status jumps to the empty catch, so none of the update reply's
                    // fields are applied.
                    throw new Exception();
                }
                var enc0 = response.CharacterSet != null ? Encoding.GetEncoding(response.CharacterSet) : Encoding.ASCII;
                var newEnc0 = Encoding.UTF8;
                var sr0 = new StreamReader(response.GetResponseStream());

                var shiftJisBytes0 = enc0.GetBytes(sr0.ReadToEnd().Replace("<BR>", ""));
                response.Close();

                var utf8Bytes0 = Encoding.Convert(enc0, newEnc0, shiftJisBytes0);

                var data0 = newEnc0.GetString(utf8Bytes0);
                dynamic info0 = DynamicJson.Parse(data0);

                if (info0.activate() && info0.activate == "yes")
                {
                    Info.IsActivate = true;
                }
                if (info0.@new())
                {
                    Info.NewVersion = info0.@new;
                }
                if (info0.url())
                {
                    Info.DownloadUrl = info0.url;
                }
                if (info0.license())
                {
                    Info.License = info0.license;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens HKLM\SOFTWARE\ZalriLix for writing, creating it when missing. It reads the stored
        /// "email" string when no email is given and stores the given one otherwise. On success the
        /// result can still be null when nothing was passed and nothing is stored; only the failure
        /// path turns null into an empty string.
        /// </summary>
        private static string GetEmail(string email = null)
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                if (key == null)
                {
                    throw new Exception();
                }

                // The key is opened writable because the method may delete or set the "email"
                // value.
                key = key.OpenSubKey("ZalriLix", true) ?? Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ZalriLix", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key == null)
                {
                    throw new Exception();
                }

                if (String.IsNullOrWhiteSpace(email))
                {
                    if (key.GetValueNames().Any(p => p == "email"))
                    {
                        // A value named "email" of any kind other than String is removed rather
                        // than read, so the stored email then counts as absent.
                        if (key.GetValueKind("email") != RegistryValueKind.String)
                        {
                            key.DeleteValue("email", false);
                        }
                        else email = (string)key.GetValue("email");
                    }
                }
                else
                {
                    key.SetValue("email", email, RegistryValueKind.String);
                }
                // Flushed before closing so the change is committed to the registry.
                key.Flush();
                key.Close();

                return email;
            }
            catch (Exception)
            {
                return email ?? String.Empty;
            }
        }

        /// <summary>
        /// Ignores a null argument and any property other than CheckForUpdates, then adds or
        /// removes the update handler on the 72-hour timer's Tick.
        /// </summary>
        private void SetCheckingUpdates(object sender, PropertyChangedEventArgs e)
        {
            if ((e == null) || (e.PropertyName != "CheckForUpdates")) return;

            if (CurrentSettings.Data.CheckForUpdates)
            {
                _updateTimer.Tick += CheckForUpdate;
            }
            else
            {
                _updateTimer.Tick -= CheckForUpdate;
            }
        }

        private void CheckForUpdate(object source = null, EventArgs e = null)
        {
            UpdateInfo();
            IsUpdateAvailable = !String.IsNullOrWhiteSpace(Info.NewVersion) && (Info.Version != Info.NewVersion);
        }

        /// <summary>
        /// Runs the check on a thread-pool thread, so both network requests and the
        /// IsUpdateAvailable notification happen off the caller's thread.
        /// </summary>
        public async Task CheckForUpdateAsync()
        {
            await Task.Factory.StartNew(RunCheckForUpdate);
        }

        /// <summary>
        /// Requires IsUpdateAvailable. Downloads Info.DownloadUrl as a zip into the temp folder,
        /// extracts it to a zalrilix subfolder that has been emptied first, and starts the first
        /// .exe entry. Returns true only once the process has been started; a missing zip, no .exe
        /// entry or any exception gives false.
        /// </summary>
        public bool InstallUpdate()
        {
            if (!IsUpdateAvailable) return false;
            try
            {
                const string zipName = "zalrilix-installer.zip";
                const string extFolderName = "zalrilix\\";

                var downloader = new WebClient();

                // The trailing backslash is trimmed so that each join with "\\" produces exactly
                // one separator.
                var tempDir = Path.GetTempPath().TrimEnd('\\');
                var zipPath = tempDir + "\\" + zipName;

                using (downloader) downloader.DownloadFile(Info.DownloadUrl, zipPath);
                if (File.Exists(zipPath))
                {
                    using (var zip = new ZipFile(zipPath))
                    {
                        // EntriesSorted is ordered by entry name, so this picks the alphabetically
                        // first .exe, which may sit inside a folder of the archive.
                        var exeName = zip.EntriesSorted.FirstOrDefault(p => p.FileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                        if (exeName == null) return false;
                        var path = tempDir + "\\" + extFolderName;

                        if (Directory.Exists(path))
                        {
                            // Removes old contents but keeps the folder itself, so files from
                            // earlier installers cannot mix with the new ones.
                            ClearFolder(path);
                        }
                        zip.ExtractAll(path);

                        // The entry name is relative to the archive root, so appending it to the
                        // extraction folder gives the extracted file's path.
                        path += exeName.FileName;
                        System.Diagnostics.Process.Start(path);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Works depth-first: each subfolder is emptied by the recursive call before its own
        /// Delete, because DirectoryInfo.Delete without the recursive flag only removes empty
        /// folders.
        /// </summary>
        private static void ClearFolder(string folderName)
        {
            DirectoryInfo dir = new DirectoryInfo(folderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName);
                di.Delete();
            }
        }

        private void AddStartup(object sender, PropertyChangedEventArgs e)
        {
            // Runs for a null argument (the constructor call) and for RunAtWindowsStartup changes
            // only.
            if ((e != null) && (e.PropertyName != "RunAtWindowsStartup")) return;
            try
            {
                // The per-user Run key starts the listed program at logon; the entry is named
                // "ZalriLix".
                var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run\\", true);
                if (key == null)
                {
                    return;
                }

                if (CurrentSettings.Data.RunAtWindowsStartup == true)
                {
                    var val = AppDomain.CurrentDomain.BaseDirectory;
                    // Both branches give exactly one separator, so "dir\" and "dir" both become
                    // "dir\ZalriLix.exe".
                    if (val[val.Length - 1] != '\\')
                    {
                        val += @"\ZalriLix.exe";
                    }
                    else
                    {
                        val += @"ZalriLix.exe";
                    }
                    key.SetValue("ZalriLix", val);
                }
                else
                {
                    // The false argument means a missing value is not an error when startup is
                    // turned off.
                    key.DeleteValue("ZalriLix", false);
                }
                key.Flush();
                key.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turning scheduling on raises ScanNow right away and arms the timer; turning it off stops
        /// the timer and drops it so no further ticks arrive.
        /// </summary>
        private void SetScheduleScan(object sender, PropertyChangedEventArgs e)
        {
            if ((e == null) || (e.PropertyName != "ScheduleScan")) return;

            if (CurrentSettings.Data.ScheduleScan)
            {
                ScheduleStart();
            }
            else
            {
                if (_schedulerTimer != null)
                {
                    _schedulerTimer.Stop();
                }
                _schedulerTimer = null;
            }
        }

        /// <summary>
        /// Called directly and also as the schedule timer's Tick handler. Each tick raises ScanNow,
        /// and Scheduler then replaces the timer with a new one for the next occurrence.
        /// </summary>
        private void ScheduleStart(object source = null, EventArgs e = null)
        {
            if (!CurrentSettings.Data.ScheduleScan) return;

            if (ScanNow != null)
            {
                ScanNow(this, new SimpleClass());
            }

            Scheduler();
        }

        private void Scheduler()
        {
            if (!CurrentSettings.Data.ScheduleScan) return;

            // The previous timer is stopped before a new one is created, so only one schedule
            // timer ever ticks.
            if (_schedulerTimer != null)
            {
                _schedulerTimer.Stop();
            }

            var date = DateTime.Now;
            // The scan time comes from two indexes. TimeSpanSelectedInd adds 12 hours per step,
            // and TimeSelectedInd counts 15-minute steps starting at 15, with integer division for
            // hours. For example, indexes 1 and 5 give 15 × 6 = 90 minutes, so hh = 12 + 1 = 13
            // and mm = 30, meaning 13:30.
            var hh = (CurrentSettings.Data.TimeSpanSelectedInd * 12) + (15 * (CurrentSettings.Data.TimeSelectedInd + 1) / 60);
            var mm = (15 * (CurrentSettings.Data.TimeSelectedInd + 1)) % 60;
            DayOfWeek? nextDay;

            // If today's scan time has not yet passed, today itself may be the next scan day.
            if ((date.Hour < hh) || ((date.Hour == hh) && (date.Minute < mm)))
            {
                nextDay = NextDayOfWeek(date.DayOfWeek, true);
            }
            else
            {
                nextDay = NextDayOfWeek(date.DayOfWeek);
            }

            // No day is returned when custom days are chosen but none is ticked; no timer is then
            // created.
            if (!nextDay.HasValue) return;

            // Days ahead, wrapped into 0–6: Friday (5) to Monday (1) gives −4 + 7 = 3.
            var i = ((int)nextDay.Value) - ((int)date.DayOfWeek);
            if (i < 0) i += 7;

            // Seconds are ignored. A result of zero or less happens when the only ticked day is
            // today and its time has passed: i is 0, the span is negative, and seven days are
            // added.
            var ts = new TimeSpan(i, hh, mm, 0);
            ts -= new TimeSpan(date.Hour, date.Minute, 0);
            if (ts <= TimeSpan.Zero) ts += TimeSpan.FromDays(7);

            _schedulerTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = ts
            };
            _schedulerTimer.Tick += ScheduleStart;
            _schedulerTimer.Start();
        }

        /// <summary>
        /// DaySelectedInd 0 means every day: the result is today when fromToday is set, otherwise
        /// the next day. For Saturday, day + 1 is the value 7, which is not a named DayOfWeek;
        /// Scheduler uses it only as a number, giving 7 − 6 = 1 day ahead.
        /// </summary>
        private DayOfWeek? NextDayOfWeek(DayOfWeek day, bool fromToday = false)
        {
            if (CurrentSettings.Data.DaySelectedInd == 0)
            {
                if (fromToday) return day;
                return day + 1;
            }
            // Each case checks today's flag only when fromToday is set, then walks the following
            // days in order and wraps around to the same weekday a week later. It returns null
            // when no day flag is set.
            switch (day)
            {
                case DayOfWeek.Monday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    }
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    }
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    }
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    }
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    break;
                case DayOfWeek.Friday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    }
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    break;
                case DayOfWeek.Saturday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    }
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    break;
                case DayOfWeek.Sunday:
                    if (fromToday)
                    {
                        if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    }
                    if (CurrentSettings.Data.ScheduleMon) return DayOfWeek.Monday;
                    if (CurrentSettings.Data.ScheduleTue) return DayOfWeek.Tuesday;
                    if (CurrentSettings.Data.ScheduleWed) return DayOfWeek.Wednesday;
                    if (CurrentSettings.Data.ScheduleThu) return DayOfWeek.Thursday;
                    if (CurrentSettings.Data.ScheduleFri) return DayOfWeek.Friday;
                    if (CurrentSettings.Data.ScheduleSat) return DayOfWeek.Saturday;
                    if (CurrentSettings.Data.ScheduleSun) return DayOfWeek.Sunday;
                    break;
            }
            return null;
        }

        /// <summary>
        /// A parameterless wrapper, because CheckForUpdate's optional parameters keep it from
        /// converting to the Action that StartNew takes.
        /// </summary>
        void RunCheckForUpdate()
        {
            CheckForUpdate();
        }

        /// <summary>
        /// Empty argument type carried by ScanNow.
        /// </summary>
        public class SimpleClass : EventArgs { }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
