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
        private const string TesseraKey = "email";    // the card number, under the key devices already keep
        private static readonly string TesseraDefault = "";

        private const string PasswordKey = "password";
        private static readonly string PasswordDefault = "";

        #endregion

        public static string TesseraSalvata
        {
            get
            {
                return AppSettings.GetValueOrDefault(TesseraKey, TesseraDefault);
            }
            set
            {

                AppSettings.AddOrUpdateValue(TesseraKey, value);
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
