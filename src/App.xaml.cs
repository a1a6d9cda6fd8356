/*
 * Sets up the application at startup: it points the working folder at the program's folder,
 * creates and shows the main window, and adds a tray icon that brings the window back or toggles
 * it between minimized and normal. Closing the main window is cancelled and the window hidden,
 * unless an update is being installed, in which case the close goes through, the tray icon is
 * disposed and the application shuts down. When the program is not activated, closing opens a
 * dialog that either hides the window or starts the purchase flow. In that case a 20-minute timer
 * also shows the error-count notification, whose button calls the same purchase flow.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Windows.Threading;

using WinForms = System.Windows.Forms;

namespace ZalriLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        MainWindow _mainWin;

        Notification _note;
        DispatcherTimer _notifyTimer;

        WinForms.NotifyIcon _trayIcon;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Started from the Run key, the working folder is Windows' own; Sets\, Backups\ and
            // icon.ico are read relative to the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            _note = new Notification();
            // The lambda reads _mainWin only when the event fires, so it can be wired before the
            // main window is created on the next lines.
            _note.OkBuy += (x, y) => _mainWin.BuyProg();

            _mainWin = new MainWindow();
            Current.MainWindow = _mainWin;
            _mainWin.Closing += MainWindow_Closing;
            _mainWin.Closed += delegate
            {
                // Disposing the icon takes it out of the notification area before the process
                // ends.
                _trayIcon.Dispose();
                Current.Shutdown();
            };
            _mainWin.Show();
            _mainWin.Focus();

            _trayIcon = new WinForms.NotifyIcon
            {
                Icon = new Icon("icon.ico"),
                Visible = true
            };
            // A visible window is toggled between minimized and normal, while a window hidden by
            // closing is shown again.
            _trayIcon.Click += (_sender, args) =>
                {
                    if (_mainWin.IsVisible)
                        _mainWin.WindowState =
                            _mainWin.WindowState == WindowState.Minimized ?
                                WindowState.Normal :
                                WindowState.Minimized;
                    else
                        _mainWin.Show();

                    _mainWin.Focus();
                };
            
            // Utility.IsActivated is read right after this call; an activated copy never starts
            // the notification timer.
            _mainWin.Manager.Utility.IsProgActivated(null);

            if (_mainWin.Manager.Utility.IsActivated)
                return;

            // A 20-minute interval, so the first notification appears 20 minutes after startup,
            // not at once.
            _notifyTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 20, 0)
            };
            _notifyTimer.Tick += ShowNotify;
            _notifyTimer.Start();
        }

        
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This runs on every close attempt, including the ones cancelled below.
            _mainWin.Manager.WindowIsClosing();

            if (_mainWin.Manager.Utility.InstallingUpdateNow) return;

            // Cancelling keeps the process alive, with the window reachable from the tray icon.
            e.Cancel = true;

            if (_mainWin.Manager.Utility.IsActivated)
            {
                _mainWin.Hide();
                return;
            }
            
            var yans = new YouShallNotClose
            {
                Owner = _mainWin
            };
            // A Yes answer hides the window; any other answer opens the purchase flow, and the
            // close stays cancelled either way.
            yans.CloseAnyway += (x, y) =>
                {
                    if (y.Yes) _mainWin.Hide();
                    else _mainWin.BuyProg();
                };
            yans.Show();
        }

        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Every exception reaching the dispatcher is marked handled, so the application keeps
            // running instead of ending.
            e.Handled = true;
        }

        void ShowNotify(object source, EventArgs e)
        {
            // Activation can happen after the timer started, so each tick checks it again.
            if (_mainWin.Manager.Utility.IsActivated) return;

            // With no errors, any notification left open from an earlier tick is hidden.
            if (_mainWin.Manager.FoundErrors.TotalCount == 0)
                _note.Hide();
            else
            {
                _note.SetErrorCount(_mainWin.Manager.FoundErrors.TotalCount);
                _note.Show();
            }
        }
    }
}
