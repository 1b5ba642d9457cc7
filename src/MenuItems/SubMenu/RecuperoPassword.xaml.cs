/*
 * Password recovery page. Recupera takes the trimmed card number and fiscal code and checks them
 * against the Tesserati table. When a row matches, it generates a new password with
 * Password.Genera, stores it in the form Password.Cifra returns and shows the plain password in an
 * alert. Blank fields, a MySqlException or no matching row each end in an error alert instead.
 * Once created, the connection is closed on every path.
 */
using System;
using Acr.UserDialogs;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecuperoPassword : ContentPage
    {
        public RecuperoPassword()
        {
            InitializeComponent();
        }

        private async void Recupera(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tessera.Text) || string.IsNullOrWhiteSpace(codiceFiscale.Text))
            {
                await UserDialogs.Instance.AlertAsync("Inserire tutti i campi", "Errore");
                return;
            }
            // This stays null unless the SELECT returns a row, and the final check treats null as
            // wrong data.
            string password = null;
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                // A connection that has just been created is Closed, so this branch always runs.
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT Password FROM Tesserati WHERE NumeroTessera=@numero AND CodiceFiscale=@codiceFiscale", con);
                    cmd.Parameters.AddWithValue("@numero", tessera.Text.Trim());
                    cmd.Parameters.AddWithValue("@codiceFiscale", codiceFiscale.Text.Trim());
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Each matching row generates a fresh password, so if several rows match,
                        // only the last password generated is kept and stored.
                        while (reader.Read())
                        {
                            password = Password.Genera();
                        }
                    }
                    // The stored password can't be read back (see Password): a new one takes its place.
                    if (password != null)
                    {
                        // The UPDATE matches on the card number alone, because the SELECT has
                        // already checked the fiscal code.
                        cmd = new MySqlCommand("UPDATE Tesserati SET Password=@password WHERE NumeroTessera=@numero", con);
                        cmd.Parameters.AddWithValue("@password", Password.Cifra(password));
                        cmd.Parameters.AddWithValue("@numero", tessera.Text.Trim());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Returning here skips both result alerts, and finally still closes the
                // connection. This holds even when the UPDATE fails after a new password was
                // generated.
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                return;
            }
            finally
            {
                con.Close();
            }
            if (password == null)
            {
                await UserDialogs.Instance.AlertAsync("I dati non sono corretti", "Errore");
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("La tua nuova password è: " + password, "Recupera password");
            }
        }
    }
}
