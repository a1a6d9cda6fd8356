/*
 * Holds a licence activation record and an update notice as plain get/set properties, with no
 * logic, checks or change notification.
 */
using System;
using System.Windows;

namespace ZalriLix.DataClasses
{
    class ActivateInfo
    {
        public string Email { get; set; }
        public bool IsActivate { get; set; }
        public string License { get; set; }
        public string Mid { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }

        public string NewVersion { get; set; }
        public string DownloadUrl { get; set; }
    }
}
