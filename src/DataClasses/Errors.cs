/*
 * Models scan results as three blocks, registry, files and privacy, each a list of named groups of
 * found items, and keeps running item counts that listeners can observe. Adding a group to a block
 * raises that block's TotalCount by the group's item count. Errors listens to each block and
 * re-sums the three into its own TotalCount whenever one changes. CleanDeleted removes the active
 * items from the chosen blocks and recounts them, and Refresh swaps in empty blocks. RegError and
 * FileError are the two item kinds; both carry an IsActive flag and the display strings Prob and
 * Det.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZalriLix.DataClasses
{
    public class Errors : INotifyPropertyChanged
    {
        private Block _registry;
        public Block Registry
        {
            get { return _registry; }
            private set
            {
                _registry = value;
                OnPropertyChanged("Registry");
            }
        }

        private Block _files;
        public Block Files
        {
            get { return _files; }
            private set
            {
                _files = value;
                OnPropertyChanged("Files");
            }
        }

        private Block _privacy;
        public Block Privacy
        {
            get { return _privacy; }
            private set
            {
                _privacy = value;
                OnPropertyChanged("Privacy");
            }
        }

        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            private set
            {
                _totalCount = value;
                OnPropertyChanged("TotalCount");
            }
        }

        public Errors()
        {
            // Each block's TotalCount changes are routed to InPropertyChanged, which keeps the
            // overall total in step.
            Registry = new Block();
            Registry.PropertyChanged += InPropertyChanged;
            Files = new Block();
            Files.PropertyChanged += InPropertyChanged;
            Privacy = new Block();
            Privacy.PropertyChanged += InPropertyChanged;
        }



        /// <summary>
        /// id picks the block: 0 for all three, 1 for registry, 2 for files and 3 for privacy; any
        /// other value only recomputes the overall total. Active items are the ones removed, and
        /// groups left empty stay in their block.
        /// </summary>
        public void CleanDeleted(int id = 0)
        {
            if (id == 0 || id == 1)
            {
                for (var i = 0; i < Registry.Errors.Count; i++)
                {
                    for (var j = 0; j < Registry.Errors[i].Items.Count; j++)
                    {
                        // Assumes every registry item is a RegError; a FileError here would make
                        // the cast throw.
                        if (!((RegError)Registry.Errors[i].Items[j]).IsActive)
                            continue;
                        Registry.Errors[i].Items.RemoveAt(j);
                        // Steps back because RemoveAt shifts the next item into slot j.
                        j--;
                    }
                }
                // The block count is rebuilt from scratch because the block does not track
                // removals. Each += raises TotalCount, so InPropertyChanged re-sums the overall
                // total at every step.
                Registry.TotalCount = 0;
                foreach (var errorGroup in Registry.Errors)
                {
                    Registry.TotalCount += errorGroup.Items.Count;
                }
            }

            if (id == 0 || id == 2)
            {
                for (var i = 0; i < Files.Errors.Count; i++)
                {
                    for (var j = 0; j < Files.Errors[i].Items.Count; j++)
                    {
                        // The files and privacy blocks both hold FileError items, so the same cast
                        // is used for each.
                        if (!((FileError)Files.Errors[i].Items[j]).IsActive)
                            continue;
                        Files.Errors[i].Items.RemoveAt(j);
                        j--;
                    }
                }
                Files.TotalCount = 0;
                foreach (var errorGroup in Files.Errors)
                {
                    Files.TotalCount += errorGroup.Items.Count;
                }
            }

            if (id == 0 || id == 3)
            {
                for (var i = 0; i < Privacy.Errors.Count; i++)
                {
                    for (var j = 0; j < Privacy.Errors[i].Items.Count; j++)
                    {
                        if (!((FileError) Privacy.Errors[i].Items[j]).IsActive)
                            continue;
                        Privacy.Errors[i].Items.RemoveAt(j);
                        j--;
                    }
                }
                Privacy.TotalCount = 0;
                foreach (var errorGroup in Privacy.Errors)
                {
                    Privacy.TotalCount += errorGroup.Items.Count;
                }
            }

            // Sets the overall total once more from the three block counts after the chosen blocks
            // are recounted.
            TotalCount = Registry.TotalCount + Files.TotalCount + Privacy.TotalCount;

        }


        /// <summary>
        /// Replaces all three blocks with new empty ones and wires their handlers again; listeners
        /// learn of the new blocks through the Registry, Files and Privacy notifications.
        /// </summary>
        public void Refresh()
        {
            Registry = new Block();
            Registry.PropertyChanged += InPropertyChanged;
            Files = new Block();
            Files.PropertyChanged += InPropertyChanged;
            Privacy = new Block();
            Privacy.PropertyChanged += InPropertyChanged;
            TotalCount = 0;
        }


        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reacts only to TotalCount changes from a block and re-sums all three, counting a missing
        /// block as zero. Example: counts of 12, 3 and 5 give 20, though each += here also raises
        /// this object's own TotalCount notification.
        /// </summary>
        private void InPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "TotalCount")
            {
                return;
            }
            TotalCount = 0;
            TotalCount += Registry != null ? Registry.TotalCount : 0;
            TotalCount += Files != null ? Files.TotalCount : 0;
            TotalCount += Privacy != null ? Privacy.TotalCount : 0;
        }

        #endregion
    }

    /// <summary>
    /// One category of results, holding its groups and a running item count. The count only grows
    /// from the collection handler, so code that removes items must set TotalCount itself, as
    /// CleanDeleted does.
    /// </summary>
    public class Block : INotifyPropertyChanged
    {
        private ObservableCollection<ErrorGroup> _errors;
        public ObservableCollection<ErrorGroup> Errors
        {
            get { return _errors; }
            private set
            {
                _errors = value;
                OnPropertyChanged("Errors");
            }
        }

        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            // The setter is public so that Errors.CleanDeleted can write the recounted value.
            set
            {
                _totalCount = value;
                OnPropertyChanged("TotalCount");
            }
        }

        public Block()
        {
            Errors = new ObservableCollection<ErrorGroup>();
            Errors.CollectionChanged += InCollectionChanged;
        }

        #region CollectionChanged

        /// <summary>
        /// Adds the item count of each newly added group as it stands at the moment of the add.
        /// Example: adding groups of 3 and then 5 items takes the count from 0 to 8; items added to
        /// a group afterwards are not counted.
        /// </summary>
        private void InCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (ErrorGroup newItem in e.NewItems)
            {
                TotalCount += newItem.Items.Count;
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

    /// <summary>
    /// A named list of found items; the two constructors copy either registry or file items into
    /// one Items list of the shared Error base type.
    /// </summary>
    public class ErrorGroup : INotifyPropertyChanged 
    {
        public ErrorGroup(string name, System.Collections.Generic.IEnumerable<RegError> errors)
        {
            Name = name;
            // Each group gets its own new collection, so groups never share an item list.
            Items = new ObservableCollection<Error>();
            foreach (var error in errors)
            {
                Items.Add(error);
            }
        }

        public ErrorGroup(string name, System.Collections.Generic.IEnumerable<FileError> errors)
        {
            Name = name;
            Items = new ObservableCollection<Error>();
            foreach (var error in errors)
            {
                Items.Add(error);
            }
        }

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

        private ObservableCollection<Error> _items;
        public ObservableCollection<Error> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// Common base that lets a group's Items hold either item kind; code tells the two apart by
    /// casting.
    /// </summary>
    public abstract class Error
    {
    }

    /// <summary>
    /// One registry finding: Type is a description of the problem, Key is the full key path, and
    /// ValueName and Value are optional.
    /// </summary>
    public class RegError : Error, INotifyPropertyChanged
    {
        public RegError(string type, string key, string valueName = null, string value = null)
        {
            // Items start active, and IsActive has the only public setter, so it is the one field
            // that changes after construction.
            IsActive = true;
            Type = type;
            // Det and Prob copy Type and Key so that both item kinds expose the same pair of
            // display properties.
            Det = Type;
            Key = key;
            Prob = Key;
            ValueName = valueName;
            Value = value;
        }

        #region Property

        private string _prob;
        public string Prob
        {
            get { return _prob; }
            private set
            {
                _prob = value;
                OnPropertyChanged("Prob");
            }
        }

        private string _det;
        public string Det
        {
            get { return _det; }
            private set
            {
                _det = value;
                OnPropertyChanged("Det");
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            private set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        private string _key;
        public string Key
        {
            get { return _key; }
            private set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        private string _valueName;
        public string ValueName
        {
            get { return _valueName; }
            private set
            {
                _valueName = value;
                OnPropertyChanged("ValueName");
            }
        }

        private string _errValue;
        public string Value
        {
            get { return _errValue; }
            private set
            {
                _errValue = value;
                OnPropertyChanged("Value");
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

    /// <summary>
    /// One found file with its size in kilobytes; Prob shows the path and Det the formatted size.
    /// </summary>
    public class FileError : Error, INotifyPropertyChanged
    {
        public FileError(string file, long sizeKb)
        {
            IsActive = true;
            File = file;
            Prob = File;
            SizeKb = sizeKb;
            // Above 1024 kb the size is shown in whole megabytes by integer division: 1536 gives
            // "1 Mb" and 3000 gives "2 Mb", while exactly 1024 stays "1024 kb".
            Det = SizeKb > 1024 ? string.Format("{0} Mb", (sizeKb / 1024)) : string.Format("{0} kb", sizeKb);
        }

        #region Property

        private string _prob;
        public string Prob
        {
            get { return _prob; }
            private set
            {
                _prob = value;
                OnPropertyChanged("Prob");
            }
        }

        private string _det;
        public string Det
        {
            get { return _det; }
            private set
            {
                _det = value;
                OnPropertyChanged("Det");
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        private string _file;
        public string File
        {
            get { return _file; }
            private set
            {
                _file = value;
                OnPropertyChanged("File");
            }
        }

        private long _sizeKb;
        public long SizeKb
        {
            get { return _sizeKb; }
            private set
            {
                _sizeKb = value;
                OnPropertyChanged("SizeKb");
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

    /// <summary>
    /// Fixed English descriptions of registry finding kinds, held as static readonly strings.
    /// </summary>
    public static class RegErrorType
    {
        public static readonly string EmptyKey = "Empty, unused registry key";
        public static readonly string EmptyTreeKey = "Empty, unused registry tree key";
        public static readonly string FileDoesNotExist = "File does not exist";
        public static readonly string FolderDoesNotExist = "Folder does not exist";
        public static readonly string FileOrFolderDoesNotExist = "File or folder does not exist";
        public static readonly string ModuleDoesNotExist = "Module does not exist";
        public static readonly string InvalidClsidAssociation = "Invalid CLSID association";
        public static readonly string InvalidAppIdReference = "Invalid AppID reference";
        public static readonly string InvalidProgIdAssociation = "Invalid ProgID association";
        public static readonly string InvalidTypeLibReference = "Invalid TypeLib reference";
        public static readonly string InvalidFileTypeReference = "Invalid file type reference";
        public static readonly string InvalidContextMenuEntry = "Invalid context menu entry";
        public static readonly string InvalidFileExtension = "Invalid file extension";
        public static readonly string InvalidHelpFileEntry = "Invalid help file entry";
        public static readonly string InvalidUninstallEntry = "Invalid uninstall entry";
        public static readonly string InvalidApplicationPath = "Invalid application path";
        public static readonly string InvalidFirewallRule = "Invalid firewall rule";
    }
}
