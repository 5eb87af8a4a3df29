using System;
using System.Linq;
using LicenseServer;

namespace DuplicateFinder.Core
{
    public enum AppStatus
    {
        Trail,
        EndTrail,
        LocalRegistered,
        Registered,
        LicenceseExpired
    }

    public class AppManagerResponse
    {
        public bool Success;
        public string Message;
        public AppStatus Status;
    }

    /// <summary>
    /// Works out the licence state from the values RegistryHelper keeps. A registration flag
    /// counts only with a stored email and key that LicenseManager accepts.
    /// </summary>
    public static class AppManager
    {
        public const int TrialGroups = 10;

        private static bool Flag(string name)
        {
            return Convert.ToBoolean(RegistryHelper.GetRegistryKeyValue(name) ?? false);
        }

        private static bool StoredKeyIsValid()
        {
            return LicenseManager.ValidateKey(Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredEmail")), Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredKey")));
        }

        public static bool IsAppRegistered()
        {
            return Flag("IsOnlineRegistered") && StoredKeyIsValid();
        }

        public static bool IsAppLocalRegistered()
        {
            return Flag("IsOfflineRegistered") && StoredKeyIsValid();
        }

        public static bool IsTrail()
        {
            return !IsAppRegistered() && !IsAppLocalRegistered();
        }

        /// <summary>
        /// A registered key that is listed in InvalidKeys has expired; an unregistered copy is in
        /// trial until it has acted on TrialGroups groups.
        /// </summary>
        public static AppManagerResponse IsValidApp()
        {
            AppManagerResponse response = new AppManagerResponse { Success = true };
            string key = Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredKey"));
            if (Flag("IsOfflineRegistered") && key != string.Empty && Convert.ToString(RegistryHelper.GetRegistryKeyValue("InvalidKeys")).Split(',').Contains(key))
                response.Status = AppStatus.LicenceseExpired;
            else if (IsAppRegistered())
                response.Status = AppStatus.Registered;
            else if (IsAppLocalRegistered())
                response.Status = AppStatus.LocalRegistered;
            else if (Convert.ToInt32(RegistryHelper.GetRegistryKeyValue("GroupHistory")) >= TrialGroups)
                response.Status = AppStatus.EndTrail;
            else
                response.Status = AppStatus.Trail;
            return response;
        }

        public static AppManagerResponse OnlineVerifyKey(string email, string key)
        {
            string message;
            bool accepted = LicenseServerClient.Verify(email, key, out message);
            return new AppManagerResponse { Success = accepted, Message = message, Status = accepted ? AppStatus.Registered : AppStatus.Trail };
        }

        /// <summary>
        /// Checks the locally registered key with the licence server; a refused key is cleared
        /// and the copy goes back to trial.
        /// </summary>
        public static AppManagerResponse VerifyOnStartUp()
        {
            AppManagerResponse response = OnlineVerifyKey(Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredEmail")), Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredKey")));
            if (!response.Success)
            {
                RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", false);
                response.Success = true;
            }
            return response;
        }
    }
}
