/*
 * Creates or edits a service, depending on which constructor built the page. With only the shared
 * collection, Item_Clicked inserts a new row into Servizi. With an existing Servizio, the fields
 * are pre-filled and the row whose Nome equals the old title is updated. Both paths update the
 * caller's collection and then pop the page in finally, even after an error alert.
 */
using ZenbeRo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZenbeRo.MenuItems.SubMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaricaNuovoServizio : ContentPage
	{
        System.Collections.ObjectModel.ObservableCollection<Servizio> lista = new System.Collections.ObjectModel.ObservableCollection<Servizio>();
        Servizio servizio;

        public CaricaNuovoServizio (System.Collections.ObjectModel.ObservableCollection<Servizio> lista)
		{
            this.lista = lista;
			InitializeComponent ();
		}

        /// <summary>
        /// This chains to this(lista) so that InitializeComponent runs first; titolo and
        /// descrizione would not exist yet without it.
        /// </summary>
        public CaricaNuovoServizio(System.Collections.ObjectModel.ObservableCollection<Servizio> lista, Servizio servizio) : this(lista)
        {
            this.servizio = servizio;
            titolo.Text = servizio.Titolo;
            descrizione.Text = servizio.Descrizione;
        }

        private async void Item_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(titolo.Text) || String.IsNullOrEmpty(descrizione.Text))
            {
                await UserDialogs.Instance.AlertAsync("Il campo non può essere vuoto", "Errore");
            }
            else
            {
                // A null servizio means the page was opened for a new entry.
                if(servizio == null)
                {
                    Carica(titolo.Text, descrizione.Text);
                }
                else
                {
                    // The stored title is passed as the old name, because the UPDATE finds the row
                    // by Nome.
                    Aggiorna(titolo.Text, descrizione.Text, servizio.Titolo);
                }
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
                    MySqlCommand cmd = new MySqlCommand("INSERT INTO Servizi(Nome, Descrizione) VALUES (@nome, @descrizione)", con);
                    cmd.Parameters.AddWithValue("@nome", titolo);
                    cmd.Parameters.AddWithValue("@descrizione", descrizione);
                    cmd.ExecuteNonQuery();
                    lista.Add(new Servizio { Titolo = titolo, Descrizione = descrizione });
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
                // The page closes even when the insert failed, so the typed text is lost.
                await Navigation.PopAsync();
            }
        }

        private async void Aggiorna(String titolo, String descrizione, String idTitolo)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    // The row is matched on Nome, so every row with that name is updated. The
                    // affected-row count is not read, so the list changes whether zero or several
                    // rows matched.
                    MySqlCommand cmd = new MySqlCommand("UPDATE Servizi SET Nome=@nome, Descrizione=@descrizione WHERE Nome=@vecchioNome", con);
                    cmd.Parameters.AddWithValue("@nome", titolo);
                    cmd.Parameters.AddWithValue("@descrizione", descrizione);
                    cmd.Parameters.AddWithValue("@vecchioNome", idTitolo);
                    cmd.ExecuteNonQuery();
                    // Removing the item and adding it back raises collection change events, so
                    // bound views pick up the new values. The item moves to the end of the list.
                    lista.Remove(servizio);
                    servizio.Titolo = titolo;
                    servizio.Descrizione = descrizione;
                    lista.Add(servizio);
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
                await Navigation.PopAsync();
            }
        }
    }
}
