/*
 * Provides the small notice window that shows a number of errors in the bottom-right corner of the
 * screen's work area. It has two buttons: one only hides the window, and the other hides it and
 * then raises OkBuy, which App uses to start the purchase flow.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using System.Security.Cryptography;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Media.Animation;
using System.Media;
using System.Windows.Controls.Primitives;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZalriLix
{
    /// <summary>
    /// Notification.xaml 的交互逻辑
    /// </summary>
    public partial class Notification : Window
    {
        #region Events

        public event EventHandler<TrueClass> OkBuy;
        /// <summary>
        /// Yes starts as true, and this window never changes it.
        /// </summary>
        public class TrueClass : EventArgs
        {
            public bool Yes = true;
        }

        #endregion
        public Notification()
        {
            this.InitializeComponent();
            // The notice stays out of the taskbar and is reached only by the window itself.
            this.ShowInTaskbar = false;
        }

        public void SetErrorCount(int errorCount)
        {
            // With a 1920x1040 work area and a 300x120 window, Left becomes 1620 and Top 920, so
            // the window sits in the bottom-right corner just above the taskbar.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height - this.Height;

            this.TextBlock_Errors.Text = errorCount.ToString();
        }

        private void Button_Later_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Button_Fix_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            // Without a subscriber, the button only hides the window.
            if (OkBuy != null)
            {
                this.OkBuy(this, new TrueClass());
            }
        }
    }
}
