/*
 * Lets the user search members by a prefix of surname, first name or card number, preview a
 * selected member's profile picture, and add that member to the staff of the Amministrazione
 * instance passed in. Pressing search runs a MySQL query that refills the observable list bound to
 * the list view, and clearing the search text empties that list. Promoting appends the member to
 * amministrazione.staff, calls its Aggiungi, then pops this page.
 */
using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using Syncfusion.XForms.PopupLayout;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicercaPerStaff : ContentPage
    {
        /// <summary>
        /// Bound to the list view once in the constructor, so searches clear and refill this same
        /// instance rather than replacing it.
        /// </summary>
        ObservableCollection<Tesserato> lista = new ObservableCollection<Tesserato>();
        Amministrazione amministrazione;
        DataTemplate immagineDefault;

        public RicercaPerStaff(Amministrazione amministrazione)
        {
            InitializeComponent();
            this.amministrazione = amministrazione;
            // Keeps the template defined in XAML so the picture popup can fall back to it after it
            // has been replaced with a member's own image.
            immagineDefault = PopupView.ContentTemplate;
            listView.ItemsSource = lista;
        }

        /// <summary>
        /// The list is cleared before querying, so a failed search leaves it empty. Only
        /// MySqlException is caught and shown in a dialog.
        /// </summary>
        public async void GetElencoTesserati(string ricerca)
        {
            lista.Clear();
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand comando = new MySqlCommand("SELECT NumeroTessera,Cognome,Nome,ImmagineProfilo FROM Tesserati WHERE Ruolo=@tesserato AND (Cognome LIKE @ricerca OR Nome LIKE @ricerca OR NumeroTessera LIKE @ricerca)", con);
                    comando.Parameters.AddWithValue("@tesserato", AccountType.tesserato);
                    // One prefix parameter is matched against all three columns, so "Ro" matches
                    // surnames such as "Rossi" and first names such as "Roberto".
                    comando.Parameters.AddWithValue("@ricerca", ricerca + "%");
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Tesserato tesserato = new Tesserato();
                            // These casts expect non-null values; only the picture column is
                            // checked for null.
                            tesserato.NumeroTessera = (int)reader[0];
                            tesserato.Cognome = (string)reader[1];
                            tesserato.Nome = (string)reader[2];
                            // The role is set from the query's filter value rather than read from
                            // a column.
                            tesserato.Ruolo = AccountType.tesserato;

                            if (!reader.IsDBNull(3))
                            {
                                tesserato.ImmagineProfilo = (byte[])reader[3];
                            }
                            lista.Add(tesserato);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                // Runs after success or after a caught error, so the connection is closed either
                // way.
                con.Close();
            }
        }

        void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace text only clears the results; a new search runs only when the
            // search button is pressed.
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                lista.Clear();
            }
        }

        async void Promuovi_Clicked(object sender, System.EventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista");
                return;
            }
            var tesserato = (Tesserato)listView.SelectedItem;
            amministrazione.staff.Add(tesserato);
            amministrazione.Aggiungi();
            await Navigation.PopAsync();
        }

        async void ImageButton_Clicked(object sender, System.EventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                Tesserato tesserato = (Tesserato)listView.SelectedItem;
                if (tesserato.ImmagineProfilo != null)
                {
                    // Each time the image loads, the stream factory opens a new stream over the
                    // selected member's bytes.
                    PopupView.ContentTemplate = new DataTemplate(() =>
                    {
                        return new Image
                        {
                            Source = ImageSource.FromStream(() => new MemoryStream(tesserato.ImmagineProfilo)),
                        };
                    }
                    );
                }
               else
                {
                    PopupView.ContentTemplate = immagineDefault;
                }
                Popup.Show();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista");
            }
        }

        void searchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            SearchBar searchBar = sender as SearchBar;
            // The call is not awaited, so this handler returns before the query finishes.
            GetElencoTesserati(searchBar.Text);
        }
    }
}
