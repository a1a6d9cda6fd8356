/*
 * Tests that saved settings drive the program's per-user Windows startup entry and its
 * scheduled-scan timer. Each test saves settings, builds a UtilityClass from them, then changes
 * the live settings and checks the registry or the timer's interval.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using ZalriLix.DataClasses;

namespace ZalriLix.Tests
{
    public class StartupTests : IDisposable
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own temporary folder
        /// and key, and Dispose removes them.
        /// </summary>
        readonly TestSetup _setup = new TestSetup();

        public void Dispose()
        {
            _setup.Dispose();
        }

        [Fact]
        public void RunAtWindowsStartWritesAndRemovesTheRunValue()
        {
            // Windows has the Run key; Mono's registry may lack it.
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
            var settings = new Settings();
            settings.Data.RunAtWindowsStartup = true;
            settings.Save();

            var utility = new UtilityClass();
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                Assert.EndsWith("ZalriLix.exe", (string)key.GetValue("ZalriLix"));
            }

            utility.CurrentSettings.Data.RunAtWindowsStartup = false;
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                Assert.Null(key.GetValue("ZalriLix"));
            }
        }

        /// <summary>
        /// The scheduler's interval until the next run, on today's weekday only, at hh:mm.
        /// </summary>
        static TimeSpan NextOnlyToday(DateTime now, int hh, int mm)
        {
            // Seconds are dropped. At 10:30, slot 0:15 is already past today, so 7 days are added,
            // giving 6 days 13:45.
            now = now.Date.AddHours(now.Hour).AddMinutes(now.Minute);
            var next = now.Date.AddHours(hh).AddMinutes(mm);
            return (next > now ? next : next.AddDays(7)) - now;
        }

        static TimeSpan Interval(UtilityClass utility)
        {
            // The timer's type is not referenced here, so both the private field and its Interval
            // are read by reflection. Renaming either one breaks this helper.
            object timer = typeof(UtilityClass).GetField("_schedulerTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(utility);
            return (TimeSpan)timer.GetType().GetProperty("Interval").GetValue(timer);
        }

        [Fact]
        public void AScheduledScanRunsAtItsSlotAndAPassedTimeWaitsAWeek()
        {
            // Only today is chosen, at slot 0, 0:15 in the morning: past for all but the day's
            // first minutes.
            var settings = new Settings();
            settings.Data.DaySelectedInd = 1;
            // DayOfWeek's enum name is English in any culture, so Monday yields the property
            // "ScheduleMon".
            typeof(Settings.SettingsData).GetProperty("Schedule" + DateTime.Now.DayOfWeek.ToString().Substring(0, 3)).SetValue(settings.Data, true);
            settings.Data.ScheduleScan = true;
            settings.Save();

            var now = DateTime.Now;
            var utility = new UtilityClass();
            // The expected value counts from a time with its seconds dropped, so it is the upper
            // bound. The timer's own interval may be up to a minute shorter.
            Assert.InRange(Interval(utility), NextOnlyToday(now, 0, 15) - TimeSpan.FromMinutes(1), NextOnlyToday(now, 0, 15));

            int scans = 0;
            utility.ScanNow += (s, e) => scans++;
            utility.CurrentSettings.Data.ScheduleScan = false;
            utility.CurrentSettings.Data.TimeSelectedInd = 7;
            now = DateTime.Now;
            utility.CurrentSettings.Data.ScheduleScan = true;
            // Re-enabling the schedule must raise ScanNow exactly once.
            Assert.Equal(1, scans);
            // These assertions pair slot 7 with 2:00.
            Assert.InRange(Interval(utility), NextOnlyToday(now, 2, 0) - TimeSpan.FromMinutes(1), NextOnlyToday(now, 2, 0));
        }
    }
}
