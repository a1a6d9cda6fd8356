// Stand-in for the product's installer, which the update zip carries. It leaves a record that it
// ran, installed.txt beside itself, and exits.
using System;
using System.IO;

namespace Installer
{
    class Program
    {
        static void Main()
        {
            // Started from a backslash path under Mono, its own path keeps the backslashes.
            string self = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(self), "installed.txt"), DateTime.Now.ToString("o"));
        }
    }
}
