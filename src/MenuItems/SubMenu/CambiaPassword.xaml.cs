/*
 * Validates three password fields on the page, checks the old password against the one stored in
 * the Tesserati table for the member's card number, then writes the new password in the form
 * returned by Password.Cifra. The input checks run in a fixed order (empty fields, spaces,
 * mismatch), and only the first one that fails is reported. A wrong old password aborts through
 * PasswordException before the UPDATE runs. The connection is closed in finally on every path.
 */
using System;
using Xamarin.Forms;
using ZenbeRo.MenuItems.Views;
using Acr.UserDialogs;
using MySql.Data.MySqlClient;
using Xamarin.Forms.Xaml;
using ZenbeRo.Eccezioni;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CambiaPassword : ContentPage
    {
        /// <summary>
        /// Member whose NumeroTessera selects the row to read and update; it is supplied by the
        /// caller and never reassigned here.
        /// </summary>
        Tesserato t;
        public CambiaPassword(Tesserato t)
        {
            InitializeComponent();
            this.t = t;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(vecchia.Text) || String.IsNullOrEmpty(nuova.Text) || String.IsNullOrEmpty(conferma.Text))
            {
                await UserDialogs.Instance.AlertAsync("Inserire tutti i campi", "Errore");
            }
            else
            if(nuova.Text.Contains(" ") || conferma.Text.Contains(" "))
            {                
                await UserDialogs.Instance.AlertAsync("La password non può contenere spazi", "Errore");
                // Spaces are only checked in the new and confirmation fields, and both are cleared
                // so the user retypes them together.
                nuova.Text = "";
                conferma.Text = "";
            }
            else
                if (nuova.Text != conferma.Text)
            {
                await UserDialogs.Instance.AlertAsync("Le password non corrispondono", "Errore");
                nuova.Text = "";
                conferma.Text = "";
            }
            else
            {
                // A fresh connection is built from App.GetDatabaseParams on every click, and the
                // finally block below closes it.
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                MySqlCommand comm;
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        comm = new MySqlCommand("SELECT Password FROM Tesserati WHERE NumeroTessera=@numero", con);
                        comm.Parameters.AddWithValue("@numero", t.NumeroTessera);
                        using (MySqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Throwing here leaves the using block, which disposes the reader,
                                // and jumps to the PasswordException handler, so the UPDATE never
                                // runs.
                                if (!Password.Corrisponde(vecchia.Text, (String)reader[0]))
                                {
                                    throw new PasswordException();
                                }
                            }

                        }
                        // The reader must already be disposed before a second command runs on the
                        // same connection, and the using block above ensures this.
                        comm = new MySqlCommand("UPDATE Tesserati SET Password=@nuovaPassword WHERE NumeroTessera=@numero", con);
                        comm.Parameters.AddWithValue("@numero", t.NumeroTessera);
                        string salvata = Password.Cifra(nuova.Text);
                        comm.Parameters.AddWithValue("@nuovaPassword", salvata);
                        comm.ExecuteNonQuery();
                        // The saved key is only refreshed when one already exists; it is derived
                        // from both the plain new password and its stored form.
                        if (!String.IsNullOrEmpty(Settings.ChiaveSalvata))
                        {
                            Settings.ChiaveSalvata = Password.Chiave(nuova.Text, salvata);
                        }
                        await UserDialogs.Instance.AlertAsync("Password modificata");
                    }
                }
                catch (MySqlException MySqlEx)
                {
                    // The server error number is shown with the message, and the typed fields are
                    // kept.
                    await UserDialogs.Instance.AlertAsync("Errore " + MySqlEx.Number + ": " + MySqlEx.Message, "Errore");
                    return;
                }
                catch (PasswordException)
                {
                    // All three fields are cleared so the user must start over.
                    await UserDialogs.Instance.AlertAsync("La vecchia password non corrisponde", "Errore");
                    vecchia.Text = "";
                    nuova.Text = "";
                    conferma.Text = "";
                    return;
                }
                finally
                {
                    con.Close();
                }
            }
        }
    }
}
