/*
 * Lets the user enter a notice's title and description, inserts it as a row in the Avvisi MySQL
 * table, and appends it to a collection supplied by the caller. Both fields must be non-empty
 * before the insert runs. The fields are cleared afterwards whether the insert succeeded or
 * failed, and the page stays open.
 */
using ZenbeRo.Models;
using MySql.Data.MySqlClient;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.ObjectModel;

namespace ZenbeRo.MenuItems.SubMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaricaNuovoAvviso : ContentPage
	{
        ObservableCollection<Avviso> lista = new ObservableCollection<Avviso>();
		public CaricaNuovoAvviso (ObservableCollection<Avviso> lista)
		{
            // The caller's collection replaces the initial one, so every notice added here appears
            // directly in the caller's list.
            this.lista = lista;
			InitializeComponent ();
		}

        private async void Item_Clicked(object sender, EventArgs e)
        {
            // A value made only of spaces passes this check, because only null and empty are
            // rejected.
            if (String.IsNullOrEmpty(titolo.Text) || String.IsNullOrEmpty(descrizione.Text))
            {
                await UserDialogs.Instance.AlertAsync("Il campo non può essere vuoto", "Errore");
            }
            else
            {
                // Carica is async void and is not awaited, so this handler returns before the
                // insert completes.
                Carica(titolo.Text, descrizione.Text);
            }
        }

        private async void Carica(String titolo, String descrizione)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand("INSERT INTO Avvisi(Nome, Descrizione) VALUES (@nome, @descrizione)", con);
                    cmd.Parameters.AddWithValue("@nome", titolo);
                    cmd.Parameters.AddWithValue("@descrizione", descrizione);
                    cmd.ExecuteNonQuery();
                    // The item is added only after ExecuteNonQuery returns without throwing, so a
                    // failed insert leaves the list unchanged.
                    lista.Add(new Avviso { Titolo = titolo, Descrizione = descrizione });
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught; any other exception escapes the async void
                // method.
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
                // This runs in finally, so the typed text is cleared even after an error.
                SvuotaCampi();
            }
        }

        private void SvuotaCampi()
        {
            titolo.Text = "";
            descrizione.Text = "";
        }
    }
}
