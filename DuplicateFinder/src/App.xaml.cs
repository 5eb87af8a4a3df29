/*
 * Runs application startup: it prepares settings, checks the application's status with AppManager
 * and picks the first window from the command line. With no arguments a Splash opens. With
 * "/fromStartup" an expiration window opens, and its buttons and links are wired to the handlers
 * below. Any other first argument goes to MainWindow. The two fields hold state that only the
 * "/fromStartup" path sets and that those handlers later read.
 */
using DuplicateFinder.AppSettings;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using System;
using System.Diagnostics;
using System.Windows;

namespace DuplicateFinder
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only on the "/fromStartup" path, and read by Triallink_Click.
        /// </summary>
        public AppStatus applicationStatus;
        /// <summary>
        /// Set only on the "/fromStartup" path. Purchaselink_Click closes it, so that handler
        /// depends on this path having run.
        /// </summary>
        public ExpirationWindow expWin;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // A first run seeds default paths and registry info. Otherwise, settings from a
                // previous version are upgraded only while the UpdateSettings flag is true.
                if (RegistryHelper.IsFirstRun())
                {
                    Functions.SetDefaultPaths();
                    RegistryHelper.SetAppInfoOnFirstRun();
                }
                else if (Settings.Default.UpdateSettings)
                {
                    Settings.Default.Upgrade();
                    // The flag is cleared and saved so the upgrade runs once, not on every launch.
                    Settings.Default.UpdateSettings = false;
                    Settings.Default.Save();
                    RegistryHelper.SetRegistryKeyValue("IsUpdated", false);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                // Ends the process at once, before any window is created.
                Environment.Exit(0);
                return;
            }

            AppManagerResponse resp = null;

            try
            {
                // Only the first argument is examined. Any further arguments are ignored.
                bool isArgExists = e.Args.Length != 0;
                resp = AppManager.IsValidApp();

                if (!isArgExists)
                {
                    Splash splash = new Splash(resp.Status);
                    splash.Show();
                }
                else if (e.Args[0] == "/fromStartup")
                {
                    this.applicationStatus = resp.Status;
                    this.expWin = new ExpirationWindow();
                    expWin.ucExpireBox.txtExpireMes.Text = "Trial Restricted to 100Mb Data";
                    expWin.ucExpireBox.txtGroupMessage.Visibility = Visibility.Collapsed;
                    // Handlers are attached before Show so that every click reaches the code
                    // below.
                    expWin.ucExpireBox.Triallink.Click += Triallink_Click;
                    expWin.ucExpireBox.Purchaselink.Click += Purchaselink_Click;
                    expWin.ucExpireBox.btnPurchase.Click += btnPurchase_Click;
                    expWin.ucExpireBox.btnClose.Click += btnClose_Click;
                    expWin.Show();
                }
                else
                {
                    MainWindow mainWindow = new MainWindow(resp.Status, e.Args[0]);
                    mainWindow.Show();
                }

            }
            catch (Exception exu)
            {
                CustomMessageBox.Show(exu.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                // Unlike the settings failure above, this asks WPF to shut down normally instead
                // of killing the process.
                Application.Current.Shutdown();
            }
        }

        void Triallink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the main window with the saved status. The expiration window stays open.
            MainWindow mainWindow = new MainWindow(applicationStatus);
            mainWindow.Show();
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
            // An empty setting falls back to a fixed purchase page.
            if (string.IsNullOrEmpty(Settings.Default.PurchasePath))
            {
                Process.Start(new ProcessStartInfo("http://www.purchase-portal.example/Register.php"));
            }
            else
            {
                Process.Start(new ProcessStartInfo(Settings.Default.PurchasePath));
            }
            e.Handled = true;
        }

        void Purchaselink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the main window with a fixed status and closes the expiration window.
            MainWindow mainWindow = new MainWindow(AppStatus.Trail);
            mainWindow.Show();
            expWin.Close();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The single-instance check runs before base.OnStartup, which raises the Startup event
            // that leads to Application_Startup.
            WpfSingleInstance.Make("RenrinoCloneFinder", this);
            base.OnStartup(e);
        }
    }

}
