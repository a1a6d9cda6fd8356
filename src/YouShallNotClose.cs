/*
 * A WPF confirmation dialog that reports the user's choice through CloseAnyway when Continue is
 * clicked, then closes itself. Checking the close-anyway option turns the panel red, disables
 * Continue and runs a five-second countdown on a worker task, which shows each number on the
 * button. The _isCounting flag is shared between that task and the UI handlers, and unchecking the
 * option clears it to stop the countdown early.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.CodeDom.Compiler;

namespace ZalriLix
{
    /// <summary>
    /// Interaction logic for YouShallNotClose.xaml
    /// </summary>
    public partial class YouShallNotClose : Window
    {
        public class TrueClass : EventArgs
        {
            public TrueClass(bool yes)
            {
                Yes = yes;
            }

            public bool Yes { get; private set; }
        }

        /// <summary>
        /// Raised only from the Continue click and before Close; Yes is true when the close-anyway
        /// option is checked.
        /// </summary>
        public event EventHandler<TrueClass> CloseAnyway;
        
        /// <summary>
        /// Clearing this from the UI thread makes the countdown loop stop at its next check, at
        /// most about a second later.
        /// </summary>
        bool _isCounting;
        
        public YouShallNotClose()
        {
            InitializeComponent();
            
            ShowInTaskbar = false;
        }

        private void Button_Continue_Click(object sender, RoutedEventArgs e)
        {
            if (CloseAnyway != null)
                CloseAnyway(this, new TrueClass(RButton_CloseAnyway.IsChecked == true));

            this.Close();
        }

        void Countdown()
        {
            _isCounting = true;

            // Shows 5, 4, 3, 2, 1 with a one-second sleep after each.
            for (int i = 5; i > 0; i--)
            {
                if (!_isCounting)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (SendOrPostCallback)delegate
                        {
                            Button_Continue.SetValue(ContentControl.ContentProperty, "CONTINUE");
                        },
                        null);
                    return;
                }
                // This runs off the UI thread, so button updates must go through the dispatcher.
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    (SendOrPostCallback)delegate { Button_Continue.SetValue(ContentControl.ContentProperty, i); },
                    null);

                Thread.Sleep(1000);
            }
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                (SendOrPostCallback)delegate { Button_Continue.SetValue(ContentControl.ContentProperty, "CONTINUE"); },
                null);
            _isCounting = false;
        }
        
        async private void RButton_CloseAnyway_Checked(object sender, RoutedEventArgs e)
        {
            // While a countdown is running, checking the option again starts no second one.
            if (!_isCounting)
            {
                StackPanel_Radio.Background = new SolidColorBrush(Color.FromRgb(0xcc, 0x22, 0x4c));

                Button_Continue.IsEnabled = false;
                // The await resumes on the UI thread, so re-enabling the button afterwards is
                // allowed.
                await Task.Factory.StartNew(Countdown);

                Button_Continue.IsEnabled = true;
            }

        }

        private void RButton_CloseAnyway_Unchecked(object sender, RoutedEventArgs e)
        {
            _isCounting = false;
            Button_Continue.Content = "CONTINUE";
            Button_Continue.IsEnabled = true;
        }

        private void RadioButton_OK_Checked(object sender, RoutedEventArgs e)
        {
            StackPanel_Radio.Background = new SolidColorBrush(Color.FromRgb(0x58, 0xa2, 0x0f));
            Button_Continue.IsEnabled = true;
        }
    }
}
