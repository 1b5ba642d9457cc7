/*
 * Builds the app's main menu shell: a master-detail page whose constructor keeps the signed-in
 * account in a static field, greets it by name and uses its role to choose a start page and hide
 * menu buttons. Every menu button goes through one click handler, which maps the button's ClassId
 * to a freshly built page, wraps it in a NavigationPage, sets it as the detail and closes the
 * menu. Logout clears the saved key and swaps the whole main page for the login page. Each time
 * the page appears, the notifications button label changes according to how many requests are
 * pending.
 */
using ZenbeRo.MenuItems;
using ZenbeRo.MenuItems.Views;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : MasterDetailPage
    {
        /// <summary>
        /// Static, so it is shared by every MenuPage instance; each new MenuPage overwrites it, and
        /// the click handlers and ProfilaApp read it later.
        /// </summary>
        public static Tesserato mioAccount = null;    //account dell'applicazione in utilizzo
        ContentPage pressed = null;

        public MenuPage(Tesserato account)
        {
            // Set before ProfilaApp runs, because the creator and tesserato start pages are built
            // from this account.
            mioAccount = account;
            InitializeComponent();
            Nome.Text = "Carichiamo!\n" + mioAccount.Nome + " " + mioAccount.Cognome;
            // Must come after InitializeComponent, since ProfilaApp works on the buttons that the
            // XAML creates.
            ProfilaApp(mioAccount.Ruolo);
        }

        //Navigazione pagine tramite menu Item
        void MenuItemSelected(object sender, EventArgs e)
        {
            // The ClassId set on each button must equal one of these strings exactly, for example
            // "prenota" opens PrenotaAllenamento for the current account.
            switch ((sender as Button).ClassId)
            {
                case "scheda": pressed = new SchedaPersonale(mioAccount.NumeroTessera); break;
                case "programma": pressed = new ProgrammaAllenamento(); break;
                case "registrazioni": pressed = new RegistrazioneTesserati(); break;
                case "prenotazioni": pressed = new Prenotazioni(); break;
                case "prenota": pressed = new PrenotaAllenamento(mioAccount); break;
                case "notifiche": pressed = new Notifiche(); break;
                case "tesserati": pressed = new ElencoTesserati(); break;
                case "nuovi": pressed = new NuoviTesserati(); break;
                case "avvisi": pressed = new Avvisi(); break;
                case "amministrazione": pressed = new Amministrazione(); break;
                case "norme": pressed = new NormeIgienicoSanitarie(); break;
                case "profilo": pressed = new Profilo(mioAccount); break;
                case "promozioni": pressed = new Promozioni(); break;
                case "orari": pressed = new Orari(); break;
                case "corsi": pressed = new Corsi(); break;
                case "servizi": pressed = new ServiziOfferti(); break;
                case "contatti": pressed = new Contatti(); break;
                default: break;

            }
            (Application.Current.MainPage as MasterDetailPage).Detail =
                                   new NavigationPage(pressed);
            // Closing the menu drawer lets the newly set detail page show at once.
            IsPresented = false;
        }

        //Profilo schermata di avvio in base all'utente
        private void ProfilaApp(AccountType account)
        {
            // Each role gets its start detail page; creator hides no buttons, while superadmin and
            // admin both hide only corsi and start on Notifiche.
            switch(account)
            {
                case AccountType.creator:
                    Detail = new NavigationPage(new SchedaPersonale(mioAccount.NumeroTessera));
                    break;
                case AccountType.superadmin:
                    AbilitaMenuItem(corsi, false);
                    Detail = new NavigationPage(new Notifiche());
                    break;
                case AccountType.admin:
                    AbilitaMenuItem(corsi, false);
                    Detail = new NavigationPage(new Notifiche());
                    break;
                // The receptionist hides seven buttons, including staff, and starts on the
                // bookings list.
                case AccountType.receptionist:
                    AbilitaMenuItem(scheda, false);
                    AbilitaMenuItem(programma, false);
                    AbilitaMenuItem(notifiche, false);
                    AbilitaMenuItem(prenota, false);
                    AbilitaMenuItem(corsi, false);
                    AbilitaMenuItem(nuovi, false);
                    AbilitaMenuItem(staff, false);
                    Detail = new NavigationPage(new Prenotazioni());
                    break;
                case AccountType.istruttore:
                    AbilitaMenuItem(registrazioni, false);
                    AbilitaMenuItem(prenotazioni, false);
                    AbilitaMenuItem(tesserati, false);
                    AbilitaMenuItem(staff, false);
                    AbilitaMenuItem(corsi, false);
                    Detail = new NavigationPage(new Notifiche());
                    break;
                // The tesserato role hides the most buttons (eight) and starts on the booking page
                // for its own account.
                case AccountType.tesserato:
                    AbilitaMenuItem(notifiche, false);
                    AbilitaMenuItem(nuovi, false);
                    AbilitaMenuItem(programma, false);
                    AbilitaMenuItem(registrazioni, false);
                    AbilitaMenuItem(prenotazioni, false);
                    AbilitaMenuItem(tesserati, false);
                    AbilitaMenuItem(staff, false);
                    AbilitaMenuItem(corsi, false);
                    Detail = new NavigationPage(new PrenotaAllenamento(mioAccount));
                    break;
            }
        }

        //Nasconde alcuni menu item in base al tipo di account
        private void AbilitaMenuItem(Button button, bool b)
        {
            // Setting both properties means a hidden button also cannot be activated; passing true
            // would restore both.
            button.IsEnabled = b;
            button.IsVisible = b;
        }

        //Esegue il logout e porta alla pagina di login
        void Logout(object sender, EventArgs e)
        {
            // Clearing the saved key stops the next start from signing in again with it.
            Settings.ChiaveSalvata = string.Empty;
            // Replacing MainPage discards this menu page and everything in its navigation stack.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// Runs on every appearance, so the label is recomputed each time rather than only at
        /// construction.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A separate Notifiche page is built only to count pending requests.
            if (new Notifiche().GetRichieste() > 0)
            {
                // For example, a count of 3 gives "Notifiche (Nuove)", while a count of 0 leaves
                // the plain "Notifiche" label.
                notifiche.Text = "Notifiche (Nuove)";
            }
            else
            {
                notifiche.Text = "Notifiche";
            }
        }

        private void OnMessageReceived(object sender, string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }

        protected override void OnDisappearing()
        {
            // Adds nothing beyond the base behaviour.
            base.OnDisappearing();
        }


    }
}
