/*
 * Loads the user's scan choices from Sets\ScanCategories.xml when constructed, and falls back to
 * Sets\DefaultScanCategories.xml when that read fails. Save writes the current Data back to the
 * first file. The nested classes give the XML its shape: a ScanCategories root holds a Registry
 * block of problems, and Files and Privacy blocks of named categories, each with its own problems.
 * Each problem carries its paths and an on/off flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalriLix.DataClasses
{
    /// <summary>
    /// The user's choice of what to scan, kept in Sets\ScanCategories.xml the way Settings keeps
    /// Settings.xml.
    /// </summary>
    public class ScanCategories
    {
        public ScanCategories()
        {
            // Loading in the constructor means Data is filled before any caller reads it. If the
            // default file also fails, the exception leaves the constructor.
            Load();
        }

        public ScanCategoriesData Data { get; set; }

        /// <summary>
        /// Any failure reading ScanCategories.xml falls back to DefaultScanCategories.xml.
        /// </summary>
        void Load()
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(ScanCategoriesData));
            try
            {
                // Both paths are relative, so they resolve against the process's current
                // directory.
                using (Stream stream = File.OpenRead(@"Sets\ScanCategories.xml"))
                    Data = (ScanCategoriesData)deserializer.Deserialize(stream);
            }
            catch
            {
                // Any exception lands here, whether from a missing file or from broken XML such as
                // "<broken".
                using (Stream stream = File.OpenRead(@"Sets\DefaultScanCategories.xml"))
                    Data = (ScanCategoriesData)deserializer.Deserialize(stream);
            }
        }

        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ScanCategoriesData));

                // File.Create truncates an existing file, so each save replaces the whole choice.
                // Any error here is swallowed, and Save returns as usual.
                using (Stream stream = File.Create(@"Sets\ScanCategories.xml"))
                    serializer.Serialize(stream, Data);
            }
            catch { }
        }

        /// <summary>
        /// The root element is named ScanCategories, not ScanCategoriesData, and both files must
        /// use that name.
        /// </summary>
        [XmlRoot(ElementName = "ScanCategories")]
        public class ScanCategoriesData
        {
            public RegistryBlock Registry { get; set; }
            public CategoryBlock Files { get; set; }
            public CategoryBlock Privacy { get; set; }
        }

        public class RegistryBlock
        {
            public List<Problem> Problems { get; set; }
        }

        public class CategoryBlock
        {
            public List<Category> Categories { get; set; }
        }

        public class Category
        {
            public string Name { get; set; }
            public List<Problem> Problems { get; set; }
        }

        public class Problem
        {
            public string Name { get; set; }
            /// <summary>
            /// Each entry is written as its own Path element inside a Paths element.
            /// </summary>
            [XmlArrayItem("Path")]
            public List<string> Paths { get; set; }
            /// <summary>
            /// When the element is absent from the file, this keeps the bool default, false.
            /// </summary>
            public bool IsTurnedOn { get; set; }
        }
    }
}
