using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuoviTesserati : ContentPage
    {
        //Lista di tesserati trovati in base alla ricerca
        private ObservableCollection<Tesserato> lista = new ObservableCollection<Tesserato>();
        public NuoviTesserati()
        {
            InitializeComponent();
            // The ListView is bound once to this collection, so later Clear, Add and Remove calls
            // refresh the rows without rebinding.
            listView.ItemsSource = lista;
        }
        public async void Ricerca(string ricerca)
        {
            //Usa un cursore per scorrere le righe trovate in base alla ricerca 
            //fatta e il risultato viene restituito in un oggetto Tesserati che 
            //viene poi aggiunto a una lista.
            lista.Clear();
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT NumeroTessera,Cognome,Nome FROM Tesserati WHERE Istruttore IS NULL AND (Cognome LIKE @ricerca OR Nome LIKE @ricerca OR NumeroTessera LIKE @ricerca)", con);
                    // The query text has no @id placeholder, so this value never reaches the
                    // filter.
                    cmd.Parameters.AddWithValue("@id", MenuPage.mioAccount.NumeroTessera);
                    // The trailing percent makes every column a prefix match, so "Ros" finds
                    // surnames, names or card numbers starting with Ros, and an empty search lists
                    // every member with no instructor.
                    cmd.Parameters.AddWithValue("@ricerca", ricerca + "%");
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Tesserato t = new Tesserato();
                            // The direct casts assume the three columns are never NULL; a NULL
                            // value throws an InvalidCastException, which the catch below does not
                            // handle.
                            t.NumeroTessera = (int)dr[0];
                            t.Cognome = (string)dr[1];
                            t.Nome = (string)dr[2];
                            lista.Add(t);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore", null);
            }
            finally
            {
                con.Close();
            }
        }
        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //quando si cancella il testo della ricerca viene svuotata la lista
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                lista.Clear();
            }
        }
        private async void AggiornaIstruttore(Tesserato t)
        {
            //Aggiorna le righe del tesserato cliccato con il numero tessera 
            //dell'istruttore che ne preso servizio
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    // Only while nobody has taken the member on since the search.
                    MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET Istruttore=@istruttore WHERE NumeroTessera=@numero AND Istruttore IS NULL", con);
                    cmd.Parameters.AddWithValue("@istruttore", MenuPage.mioAccount.NumeroTessera);
                    cmd.Parameters.AddWithValue("@numero", t.NumeroTessera);
                    if (cmd.ExecuteNonQuery() == 0)
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Tesserato già preso in carico da un altro istruttore", "Errore", null);
                    //Rimuove dalla lista il tesserato cliccato
                    lista.Remove(t);
                }
            }
            catch (MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore", null);
            }
            finally
            {
                con.Close();
            }
        }
        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //Controlla se si vuole confermare la presa in carico del tesserato
            Tesserato t = (Tesserato)e.Item;
            if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Confermi di prendere in carica " + t.Nome + " " + t.Cognome + "?", "Procedere?", "Ok", "Annulla"))
            {
                // Not awaited, so the handler returns before the update and the list removal
                // finish.
                AggiornaIstruttore(t);
            }
        }

        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar s = sender as SearchBar;
            Ricerca(s.Text);
        }
    }

}
