/*
 * Stores the remembered card number and key as strings in the per-app settings store from
 * CrossSettings. App reads both at startup to decide whether to attempt an automatic login.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ZenbeRo
{
    public static class Settings
    {
  
        /// <summary>
        /// Resolved again on every access; nothing is cached here.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants
        private const string TesseraKey = "email";    // the card number, under the key devices already keep
        /// <summary>
        /// An empty default stands for nothing saved, so App's IsNullOrEmpty check skips the
        /// automatic login.
        /// </summary>
        private static readonly string TesseraDefault = "";

        private const string ChiaveKey = "password";    // under the key devices already keep
        private static readonly string ChiaveDefault = "";

        #endregion

        public static string TesseraSalvata
        {
            get
            {
                return AppSettings.GetValueOrDefault(TesseraKey, TesseraDefault);
            }
            set
            {

                // Overwrites any value already kept under the same key.
                AppSettings.AddOrUpdateValue(TesseraKey, value);
            }
        }

        // Ricordami's key of the password (Password.Chiave), never the password itself
        public static string ChiaveSalvata
        {
            get
            {
                return AppSettings.GetValueOrDefault(ChiaveKey, ChiaveDefault);
            }
            set
            {

                AppSettings.AddOrUpdateValue(ChiaveKey, value);
            }
        }
    }
}
