/*
 * Profile page for one member: it shows the member's name and picture and lets them change the
 * picture or password, ask for a new instructor, or reload their data from MySQL. Each database
 * action opens its own connection from App.GetDatabaseParams, runs parameterized SQL and shows any
 * MySqlException in an alert. The account field is the shared state. SalvaImmagine updates its
 * picture bytes and Ricarica_Clicked replaces it, so later image lambdas read the current data.
 * Changing the picture takes two steps: ModificaImmagine picks a file and pushes
 * ModificaImmagineProfilo with this page, and the public SalvaImmagine takes the resulting stream
 * and stores it.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;
using ZenbeRo.MenuItems.Views;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace ZenbeRo.MenuItems
{

    /// <summary>
    /// Plain data holder that pairs an Orario string with two long counters, PrenotatiTotali and
    /// Checked.
    /// </summary>
    internal class PrenotazioniFascia
    {
        public string Orario { get; set; }
        public long PrenotatiTotali { get; set; }
        public long Checked { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profilo : ContentPage
    {
        /// <summary>
        /// The member shown on this page. Ricarica_Clicked replaces the whole object, and
        /// SalvaImmagine overwrites only its ImmagineProfilo.
        /// </summary>
        private Tesserato account;

        public Profilo(Tesserato account)
        {
            InitializeComponent();
            this.account = account;
            NomeProfilo.Text = account.Nome + " " + account.Cognome;
            // The picture source is set only when bytes exist, so a member with no stored image
            // leaves the control untouched.
            if (account.ImmagineProfilo != null)
            {
                // The factory builds a new MemoryStream over the same bytes on every call, so the
                // image can be read more than once.
                ImmagineProfilo.Source = ImageSource.FromStream(() => { return new MemoryStream(account.ImmagineProfilo); });
            }
            RichiediCambioIstruttore.IsVisible = account.Ruolo == AccountType.tesserato;
            // This async void call is not awaited, so the constructor returns before the count
            // query finishes and the button may be enabled later.
            AbilitaCambioIstruttore();
        }

        /// <summary>
        /// The request button is enabled only when the member has an instructor and more than one
        /// Schede row by that instructor. A count of 2 enables it, while 0 or 1 leaves it as it
        /// was, because this method never sets IsEnabled to false.
        /// </summary>
        private async void AbilitaCambioIstruttore()
        {
            int schedeFatteDaAttualeIstruttore = 0;
            if (!string.IsNullOrWhiteSpace(account.Istruttore))
            {
                using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                {
                    try
                    {
                        // A connection created just above is always Closed, so this branch always
                        // runs.
                        if (con.State == System.Data.ConnectionState.Closed)
                        {
                            con.Open();
                            MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM Schede WHERE NumeroTessera=@numero AND Istruttore=@istruttore", con);
                            cmd.Parameters.AddWithValue("@numero", account.NumeroTessera);
                            cmd.Parameters.AddWithValue("@istruttore", account.Istruttore);
                            using (MySqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // MySQL returns COUNT(*) as a 64-bit value, so it is unboxed
                                    // as long first and then narrowed to int.
                                    schedeFatteDaAttualeIstruttore = (int)(long)reader[0];
                                }
                            }
                        }
                    }
                    catch (MySqlException ex)
                    {
                        // On a database error the count stays 0, so the button is not enabled.
                        await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                    }
                }
                if (schedeFatteDaAttualeIstruttore > 1)
                {
                    RichiediCambioIstruttore.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The picker accepts only .jpg and .png files. A cancelled pick gives null, and then no
        /// navigation happens.
        /// </summary>
        private async void ModificaImmagine(object sender, EventArgs e)
        {
            FileData fileData = await CrossFilePicker.Current.PickFile(new string[] { ".jpg", ".png" });
            if (fileData != null)
                await this.Navigation.PushAsync(new SubMenu.ModificaImmagineProfilo(this, fileData));
        }

        private async void CambiaPassword(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new SubMenu.CambiaPassword(account));
        }

        /// <summary>
        /// Reads the RichiestaCambioIstruttore flag first and sets it to 1 only when it is not
        /// already set, so repeated taps give an alert instead of a second update. It keys on
        /// MenuPage.mioAccount, not on the page's account field.
        /// </summary>
        private async void CambiaIstruttore(object sender, EventArgs e)
        {
            bool alreadySend = false;
            using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
            {
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();

                        MySqlCommand cmd = new MySqlCommand("Select RichiestaCambioIstruttore FROM Tesserati WHERE NumeroTessera=@numeroTessera", con);
                        cmd.Parameters.AddWithValue("@numeroTessera", MenuPage.mioAccount.NumeroTessera);
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // If no row matches, alreadySend stays false and the UPDATE runs
                                // against zero rows, but the "Richiesta inviata" alert still
                                // shows.
                                alreadySend = (bool)reader[0];
                            }
                        }
                        if(alreadySend)
                        {
                            await UserDialogs.Instance.AlertAsync("Richiesta già inviata", "Errore");
                        }
                        else
                        {
                            cmd = new MySqlCommand("UPDATE Tesserati SET RichiestaCambioIstruttore=1 WHERE NumeroTessera=@numeroTessera", con);
                            cmd.Parameters.AddWithValue("@numeroTessera", MenuPage.mioAccount.NumeroTessera);
                            cmd.ExecuteNonQuery();
                            await UserDialogs.Instance.AlertAsync("Richiesta inviata");
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
            }
        }

        /// <summary>
        /// The whole incoming stream, from its current position, is copied into a byte array before
        /// any connection opens. The same array is then sent as the BLOB parameter and kept in
        /// memory.
        /// </summary>
        public async void SalvaImmagine(System.IO.Stream stream)
        {
            Byte[] immagineByte;
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                immagineByte = ms.ToArray();
            }
            using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
            {
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();

                        MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET ImmagineProfilo=@nuovaImmagine WHERE NumeroTessera=@numero", con);
                        cmd.Parameters.AddWithValue("@numero", account.NumeroTessera);
                        cmd.Parameters.AddWithValue("@nuovaImmagine", immagineByte);
                        cmd.ExecuteNonQuery();
                        // The in-memory account and the displayed picture change only after
                        // ExecuteNonQuery returns without throwing. After a MySqlException the old
                        // picture stays on screen.
                        account.ImmagineProfilo = immagineByte;
                        ImmagineProfilo.Source = ImageSource.FromStream(() => { return new MemoryStream(account.ImmagineProfilo); });
                    }
                }
                catch (MySqlException ex)
                {
                    await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
            }
        }

        /// <summary>
        /// Reloads the member's row from Tesserati and replaces both this page's account and
        /// MenuPage.mioAccount with it, so other pages that read mioAccount see the new data.
        /// </summary>
        private async void Ricarica_Clicked(object sender, EventArgs e)
        {
            using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
            {
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        MySqlCommand cmd = new MySqlCommand("SELECT * FROM Tesserati WHERE NumeroTessera=@numeroTessera", con);
                        cmd.Parameters.AddWithValue("@numeroTessera", account.NumeroTessera);
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Tesserato tesserato = new Tesserato();
                                // Columns are read by position, so this mapping depends on the
                                // column order of Tesserati: 0 NumeroTessera, 1 Cognome, 2 Nome,
                                // through 12 ScadenzaAbbonamento.
                                tesserato.NumeroTessera = (int)reader[0];
                                tesserato.Cognome = (string)reader[1];
                                tesserato.Nome = (string)reader[2];
                                // Only columns 3, 7, 9 and 10 are checked for NULL. The text
                                // columns map NULL to an empty string and the image column maps it
                                // to null. All other columns are cast directly.
                                if (!reader.IsDBNull(3))
                                {
                                    tesserato.Email = (string)reader[3];
                                }
                                else
                                {
                                    tesserato.Email = "";
                                }
                                tesserato.Password = (string)reader[4];
                                tesserato.DataNascita = (DateTime)reader[5];
                                tesserato.CodiceFiscale = (string)reader[6];
                                if (!reader.IsDBNull(7))
                                {
                                    tesserato.Telefono = (string)reader[7];
                                }
                                else
                                {
                                    tesserato.Telefono = "";
                                }
                                // Parsing ignores case, so a stored "Tesserato" maps to
                                // AccountType.tesserato. A value with no matching member throws
                                // ArgumentException, which the MySqlException handler does not
                                // catch.
                                tesserato.Ruolo = (AccountType)Enum.Parse(typeof(AccountType), (string)reader[8], true);
                                if (!reader.IsDBNull(9))
                                {
                                    tesserato.Istruttore = (string)reader[9];
                                }
                                else
                                {
                                    tesserato.Istruttore = "";
                                }
                                if (!reader.IsDBNull(10))
                                {
                                    tesserato.ImmagineProfilo = (byte[])reader[10];
                                }
                                else
                                {
                                    tesserato.ImmagineProfilo = null;
                                }
                                tesserato.RichiestaCambioIstruttore = (bool)reader[11];
                                tesserato.ScadenzaAbbonamento = (DateTime)reader[12];
                                // The global account and the page's field are set to the same new
                                // object, so later edits on this page also affect
                                // MenuPage.mioAccount.
                                MenuPage.mioAccount = tesserato;
                                account = tesserato;
                                NomeProfilo.Text = account.Nome + " " + account.Cognome;
                                // When the reloaded row has no picture, the previous image source
                                // stays on screen.
                                if (account.ImmagineProfilo != null)
                                    ImmagineProfilo.Source = ImageSource.FromStream(() => { return new MemoryStream(account.ImmagineProfilo); });
                            }
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
            }
        }
    }
}
