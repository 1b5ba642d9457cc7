using System.Collections.Generic;
using Plugin.Messaging;
using Plugin.FilePicker.Abstractions;
using MySqlConnector;
using Xamarin.Forms;
using Syncfusion.SfImageEditor.XForms;

namespace ZenbeRo {
    public static class Settings {
        private const string email = "email_salvata";
        private const string password = "password_salvata";
        private static readonly string SettingsDefault = string.Empty;

        #region Setting Properties

        static Plugin.Settings.Abstractions.ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        public static string EmailSalvata {
            get => AppSettings.GetValueOrDefault(email, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(email, value);
        }

        public static string PasswordSalvata {
            get => AppSettings.GetValueOrDefault(password, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(password, value);
        }

        #endregion
    }
}
