using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ZenbeRo
{
    public static class Settings
    {
  
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants
        private const string EmailKey = "email";
        private static readonly string EmailDefault = "";

        private const string PasswordKey = "password";
        private static readonly string PasswordDefault = "";

        #endregion

        public static string EmailSalvata
        {
            get
            {
                return AppSettings.GetValueOrDefault(EmailKey, EmailDefault);
            }
            set
            {

                AppSettings.AddOrUpdateValue(EmailKey, value);
            }
        }

        // Ricordami's key of the password (Password.Chiave), never the password itself
        public static string PasswordSalvata
        {
            get
            {
                return AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault);
            }
            set
            {

                AppSettings.AddOrUpdateValue(PasswordKey, value);
            }
        }
    }
}
