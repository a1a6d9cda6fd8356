/*
 * Drives the main window of a scanning tool. It binds the window to a Management instance, can
 * start a scan at startup, and turns scan progress and error counts into progress bars, labels and
 * a temperature-style gauge. Progress reports arrive through static Progress events, and most UI
 * writes made from them are posted through the Dispatcher. GetCategoryProgress chooses which bar
 * and label GetProgress writes to, so a chapter event must come before that chapter's item events.
 * The remaining handlers switch between the scan view and the backup, activation, update and about
 * panels, and call Management to delete found items, restore backups, check activation and install
 * updates.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZalriLix.DataClasses;
using ZalriLix.ScanClasses;

namespace ZalriLix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The progress bar that GetProgress updates. GetCategoryProgress points it at the bar of
        /// the chapter being scanned. It stays null until the first chapter event arrives.
        /// </summary>
        private ProgressBar _progressBar;
        /// <summary>
        /// The key label paired with _progressBar. It is switched together with the bar, and
        /// GetProgress writes each item's name into it.
        /// </summary>
        private TextBlock _progressTextBlock;

        public MainWindow()
        {
            InitializeComponent();

            // Both handlers read Manager. No scan is started until the end of this constructor,
            // after Manager has been assigned below.
            Progress.ProgressEvent += GetProgress;
            Progress.CategoryProgressEvent += GetCategoryProgress;

            Manager = new Management();
            // All XAML bindings resolve against this instance. The subscriptions below attach to
            // its members, so assigning a new Manager later would leave the handlers on the old
            // instance.
            DataContext = Manager;

            // Sets the starting state of the "no backups" message. After this, InBackupsNoData
            // keeps it in step with the collection.
            if (Manager.BackUps.Files.Count > 0)
            {
                TextBlock_BackupsNoData.Visibility = Visibility.Collapsed;
            }

            Manager.ErrorScanner.PropertyChanged +=InCancelChanged;
            Manager.FoundErrors.PropertyChanged += InDegreesChanged;
            Manager.BackUps.Files.CollectionChanged += InBackupsNoData;

            // Runs the activation check with a null sender, which on failure skips the
            // not-activated message and the purchase page. The method is async void, so the
            // constructor continues before the check finishes.
            Button_ActivateActivate_Click(null, null);

            // This is set after InCancelChanged is attached, so any change notification from this
            // setter already updates the scan buttons. With startup scanning off, the scan reads
            // as cancelled and the idle buttons apply.
            Manager.ErrorScanner.IsScanCancelled = !Manager.Utility.CurrentSettings.Data.RunErrorScanAtStartup;

            if (Manager.Utility.CurrentSettings.Data.RunErrorScanAtStartup)
            {
                // ScanAsync is not awaited, so the constructor returns and the window appears
                // while the scan runs.
                Manager.ScanAsync();
            }
        }

        /// <summary>
        /// Switches the scan controls between their idle and running states whenever
        /// IsScanCancelled changes. Notifications for other property names are ignored.
        /// </summary>
        private void InCancelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsScanCancelled") return;
            // Idle state: Scan Now replaces Cancel, and Button_ScanFix is made visible only when
            // something was found.
            if (Manager.ErrorScanner.IsScanCancelled)
            {
                TextBlock_Degrees.FontWeight = FontWeights.Bold;
                TextBlock_Degrees.FontSize = 17; 
                Button_ScanCancel.Visibility = Visibility.Collapsed;
                Button_ScanScanNow.Visibility = Visibility.Visible;
                if (Manager.FoundErrors.TotalCount>0)
                {
                    Button_ScanFix.Visibility = Visibility.Visible;
                }
                // With zero errors, the button keeps its previous visibility (Hidden after a scan
                // starts) and only takes the muted colour. Otherwise it gets the red colour.
                if (Manager.FoundErrors.TotalCount == 0)
                {
                    Button_ScanFix.Foreground = new SolidColorBrush(Color.FromRgb(73, 68, 97));
                    Button_ScanFix.BorderBrush = new SolidColorBrush(Color.FromRgb(73, 68, 97));
                }
                else
                {
                    Button_ScanFix.Foreground = new SolidColorBrush(Color.FromRgb(204, 34, 76));
                    Button_ScanFix.BorderBrush = new SolidColorBrush(Color.FromRgb(204, 34, 76));
                }
            }
            else
            {
                // Running state: the heading goes back to the found-errors wording, which
                // Button_ScanFix_Click may have replaced. Hidden rather than Collapsed keeps
                // Button_ScanFix's layout space.
                TextBlock_ScanTotalErrors.Text = "Total Errors Found:";
                TextBlock_Degrees.FontWeight = FontWeights.Normal;
                TextBlock_Degrees.FontSize = 16;
                Button_ScanScanNow.Visibility = Visibility.Collapsed;
                Button_ScanCancel.Visibility = Visibility.Visible;
                Button_ScanFix.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Redraws the gauge and the per-chapter "Found N Errors" labels from
        /// Manager.FoundErrors.TotalCount. Passing this as sender resets the gauge to its base
        /// reading. A null sender with null args forces a refresh without checking the property
        /// name.
        /// </summary>
        private void InDegreesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ReferenceEquals(sender, this))
            {
                // Reset branch: the bar goes to its minimum height and the reading shows "98.6".
                Rect_Degrees.Height = Rect_Degrees.MinHeight;
                Grid_Degrees.Margin = new Thickness(0, 0, 0, Rect_Degrees.Height - 15);
                TextBlock_Degrees.Text = 98.6.ToString("##.#");
                return;
            }
            // A null e passes this check, which is how the explicit calls from
            // Button_ScanFix_Click get a refresh.
            if (e != null && e.PropertyName != "TotalCount") return;
            int i = Manager.FoundErrors.TotalCount;
            // Each error adds 0.2 to the reading and a third of a unit to the bar height. For 30
            // errors, c = 98.6 + 6 = 104.6, shown as "104.6", and h = MinHeight + 10.
            double c = 98.6 + (double)i / 5;
            double h = Rect_Degrees.MinHeight + (double)i / 3;
            // The grid's bottom margin trails the bar height by 15 and is capped at 480. The bar
            // height itself is not capped.
            int h2 = (int) h - 15;
            if (h2 > 480)
            {
                h2 = 480;
            }
            Rect_Degrees.Height = h;
            Grid_Degrees.Margin = new Thickness(0, 0, 0, h2);
            TextBlock_Degrees.Text = c.ToString("##.#");

            // Only labels already showing a finished chapter (containing "Found") are refreshed.
            // Labels reading "Not started" or an in-progress category string are left to
            // GetCategoryProgress.
            if (TextBlock_RegistryScanCategory.Text.IndexOf("Found",StringComparison.Ordinal)!=-1)
            {
                TextBlock_RegistryScanCategory.Text = string.Format("Found {0} Errors", Manager.FoundErrors.Registry.TotalCount);
            }
            if (TextBlock_FilesScanCategory.Text.IndexOf("Found", StringComparison.Ordinal) != -1)
            {
                TextBlock_FilesScanCategory.Text = string.Format("Found {0} Errors", Manager.FoundErrors.Files.TotalCount);
            }
            if (TextBlock_PrivacyScanCategory.Text.IndexOf("Found", StringComparison.Ordinal) != -1)
            {
                TextBlock_PrivacyScanCategory.Text = string.Format("Found {0} Errors", Manager.FoundErrors.Privacy.TotalCount);
            }
        }

        /// <summary>
        /// Shows the "no backups" message when the backup list is empty and hides it otherwise, on
        /// every change to the collection.
        /// </summary>
        private void InBackupsNoData(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Manager.BackUps.Files.Count > 0)
            {
                // The visibility change is posted to the Dispatcher, so it runs on the UI thread
                // even when the collection is changed from another thread.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                       new SendOrPostCallback(
                                           delegate { TextBlock_BackupsNoData.Visibility = Visibility.Collapsed; }
                                           ), null);
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                       new SendOrPostCallback(
                                           delegate { TextBlock_BackupsNoData.Visibility = Visibility.Visible; }
                                           ), null);
            }
        }

        /// <summary>
        /// Handles per-item progress for the current chapter, writing to whichever bar and label
        /// GetCategoryProgress last selected. The casts assume e is a Progress.ProgressParams.
        /// </summary>
        private void GetProgress(object sender, EventArgs e)
        {
            int done = ((Progress.ProgressParams)e).Done;
            int total = ((Progress.ProgressParams)e).Total;
            // After a cancel, the bar shows full and the label reads "Complete", whatever the real
            // count is.
            if (Manager.ErrorScanner.IsScanCancelled)
            {
                done = total;
            }
            // These delegates read the _progressBar and _progressTextBlock fields when they run,
            // not when they are posted. If a chapter switch happens in between, they update the
            // new chapter's controls.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { _progressBar.Maximum = total; }), null);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                delegate { _progressBar.Value = done; }), null);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                delegate { _progressTextBlock.Text = ((Progress.ProgressParams)e).ItemName; }), null);
            // "Complete" is posted at Background priority, which is below Normal. It therefore
            // runs after the item name queued above and replaces it. For done 250 of total 250,
            // the label ends as "Complete".
            if (done == total)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                       new SendOrPostCallback(
                                           delegate { _progressTextBlock.Text = "Complete"; }), null);
            }
        }

        /// <summary>
        /// Handles chapter and category events. It points _progressBar and _progressTextBlock at
        /// the given chapter's controls and sets that chapter's category label. A category named
        /// "Complete" ends the chapter and replaces the label with its found count. Any other name
        /// shows progress, for example "name (3/12)" for current 3 and total 12. Chapters other
        /// than the three listed fall through the switch unchanged.
        /// </summary>
        private void GetCategoryProgress(object sender, EventArgs e)
        {
            string chapter = ((Progress.CategoryProgressParams)e).Chapter;
            string name = ((Progress.CategoryProgressParams)e).Category;
            int current = ((Progress.CategoryProgressParams)e).Current;
            int total = ((Progress.CategoryProgressParams)e).Total;
            switch (chapter)
            {
                // The Registry chapter has no earlier bar to finish off, so it only switches the
                // targets.
                case "Registry":
                    _progressBar = ProgressBar_RegistryScan;
                    _progressTextBlock = TextBlock_RegistryScanKey;
                    if (name != "Complete")
                    {
                        string progressString = string.Format("{0} ({1}/{2})", name, current, total);
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                        delegate { TextBlock_RegistryScanCategory.Text = progressString; }), null);
                        return;
                    }
                    // Reached only when name is "Complete". The count is read when the event is
                    // handled, not when the label is later written.
                    string progressStringDone = string.Format("Found {0} Errors", Manager.FoundErrors.Registry.TotalCount);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { TextBlock_RegistryScanCategory.Text = progressStringDone; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(
                    delegate { TextBlock_RegistryScanKey.Text = "Complete"; }), null);
                    break;
                case "Files":
                    // Before switching, the bar being left is filled to its maximum and its label
                    // set to "Complete". On the first Files event that is the Registry bar. On
                    // later Files events it is the Files bar itself, which GetProgress then
                    // refills from the next category's reports.
                    double maxF = 0;
                    // The delegates run later, so they use the previous targets kept here.
                    ProgressBar previousBarF = _progressBar;
                    TextBlock previousTextF = _progressTextBlock;
                    // Both delegates run at Normal priority in the order posted, so maxF holds the
                    // bar's Maximum by the time the second one writes it as Value.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { maxF = previousBarF.Maximum; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { previousBarF.Value = maxF; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                           new SendOrPostCallback(
                                               delegate { previousTextF.Text = "Complete"; }), null);

                    _progressBar = ProgressBar_FilesScan;
                    _progressTextBlock = TextBlock_FilesScanKey;
                    if (name != "Complete")
                    {
                        string progressString = string.Format("{0} ({1}/{2})", name, current, total);
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                        delegate { TextBlock_FilesScanCategory.Text = progressString; }), null);
                        return;
                    }
                    // progressStringDone is the variable declared in the Registry section. A
                    // switch block shares one scope, and the variable is assigned here before use.
                    progressStringDone = string.Format("Found {0} Errors", Manager.FoundErrors.Files.TotalCount);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { TextBlock_FilesScanCategory.Text = progressStringDone; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(
                    delegate { TextBlock_FilesScanKey.Text = "Complete"; }), null);
                    break;
                case "Privacy":
                    // Same hand-over as in the Files section: the bar being left (the Files bar on
                    // the first Privacy event) is filled and marked complete.
                    double maxP = 0;
                    // The delegates run later, so they use the previous targets kept here.
                    ProgressBar previousBarP = _progressBar;
                    TextBlock previousTextP = _progressTextBlock;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { maxP = previousBarP.Maximum; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { previousBarP.Value = maxP; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                           new SendOrPostCallback(
                                               delegate { previousTextP.Text = "Complete"; }), null);

                    _progressBar = ProgressBar_PrivacyScan;
                    _progressTextBlock = TextBlock_PrivacyScanKey;
                    if (name != "Complete")
                    {
                        string progressString = string.Format("{0} ({1}/{2})", name, current, total);
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                        delegate { TextBlock_PrivacyScanCategory.Text = progressString; }), null);
                        return;
                    }
                    // Privacy is the last chapter, so its completion is where an unactivated copy
                    // shows the YouShallNotClose window.
                    progressStringDone = string.Format("Found {0} Errors", Manager.FoundErrors.Privacy.TotalCount);
                    if (!Manager.Utility.IsActivated)
                    {
                        // The window is created and shown directly in this handler, not through
                        // the Dispatcher, and this window owns it. This step therefore relies on
                        // the event being raised on the UI thread.
                        var w = new YouShallNotClose {Owner = this};
                        w.CloseAnyway += (x, y) =>
                        {
                            // y.Yes hides this window without closing it. Any other answer
                            // restores the window and opens the activation panel through BuyProg.
                            if (y.Yes) Hide();
                            else BuyProg();
                        };
                        w.Show();
                    }
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
                    delegate { TextBlock_PrivacyScanCategory.Text = progressStringDone; }), null);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(
                    delegate { TextBlock_PrivacyScanKey.Text = "Complete"; }), null);
                    break;
            }
        }

        public Management Manager { get; set; }

        /// <summary>
        /// Any change of main tab closes the backup, activation, update and about panels, brings
        /// back the scan, categories and settings views, and unbolds the side buttons. The tab
        /// images are then swapped so the selected tab shows its ImgS image and the other two their
        /// Img image.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl_Scan.Visibility = Visibility.Visible;
            TabControl_Categories.Visibility = Visibility.Visible;
            StackPanel_Settings.Visibility = Visibility.Visible;

            Grid_Backup.Visibility = Visibility.Hidden;
            Grid_Activate.Visibility = Visibility.Hidden;
            Grid_Update.Visibility = Visibility.Hidden;
            Grid_About.Visibility = Visibility.Hidden;

            Button_Backups.FontWeight = FontWeights.Normal;
            Button_Activate.FontWeight = FontWeights.Normal;
            Button_Update.FontWeight = FontWeights.Normal;
            Button_About.FontWeight = FontWeights.Normal;

            if (MainTab1.IsSelected)
            {
                MainTab2ImgS.Visibility = Visibility.Collapsed;
                MainTab2Img.Visibility = Visibility.Visible;
                MainTab3ImgS.Visibility = Visibility.Collapsed;
                MainTab3Img.Visibility = Visibility.Visible;
                MainTab1Img.Visibility = Visibility.Collapsed;
                MainTab1ImgS.Visibility = Visibility.Visible;
            }
            if (MainTab2.IsSelected)
            {
                MainTab1ImgS.Visibility = Visibility.Collapsed;
                MainTab1Img.Visibility = Visibility.Visible;
                MainTab3ImgS.Visibility = Visibility.Collapsed;
                MainTab3Img.Visibility = Visibility.Visible;
                MainTab2Img.Visibility = Visibility.Collapsed;
                MainTab2ImgS.Visibility = Visibility.Visible;
            }
            if (MainTab3.IsSelected)
            {
                MainTab1ImgS.Visibility = Visibility.Collapsed;
                MainTab1Img.Visibility = Visibility.Visible;
                MainTab2ImgS.Visibility = Visibility.Collapsed;
                MainTab2Img.Visibility = Visibility.Visible;
                MainTab3Img.Visibility = Visibility.Collapsed;
                MainTab3ImgS.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same swap for the category tabs: the selected tab shows its _S panel and the other two
        /// their plain panel. The three checks are independent, so if no tab is selected nothing
        /// changes.
        /// </summary>
        private void CatTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CatTab1.IsSelected)
            {            
                CatTab2StPan_S.Visibility = Visibility.Collapsed;
                CatTab2StPan.Visibility = Visibility.Visible;
                CatTab3StPan_S.Visibility = Visibility.Collapsed;
                CatTab3StPan.Visibility = Visibility.Visible;
                CatTab1StPan.Visibility = Visibility.Collapsed;
                CatTab1StPan_S.Visibility = Visibility.Visible;
            }
            if (CatTab2.IsSelected)
            {
                CatTab1StPan_S.Visibility = Visibility.Collapsed;
                CatTab1StPan.Visibility = Visibility.Visible;
                CatTab3StPan_S.Visibility = Visibility.Collapsed;
                CatTab3StPan.Visibility = Visibility.Visible;
                CatTab2StPan.Visibility = Visibility.Collapsed;
                CatTab2StPan_S.Visibility = Visibility.Visible;
            }
            if (CatTab3.IsSelected)
            {
                CatTab1StPan_S.Visibility = Visibility.Collapsed;
                CatTab1StPan.Visibility = Visibility.Visible;
                CatTab2StPan_S.Visibility = Visibility.Collapsed;
                CatTab2StPan.Visibility = Visibility.Visible;
                CatTab3StPan.Visibility = Visibility.Collapsed;
                CatTab3StPan_S.Visibility = Visibility.Visible;
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left mouse button is down, which holds inside this
            // MouseLeftButtonDown handler.
            DragMove();
        }

        private void Button_ScanCancel_Click(object sender, RoutedEventArgs e)
        {
            // The bars are filled at once. Any later GetProgress calls also report full while
            // IsScanCancelled is set.
            Manager.CancelScan();
            ProgressBar_RegistryScan.Value = ProgressBar_RegistryScan.Maximum;
            ProgressBar_FilesScan.Value = ProgressBar_FilesScan.Maximum;
            ProgressBar_PrivacyScan.Value = ProgressBar_PrivacyScan.Maximum;
        }

        private void Button_ScanScanNow_Click(object sender, RoutedEventArgs e)
        {
            // Bars and labels return to their starting state, so the "Found" refresh in
            // InDegreesChanged skips them until each chapter completes.
            ProgressBar_RegistryScan.Value = 0;
            ProgressBar_FilesScan.Value = 0;
            ProgressBar_PrivacyScan.Value = 0;

            TextBlock_RegistryScanCategory.Text = "Not started";
            TextBlock_FilesScanCategory.Text = "Not started";
            TextBlock_PrivacyScanCategory.Text = "Not started";

            TextBlock_ScanFixedCount.Visibility = Visibility.Collapsed;
            TextBlock_ScanErrorsCount.Visibility = Visibility.Visible;
            TextBlock_ScanTotalErrors.Text = "Total Errors Found:";

            ProgressBar_RegistryScan.Value = 0;
            ProgressBar_FilesScan.Value = 0;
            ProgressBar_PrivacyScan.Value = 0;

            // Passing this selects the reset branch, putting the gauge back to its base reading
            // before the new scan starts.
            InDegreesChanged(this,null);

            // Not awaited; progress comes back through the Progress events.
            Manager.ScanAsync();
        }

        /// <summary>
        /// When activated, deletes the found registry keys and files, then reports how many errors
        /// went away. When not activated, it opens the activation panel instead.
        /// </summary>
        private async void Button_ScanFix_Click(object sender, RoutedEventArgs e)
        {
            if (Manager.Utility.IsActivated)
            {
                // Stays hidden for the rest of this handler; only InCancelChanged makes it visible
                // again.
                Button_ScanFix.Visibility = Visibility.Hidden;

                // The starting count is taken before any deletion. For 40 found and 5 left
                // afterwards, the label shows 35.
                int startcount = Manager.FoundErrors.TotalCount;
                await Manager.DeleteRegKeysAsync();
                // Null sender and null args refresh the gauge and the finished-chapter labels
                // after each deletion step.
                InDegreesChanged(null,null);
                await Manager.DeleteFilesAsync();
                InDegreesChanged(null,null);

                TextBlock_ScanErrorsCount.Visibility = Visibility.Collapsed;
                TextBlock_ScanFixedCount.Visibility = Visibility.Visible;
                TextBlock_ScanTotalErrors.Text = "Total Errors Fixed:";
                TextBlock_ScanFixedCount.Text = (startcount - Manager.FoundErrors.TotalCount).ToString();

                // Only the caption changes; the click still runs Button_ScanScanNow_Click.
                Button_ScanScanNow.Content = "Scan Again";
            }
            else
            {
                Button_Activate_Click(null, null);                
            }
        }

        /// <summary>
        /// Shows the registry error groups on the second scan tab. The no-data message is only
        /// turned on here; Button_CategoriesDetailsBack_Click turns it off again.
        /// </summary>
        private void Button_ScanRegistryDetails_Click(object sender, RoutedEventArgs e)
        {
            ItemsControl_ErrorGroups.ItemsSource = Manager.FoundErrors.Registry.Errors;
            if (Manager.FoundErrors.Registry.Errors.Count == 0)
            {
                TextBlock_ScanDetailsNoData.Visibility = Visibility.Visible;
            }
            TabControl_Scan.SelectedIndex = 1;
        }

        private void Button_ScanFilesDetails_Click(object sender, RoutedEventArgs e)
        {
            ItemsControl_ErrorGroups.ItemsSource = Manager.FoundErrors.Files.Errors;
            if (Manager.FoundErrors.Files.Errors.Count == 0)
            {
                TextBlock_ScanDetailsNoData.Visibility = Visibility.Visible;
            }
            TabControl_Scan.SelectedIndex = 1;
        }

        private void Button_ScanPrivacyDetails_Click(object sender, RoutedEventArgs e)
        {
            ItemsControl_ErrorGroups.ItemsSource = Manager.FoundErrors.Privacy.Errors;
            if (Manager.FoundErrors.Privacy.Errors.Count == 0)
            {
                TextBlock_ScanDetailsNoData.Visibility = Visibility.Visible;
            }
            TabControl_Scan.SelectedIndex = 1;
        }

        /// <summary>
        /// Opens the third scan tab with the items of the group whose name matches the first
        /// TextBlock inside the clicked button's Grid content. If no group matches, the details
        /// list keeps its previous items but the tab still changes. A sender that is not such a
        /// button does nothing.
        /// </summary>
        private void Button_CategoriesDetails_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var gc = ((Button)sender).Content as Grid;
                if (gc != null)
                {
                    var tb1 = gc.Children[0] as TextBlock;
                    if (tb1 != null)
                    {
                        string name = tb1.Text;
                        // The Cast throws if the control holds anything other than ErrorGroup
                        // items. Only the first matching group is used.
                        foreach (var item in ItemsControl_ErrorGroups.Items.Cast<ErrorGroup>().Where(item => item.Name == name))
                        {
                            ListBox_Details.ItemsSource = item.Items;
                            break;
                        }
                        TabControl_Scan.SelectedIndex = 2;
                    }
                }
            }
        }

        private void Button_CategoriesDetailsBack_Click(object sender, RoutedEventArgs e)
        {
            TextBlock_ScanDetailsNoData.Visibility = Visibility.Collapsed;
            TabControl_Scan.SelectedIndex = 0;
        }

        private void Button_DetailsBack_Click(object sender, RoutedEventArgs e)
        {
            TabControl_Scan.SelectedIndex = 1;
        }

        private void Button_Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support page through the shell's default handler for the address.
            System.Diagnostics.Process.Start("http://vendor.example/support.php");
        }

        /// <summary>
        /// Each panel button hides the scan views and the other three panels, shows its own panel
        /// and marks itself SemiBold. The matching Back button undoes only its own part.
        /// </summary>
        private void Button_Backups_Click(object sender, RoutedEventArgs e)
        {
            TabControl_Scan.Visibility = Visibility.Hidden;
            TabControl_Categories.Visibility = Visibility.Hidden;
            StackPanel_Settings.Visibility = Visibility.Hidden;

            Grid_Activate.Visibility = Visibility.Hidden;
            Grid_Update.Visibility = Visibility.Hidden;
            Grid_About.Visibility = Visibility.Hidden;

            Grid_Backup.Visibility = Visibility.Visible;

            Button_Activate.FontWeight = FontWeights.Normal;
            Button_Update.FontWeight = FontWeights.Normal;
            Button_About.FontWeight = FontWeights.Normal;

            Button_Backups.FontWeight = FontWeights.SemiBold;
        }

        private void Button_Activate_Click(object sender, RoutedEventArgs e)
        {
            TabControl_Scan.Visibility = Visibility.Hidden;
            TabControl_Categories.Visibility = Visibility.Hidden;
            StackPanel_Settings.Visibility = Visibility.Hidden;

            Grid_Backup.Visibility = Visibility.Hidden;
            Grid_Update.Visibility = Visibility.Hidden;
            Grid_About.Visibility = Visibility.Hidden;

            Grid_Activate.Visibility = Visibility.Visible;

            Button_Backups.FontWeight = FontWeights.Normal;
            Button_Update.FontWeight = FontWeights.Normal;
            Button_About.FontWeight = FontWeights.Normal;

            Button_Activate.FontWeight = FontWeights.SemiBold;
        }

        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            TabControl_Scan.Visibility = Visibility.Hidden;
            TabControl_Categories.Visibility = Visibility.Hidden;
            StackPanel_Settings.Visibility = Visibility.Hidden;

            Grid_Backup.Visibility = Visibility.Hidden;
            Grid_Update.Visibility = Visibility.Hidden;
            Grid_Activate.Visibility = Visibility.Hidden;

            Grid_About.Visibility = Visibility.Visible;

            Button_Backups.FontWeight = FontWeights.Normal;
            Button_Update.FontWeight = FontWeights.Normal;
            Button_Activate.FontWeight = FontWeights.Normal;

            Button_About.FontWeight = FontWeights.SemiBold;

            TextBlock_AboutVer.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Opens the update panel and shows the checking messages while CheckForUpdateAsync runs.
        /// It then shows either the install button or the up-to-date message. TextBlock_UpdateCant
        /// is hidden at the start, and only Button_UpdateInstall_Click shows it.
        /// </summary>
        private async void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            TabControl_Scan.Visibility = Visibility.Hidden;
            TabControl_Categories.Visibility = Visibility.Hidden;
            StackPanel_Settings.Visibility = Visibility.Hidden;

            Grid_Backup.Visibility = Visibility.Hidden;
            Grid_Activate.Visibility = Visibility.Hidden;
            Grid_About.Visibility = Visibility.Hidden;
            Grid_Update.Visibility = Visibility.Visible;

            Button_Backups.FontWeight = FontWeights.Normal;
            Button_Activate.FontWeight = FontWeights.Normal;
            Button_About.FontWeight = FontWeights.Normal;

            Button_Update.FontWeight = FontWeights.SemiBold;

            TextBlock_UpdateLast.Visibility = Visibility.Collapsed;
            Button_UpdateInstall.Visibility = Visibility.Collapsed;
            TextBlock_UpdateChecking.Visibility = Visibility.Visible;
            TextBlock_UpdateProgress.Visibility = Visibility.Visible;
            TextBlock_UpdateCant.Visibility = Visibility.Collapsed;
            TextBlock_UpdateNeed.Visibility = Visibility.Collapsed;

            await Manager.Utility.CheckForUpdateAsync();
            if (Manager.Utility.IsUpdateAvailable)
            {
                TextBlock_UpdateChecking.Visibility = Visibility.Collapsed;
                TextBlock_UpdateProgress.Visibility = Visibility.Collapsed;
                TextBlock_UpdateNeed.Visibility = Visibility.Visible;
                Button_UpdateInstall.Visibility = Visibility.Visible;
            }
            else
            {
                TextBlock_UpdateChecking.Visibility = Visibility.Collapsed;
                TextBlock_UpdateProgress.Visibility = Visibility.Collapsed;
                TextBlock_UpdateNeed.Visibility = Visibility.Collapsed;
                TextBlock_UpdateLast.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Back buttons return to the scan view without touching the other panels. Those are
        /// already hidden, since the panel buttons open one panel at a time.
        /// </summary>
        private void Button_BackupsBack_Click(object sender, RoutedEventArgs e)
        {
            Grid_Backup.Visibility = Visibility.Hidden;
            TabControl_Scan.Visibility = Visibility.Visible;
            TabControl_Categories.Visibility = Visibility.Visible;
            StackPanel_Settings.Visibility = Visibility.Visible;

            Button_Backups.FontWeight = FontWeights.Normal;
        }

        private void Button_BackupsDelete_Click(object sender, RoutedEventArgs e)
        {
            // The list box position is used as the index into the backup list, so the list must
            // show backups in collection order. -1 means nothing is selected.
            int index = ListBox_BackupsFiles.SelectedIndex;
            if (index == -1) return;
            Manager.BackUps.DeleteBackupFileAt(index);
        }

        private async void Button_BackupsRestore_Click(object sender, RoutedEventArgs e)
        {
            int index = ListBox_BackupsFiles.SelectedIndex;
            if (index == -1) return;
            // The backup is restored first, and its file is removed only after RestoreAsync
            // completes. An exception from RestoreAsync skips the removal.
            await Manager.BackUps.RestoreAsync(index);
            Manager.BackUps.DeleteBackupFileAt(index);
        }

        /// <summary>
        /// Runs on a worker thread through Task.Factory.StartNew and animates the activate button
        /// for about 900 ms. All control access is posted to the Dispatcher, while Thread.Sleep
        /// pauses only this worker between steps.
        /// </summary>
        private void ActivateProcessing()
        {
            Brush oldBrush = new SolidColorBrush(Color.FromRgb(73, 68, 97));
            // The two reading delegates are queued before the writing ones at the same priority.
            // They therefore capture the button's current foreground and content before "Please
            // wait" replaces them. The content cast assumes it holds a string.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { oldBrush = (Brush) Button_ActivateActivate.GetValue(Control.ForegroundProperty); }), null);
            string oldContent = "Activate";
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { oldContent = (string)Button_ActivateActivate.GetValue(ContentProperty); }), null);
            
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(ContentProperty, "Please wait"); }), null);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 140, 0))); }), null);
            Thread.Sleep(300);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(ContentProperty, "Please wait."); }), null);
            Thread.Sleep(300);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(ContentProperty, "Please wait.."); }), null);
            Thread.Sleep(300);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(ContentProperty, "Please wait..."); }), null);
            // The button ends up hidden and is then given back its old content and colour. It
            // looks unchanged when Button_ActivateActivate_Click shows it again after a failed
            // check.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(Button.VisibilityProperty, Visibility.Hidden); }), null);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(ContentProperty, oldContent); }), null);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SendOrPostCallback(
            delegate { Button_ActivateActivate.SetValue(Control.ForegroundProperty, oldBrush); }), null);
        }

        /// <summary>
        /// Checks activation against the entered email. The text box and button stay disabled
        /// during the animation and the check. Success shows the activated panel and leaves the
        /// button hidden; failure re-enables the controls.
        /// </summary>
        private async void Button_ActivateActivate_Click(object sender, RoutedEventArgs e)
        {
            SP_NotActivated.Visibility = Visibility.Collapsed;
            TextBox_ActivateEmail.IsEnabled = false;
            Button_ActivateActivate.IsEnabled = false;
            await System.Threading.Tasks.Task.Factory.StartNew(ActivateProcessing);
            // Read after the first await, back on the UI thread, because the text box can only be
            // read there. The check itself runs on a worker.
            string email = TextBox_ActivateEmail.Text;
            await System.Threading.Tasks.Task.Factory.StartNew(() => { Manager.Utility.IsProgActivated(email); });
            if (Manager.Utility.IsActivated)
            {
                TB_ActivateLogo1.Text = "Your program activated successfully.";
                TB_ActivateLogo2.Visibility = Visibility.Hidden;
                SP_Activated.Visibility = Visibility.Visible;
            }
            else
            {
                Button_ActivateActivate.Visibility = Visibility.Visible;
                TextBox_ActivateEmail.IsEnabled = true;
                Button_ActivateActivate.IsEnabled = true;
                // A null sender means the call came from the constructor, which stays silent on
                // failure. A real click shows the not-activated message and, after
                // OpenPurchaseWithPause's 2.5 second wait, opens the purchase page.
                if (sender!=null)
                {
                    SP_NotActivated.Visibility = Visibility.Visible;
                    await System.Threading.Tasks.Task.Factory.StartNew(OpenPurchaseWithPause);
                }
            }
        }

        /// <summary>
        /// Blocks its worker thread for 2.5 seconds, then opens the purchase page through the
        /// shell.
        /// </summary>
        private static void OpenPurchaseWithPause()
        {
            Thread.Sleep(2500);
            Process.Start("http://vendor.example/purchase");
        }

        private void Button_ActivatePurchase_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://vendor.example/purchase");
        }

        private void Button_ActivateBack_Click(object sender, RoutedEventArgs e)
        {
            Grid_Activate.Visibility = Visibility.Hidden;
            TabControl_Scan.Visibility = Visibility.Visible;
            TabControl_Categories.Visibility = Visibility.Visible;
            StackPanel_Settings.Visibility = Visibility.Visible;

            Button_Activate.FontWeight = FontWeights.Normal;
        }

        private async void Button_UpdateInstall_Click(object sender, RoutedEventArgs e)
        {
            // InstallUpdate reports whether the install could start. On success,
            // InstallingUpdateNow is set before Close, so it is already set while the window
            // closes.
            if (Manager.Utility.InstallUpdate())
            {
                Manager.Utility.InstallingUpdateNow = true;
                Close();
            }
            else
            {
                // On failure, the "can't" message stays visible while the update check reruns. The
                // install button comes back only if an update is still available.
                TextBlock_UpdateCant.Visibility = Visibility.Visible;
                Button_UpdateInstall.Visibility = Visibility.Collapsed;
                TextBlock_UpdateChecking.Visibility = Visibility.Visible;
                TextBlock_UpdateProgress.Visibility = Visibility.Visible;
                await Manager.Utility.CheckForUpdateAsync();
                TextBlock_UpdateChecking.Visibility = Visibility.Collapsed;
                TextBlock_UpdateProgress.Visibility = Visibility.Collapsed;
                if (Manager.Utility.IsUpdateAvailable) Button_UpdateInstall.Visibility = Visibility.Visible;
            }
        }

        private void Button_UpdateBack_Click(object sender, RoutedEventArgs e)
        {
            Grid_Update.Visibility = Visibility.Hidden;
            TabControl_Scan.Visibility = Visibility.Visible;
            TabControl_Categories.Visibility = Visibility.Visible;
            StackPanel_Settings.Visibility = Visibility.Visible;

            Button_Update.FontWeight = FontWeights.Normal;
        }

        private void Button_AboutBack_Click(object sender, RoutedEventArgs e)
        {
            Grid_About.Visibility = Visibility.Hidden;
            TabControl_Scan.Visibility = Visibility.Visible;
            TabControl_Categories.Visibility = Visibility.Visible;
            StackPanel_Settings.Visibility = Visibility.Visible;

            Button_About.FontWeight = FontWeights.Normal;
        }

        private void Button_AboutPrivacy_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://vendor.example/privacy.html");
        }

        private void Button_AboutAgreement_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://vendor.example/enduser.html");
        }


        /// <summary>
        /// Public entry used by the YouShallNotClose handler. It restores the window from minimized
        /// and opens the activation panel; Button_Activate_Click ignores the sender passed.
        /// </summary>
        public void BuyProg()
        {
            WindowState = WindowState.Normal;
            Button_Activate_Click(this, null);
        }
    }
}
