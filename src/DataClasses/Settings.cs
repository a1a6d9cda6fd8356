/*
 * Loads an XML settings file into a bindable object when constructed and writes it back on
 * request. Settings owns one SettingsData instance, filled by Load from Sets\Settings.xml or, if
 * that read throws, from Sets\DefaultSettings.xml. Both relative paths resolve against the
 * process's current working directory. SettingsData raises PropertyChanged on every property set.
 * The ScheduleScan and DaySelectedInd setters also recompute IsDaysEnabled.
 */
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace ZalriLix.DataClasses
{
    public class Settings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Creating a Settings reads from disk at once. Data is filled before the constructor
        /// returns, or the constructor throws.
        /// </summary>
        public Settings()
        {
            Load();
        }

        SettingsData _data;
        /// <summary>
        /// Raising "Data" when the whole object is replaced, as Load does, lets bindings to Data's
        /// members switch to the new instance.
        /// </summary>
        public SettingsData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Any exception from the user file (missing, locked or malformed XML) sends control to the
        /// default file. If that read also throws, the exception leaves Load and so the
        /// constructor.
        /// </summary>
        void Load()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(SettingsData));
                using (Stream stream = File.OpenRead(@"Sets\Settings.xml"))
                    Data = (SettingsData)deserializer.Deserialize(stream);
            }
            catch { 
                XmlSerializer deserializer = new XmlSerializer(typeof(SettingsData));
                using (Stream stream = File.OpenRead(@"Sets\DefaultSettings.xml"))
                    Data = (SettingsData)deserializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// File.Create truncates an existing Settings.xml before writing, and the next Load reads
        /// that file. Every exception is caught and ignored, so Save returns normally whether or
        /// not the file was written, including when the Sets folder is absent.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SettingsData));
                
                using (Stream stream = File.Create(@"Sets\Settings.xml"))
                    serializer.Serialize(stream, Data);
            }
            catch { }
        }

        /// <summary>
        /// The file holds the ElementName strings, not the property names. Renaming a property is
        /// harmless, but changing an ElementName leaves that property at its default when older
        /// files are read, since XmlSerializer skips unknown elements.
        /// </summary>
        [XmlRoot(ElementName="Settings")]
        public class SettingsData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Each setter passes its own property name as a string. The string must match the
            /// property name exactly, or bindings will not refresh.
            /// </summary>
            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }

            bool _runErrorScanAtStartup;
            [XmlElement(ElementName = "RunScanAtStart")]
            public bool RunErrorScanAtStartup
            {
                get { return _runErrorScanAtStartup; }
                set
                {
                    _runErrorScanAtStartup = value;
                    OnPropertyChanged("RunErrorScanAtStartup");
                }
            }

            bool _checkForUpdates;
            [XmlElement(ElementName = "CheckForUpdates")]
            public bool CheckForUpdates
            {
                get { return _checkForUpdates; }
                set
                {
                    _checkForUpdates = value;
                    OnPropertyChanged("CheckForUpdates");
                }
            }

            bool _runAtWindowsStartup;
            [XmlElement(ElementName = "RunProgramAtStart")]
            public bool RunAtWindowsStartup
            {
                get { return _runAtWindowsStartup; }
                set
                {
                    _runAtWindowsStartup = value;
                    OnPropertyChanged("RunAtWindowsStartup");
                }
            }

            /// <summary>
            /// Turning the scan off always clears IsDaysEnabled. Turning it on sets IsDaysEnabled
            /// only when DaySelectedInd is 1. For any other index, IsDaysEnabled keeps its current
            /// value.
            /// </summary>
            bool _scheduleScan;
            [XmlElement(ElementName = "ScheduleScan")]
            public bool ScheduleScan
            {
                get { return _scheduleScan; }
                set
                {
                    _scheduleScan = value;
                    if (value == false) {
                        IsDaysEnabled = false;
                    }
                    else {
                        if (DaySelectedInd == 1)
                            IsDaysEnabled = true;
                    }
                    OnPropertyChanged("ScheduleScan");
                }
            }

            /// <summary>
            /// IsDaysEnabled ends up true only when the index is 1 and ScheduleScan is already on.
            /// Example: with ScheduleScan true, setting 1 gives true, then setting 0 gives false.
            /// With ScheduleScan false, setting 1 gives false.
            /// </summary>
            int _daySelectedInd;
            [XmlElement(ElementName = "Day_SelectedInd")]
            public int DaySelectedInd
            {
                get { return _daySelectedInd; }
                set
                {
                    _daySelectedInd = value;
                    if (value == 1 && ScheduleScan) {
                        IsDaysEnabled = true;
                    }
                    else {
                        IsDaysEnabled = false;
                    }
                    OnPropertyChanged("DaySelectedInd");
                }
            }

            /// <summary>
            /// The time and time-span indexes are stored as given and raise only their own
            /// notification. Nothing here ties them to the other properties.
            /// </summary>
            int _timeSelectedInd;
            [XmlElement(ElementName = "Time_SelectedInd")]
            public int TimeSelectedInd
            {
                get { return _timeSelectedInd; }
                set
                {
                    _timeSelectedInd = value;
                    OnPropertyChanged("TimeSelectedInd");
                }
            }

            int _timeSpanSelectedInd;
            [XmlElement(ElementName = "TimeSpan_SelectedInd")]
            public int TimeSpanSelectedInd
            {
                get { return _timeSpanSelectedInd; }
                set
                {
                    _timeSpanSelectedInd = value;
                    OnPropertyChanged("TimeSpanSelectedInd");
                }
            }

            /// <summary>
            /// This setter applies no rule, so any assignment, including one made while reading the
            /// XML, replaces the value that ScheduleScan and DaySelectedInd derived.
            /// </summary>
            bool _isDaysEnabled;
            [XmlElement(ElementName = "IsDaysEnabled")]
            public bool IsDaysEnabled
            {
                get { return _isDaysEnabled; }
                set
                {
                    _isDaysEnabled = value;
                    OnPropertyChanged("IsDaysEnabled");
                }
            }

            /// <summary>
            /// The seven day flags are independent of one another and of IsDaysEnabled. Setting a
            /// flag changes no other property, and clearing IsDaysEnabled does not reset them.
            /// </summary>
            bool _scheduleMon;
            [XmlElement(ElementName = "Schedule_Mon")]
            public bool ScheduleMon
            {
                get { return _scheduleMon; }
                set
                {
                    _scheduleMon = value;
                    OnPropertyChanged("ScheduleMon");
                }
            }

            bool _scheduleTue;
            [XmlElement(ElementName = "Schedule_Tue")]
            public bool ScheduleTue
            {
                get { return _scheduleTue; }
                set
                {
                    _scheduleTue = value;
                    OnPropertyChanged("ScheduleTue");
                }
            }

            bool _scheduleWed;
            [XmlElement(ElementName = "Schedule_Wed")]
            public bool ScheduleWed
            {
                get { return _scheduleWed; }
                set
                {
                    _scheduleWed = value;
                    OnPropertyChanged("ScheduleWed");
                }
            }

            bool _scheduleThu;
            [XmlElement(ElementName = "Schedule_Thu")]
            public bool ScheduleThu
            {
                get { return _scheduleThu; }
                set
                {
                    _scheduleThu = value;
                    OnPropertyChanged("ScheduleThu");
                }
            }

            bool _scheduleFri;
            [XmlElement(ElementName = "Schedule_Fri")]
            public bool ScheduleFri
            {
                get { return _scheduleFri; }
                set
                {
                    _scheduleFri = value;
                    OnPropertyChanged("ScheduleFri");
                }
            }

            bool _scheduleSat;
            [XmlElement(ElementName = "Schedule_Sat")]
            public bool ScheduleSat
            {
                get { return _scheduleSat; }
                set
                {
                    _scheduleSat = value;
                    OnPropertyChanged("ScheduleSat");
                }
            }

            bool _scheduleSun;
            [XmlElement(ElementName = "Schedule_Sun")]
            public bool ScheduleSun
            {
                get { return _scheduleSun; }
                set
                {
                    _scheduleSun = value;
                    OnPropertyChanged("ScheduleSun");
                }
            }
        }
    }
}
