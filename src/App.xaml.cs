/*
 * At startup, registers the Syncfusion license and loads the XAML, then tries a silent login with
 * the card number and key saved in Settings. The login outcome is read back from static members of
 * LoginPage. On success, the member's menu becomes the root page; otherwise a login page inside a
 * NavigationPage does.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;

namespace ZenbeRo
{
    public partial class App : Application
    {

        public const string NotificationReceivedKey = "NotificationReceived";
        public const string MobileServiceUrl = "https://service.example";
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY_1>; <SYNCFUSION_LICENSE_KEY_2>");
            InitializeComponent();


            if (!String.IsNullOrEmpty(Settings.TesseraSalvata) && !String.IsNullOrEmpty(Settings.ChiaveSalvata))
            {
                LoginPage.Login(Settings.TesseraSalvata, Settings.ChiaveSalvata, true);
                // Only this exact state string counts as success; any other state falls through to
                // the login page.
                if (LoginPage.State == "Accesso completato")
                {
                    MainPage = new MenuPage(LoginPage.tesserato);
                    // Returning here stops the fallback below from replacing the menu.
                    return;
                }
            }
            MainPage = new NavigationPage(new LoginPage());
          
            
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }
      
   
        public static string GetDatabaseParams()
        {
            // The fallback applies only when the variable is unset, because ?? reacts to null
            // alone; an empty value is returned as it is.
            return Environment.GetEnvironmentVariable("ZENBERO_DB") ??
                "server=db.example;Port=3306;database=zenbero;User Id=admin;Password=<DB_PASSWORD>;charset=utf8";      
        }
    }
}
