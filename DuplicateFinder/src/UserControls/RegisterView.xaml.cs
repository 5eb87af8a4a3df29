/*
 * Lets the user activate the PRO licence with an email and serial key, or shows the stored
 * registration read-only once the app is registered. The constructor picks the mode from
 * AppManager's registration checks. btnRegister_Click runs format checks, then
 * LicenseManager.ValidateKey, then a registry blocklist, and finally either online verification or
 * offline activation. A successful activation writes the email, key and registration flags to the
 * registry and clears the expiry settings. It records the outcome in applicationStatus and may
 * raise the bubbling RegisterAction event so a parent can react.
 */
using DuplicateFinder.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DuplicateFinder.UserControls
{
    public partial class RegisterView : UserControl
    {
        /// <summary>
        /// Wraps the routed RegisterActionEvent so handlers attach with normal event syntax;
        /// because the event bubbles, handlers on ancestor elements also receive it.
        /// </summary>
        public event RoutedEventHandler RegisterActionEventHandler
        {
            add { AddHandler(RegisterActionEvent, value); }
            remove { RemoveHandler(RegisterActionEvent, value); }
        }
        public RegisterView()
        {
            InitializeComponent();
            try
            {
                // When either registration check passes, the stored email and key are shown
                // read-only with borders removed, and the register and buy controls are hidden;
                // Convert.ToString turns a missing registry value into an empty string.
                if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered())
                {
                    txtRegEmail.IsEnabled = false;
                    txtRegEmail.BorderThickness = new Thickness(0);
                    txtRegEmail.Text = Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredEmail"));
                    txtRegKey.IsEnabled = false;
                    txtRegKey.BorderThickness = new Thickness(0);
                    txtRegKey.Text = Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredKey"));
                    btnRegister.Visibility = Visibility.Hidden;
                    txtbuyTxt.Visibility = Visibility.Hidden;
                    btnbuy.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Unregistered state: both inputs are editable and the register and purchase
                    // controls are shown.
                    txtRegEmail.IsEnabled = true;
                    txtRegKey.IsEnabled = true;
                    btnRegister.Visibility = Visibility.Visible;
                    txtbuyTxt.Visibility = Visibility.Visible;
                    btnbuy.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only reported, so the control keeps whatever enabled or
                // visible state was reached before the exception.
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Registered with Bubble routing and ActionWizard as owner type; it is raised at the end
        /// of btnRegister_Click.
        /// </summary>
        public static readonly RoutedEvent RegisterActionEvent = EventManager.RegisterRoutedEvent("RegisterAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ActionWizard));
        /// <summary>
        /// Outcome of the last activation attempt: the online response status, or LocalRegistered
        /// after offline activation; early validation failures leave it unchanged.
        /// </summary>
        public AppStatus applicationStatus;
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The email is lower-cased and the key upper-cased before every check, so the
            // blocklist comparison and the registry values use this normalised form.
            string regemail = txtRegEmail.Text.Trim().ToLower();
            string reregkey = txtRegKey.Text.Trim().ToUpper();
            bool isValid = false;
            if (regemail.Length < 1)
            {
                CustomMessageBox.Show("Please enter your registered email address", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (reregkey.Length < 1)
            {
                CustomMessageBox.Show("Please enter your registered serial key", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Checks only the email's format; whether the email and key belong together is decided
            // by LicenseManager.ValidateKey below.
            if (!Regex.IsMatch(regemail,
              "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@" +
                 "(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z"))
            {
                CustomMessageBox.Show("Please enter your valid email address", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Requires at least four dash-separated groups: AAAA-BBBB-CCCC-DDDD splits into 4
            // parts and passes, while AB-CD splits into 2 and is rejected.
            if (reregkey.Split('-').Count() < 4)
            {
                CustomMessageBox.Show("Please enter your valid serial key", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (LicenseManager.ValidateKey(regemail, reregkey))
            {
                string ex_msg = "";
                MessageBoxImage img = MessageBoxImage.Information;
                try
                {
                    // InvalidKeys holds a comma-separated blocklist matched exactly; with
                    // "A-B-C-D, E-F-G-H" stored, the key E-F-G-H is not blocked because that entry
                    // keeps its leading space.
                    string _serialkey = Convert.ToString(RegistryHelper.GetRegistryKeyValue("InvalidKeys"));
                    if (_serialkey != string.Empty)
                    {   
                        if(_serialkey.Split(',').Count() > 0)
                        {
                            List<string> invalidKeys = new List<string>(_serialkey.Split(','));
                            if (invalidKeys.Contains(reregkey))
                            {
                                ex_msg = "Please enter a valid serial key.";
                                isValid = false;
                                img = MessageBoxImage.Warning;
                            }
                            else
                            {
                                isValid = true;
                            }
                        }
                        else if (_serialkey == reregkey)
                        {
                            ex_msg = "Please enter a valid serial key.";
                            isValid = false;
                            img = MessageBoxImage.Warning;
                        }
                        else
                        {
                            isValid = true;
                        }
                    }
                    else
                    {
                        // With no blocklist stored, every key that passed ValidateKey goes on to
                        // activation.
                        isValid = true;
                    }
                    if (isValid)
                    {
                        #region online registration
                        // With a connection the key is verified online; without one it is
                        // activated offline with no server check.
                        if (Functions.CheckForInternetConnection())
                        {
                            AppManagerResponse response = AppManager.OnlineVerifyKey(regemail, reregkey);
                            if (response.Success)
                            {
                                ex_msg = response.Message;
                                txtRegEmail.IsEnabled = false;
                                txtRegKey.IsEnabled = false;
                                txtbuyTxt.Visibility = Visibility.Hidden;
                                btnbuy.Visibility = Visibility.Hidden;
                                btnRegister.Visibility = Visibility.Hidden;
                                // Clearing the expired flag and the expiry date lifts any trial
                                // expiry; both registry flags are set so later AppManager checks
                                // treat the app as registered.
                                AppSettings.Settings.Default.SoftwareExpired = false;
                                AppSettings.Settings.Default.ExpireDate = DateTime.MinValue;
                                AppSettings.Settings.Default.Save();
                                RegistryHelper.SetRegistryKeyValue("IsOnlineRegistered", true);
                                RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", true);
                                RegistryHelper.SetRegistryKeyValue("RegisteredEmail", regemail);
                                RegistryHelper.SetRegistryKeyValue("RegisteredKey", reregkey);
                                applicationStatus = response.Status;
                            }
                            else
                            {
                                // On rejection the inputs and purchase controls are re-enabled so
                                // the user can retry; nothing is written to the registry or
                                // settings.
                                img = MessageBoxImage.Warning;
                                applicationStatus = response.Status;
                                ex_msg = response.Message;
                                txtRegEmail.IsEnabled = true;
                                txtRegKey.IsEnabled = true;
                                btnRegister.Visibility = Visibility.Visible;
                                txtbuyTxt.Visibility = Visibility.Visible;
                                btnbuy.Visibility = Visibility.Visible;
                            }

                            #endregion
                        }
                        else
                        {
                            // Offline activation sets only IsOfflineRegistered and, unlike the
                            // online path, also disables btnRegister, which the event check after
                            // the message relies on.
                            applicationStatus = AppStatus.LocalRegistered;
                            RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", true);
                            RegistryHelper.SetRegistryKeyValue("RegisteredEmail", regemail);
                            RegistryHelper.SetRegistryKeyValue("RegisteredKey", reregkey);
                            ex_msg = "Congratulations! You have successfully activated the PRO version of Clone Files Checker.";
                            AppSettings.Settings.Default.SoftwareExpired = false;
                            AppSettings.Settings.Default.ExpireDate = DateTime.MinValue;
                            AppSettings.Settings.Default.Save();
                            txtRegEmail.IsEnabled = false;
                            txtRegKey.IsEnabled = false;
                            btnRegister.IsEnabled = false;
                            btnRegister.Visibility = Visibility.Hidden;
                            txtbuyTxt.Visibility = Visibility.Hidden;
                            btnbuy.Visibility = Visibility.Hidden;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Returns before the summary message and the event, so a failure partway
                    // through can leave some registry values or settings already written.
                    CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Every path reaching here has set ex_msg: the blocklist warning, the server's
                // message, or the offline success text.
                CustomMessageBox.Show(ex_msg, "Clone Files Checker", MessageBoxButton.OK, img);

                // btnRegister is disabled only by the offline branch, so only offline activation
                // raises RegisterAction here.
                if (btnRegister.IsEnabled == false)
                {
                    RoutedEventArgs newEventArgs = new RoutedEventArgs(RegisterView.RegisterActionEvent);
                    RaiseEvent(newEventArgs);
                }
            }
            else
            {
                CustomMessageBox.Show("Your registered email or Serial key is invalid.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
