/*
 * Lists members from the Tesserati table in a searchable ListView, and lets the user view a
 * member's photo, delete a member along with their Schede rows, or open the edit and booking pages
 * for the selected entry. The constructor loads the staff roster once into a private list. Each
 * search then rebuilds the bound collection, using that roster to turn an instructor card number
 * into a display name. Each database method opens its own connection, shows MySQL errors in an
 * alert and closes the connection in finally. Selection is cleared whenever the page reappears, so
 * every action starts from a fresh choice.
 */
using Acr.UserDialogs;
using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.PopupLayout;

namespace ZenbeRo.MenuItems
{
    //Pagina di gestione per la visualizzazione e modifica degli account tesserati
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoTesserati : ContentPage
    {
        /// <summary>
        /// Popup content template as defined in XAML, captured before any change so that a member
        /// without a photo gets it back after another member's photo has replaced it.
        /// </summary>
        private DataTemplate immagineDefault;
        /// <summary>
        /// Bound as the ListView source; because it is observable, Clear, Add and Remove in the
        /// methods below update the visible list directly.
        /// </summary>
        private ObservableCollection<Tesserato> lista = new ObservableCollection<Tesserato>();
        /// <summary>
        /// Staff roster filled by GetIstruttori and only read afterwards; it is also handed to
        /// ModificaTessera.
        /// </summary>
        private List<Tesserato> istruttori = new List<Tesserato>();

        /// <summary>
        /// GetIstruttori performs no await before its query, so its database work runs
        /// synchronously inside the constructor and the roster is ready before any search can run.
        /// </summary>
        public ElencoTesserati()
        {
            InitializeComponent();
            //Se l'utente corrente è di tipo receptionist non possiede l'autorizzazione ad eliminare
            if (MenuPage.mioAccount.Ruolo == AccountType.receptionist)
            {
                // Hiding the button is the only role check on deletion; Elimina itself does not
                // look at the current account's role.
                elimina.IsVisible = false;
            }

            //Si salva il template predefinito del popup per poterlo ripristinare quando il tesserato non ha un'immagine
            immagineDefault = PopupView.ContentTemplate;

            //Si assegna la lista di tesserati alla ListView
            listView.ItemsSource = lista;

            /*Si ottiene l'elenco degli istruttori in modo tale da poter assegnare il nome completo corrispondente
             * all'istruttore visualizzato nella lista dei tesserati
             */
            GetIstruttori();
        }

        //Metodo per la visualizzazione di tutti gli atleti
        public async void GetElencoTesserati(string ricerca)
        {
            // Cleared first so results of an earlier search never mix with new ones, and the list
            // stays empty if the query fails.
            lista.Clear();
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                // A freshly created connection is always Closed, so this block runs on every call.
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand comando = new MySqlCommand("SELECT * FROM Tesserati WHERE Ruolo<>@receptionist AND (Cognome LIKE @ricerca OR Nome LIKE @ricerca OR NumeroTessera LIKE @ricerca)", con);
                    comando.Parameters.AddWithValue("@receptionist", AccountType.receptionist);
                    // The term is used as a prefix: "Ro" matches surnames or names beginning with
                    // Ro, and "12" matches card numbers such as 12, 120 or 1234. An empty term
                    // matches every row whose role is not receptionist.
                    comando.Parameters.AddWithValue("@ricerca", ricerca + "%");
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Tesserato tesserato = new Tesserato();
                            // Columns are read by position, so this mapping depends on the column
                            // order SELECT * returns for Tesserati.
                            tesserato.NumeroTessera = (int)reader[0];
                            tesserato.Cognome = (string)reader[1];
                            tesserato.Nome = (string)reader[2];

                            //Per le colonne che possono contenere valori nulli di tipo string si è costretti a controllare se c'è un valore nullo, in caso affermativo si assegna la stringa vuota alla corrispondente proprietà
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
                            // The role is stored as text and parsed into AccountType ignoring
                            // case.
                            tesserato.Ruolo = (AccountType)Enum.Parse(typeof(AccountType), (string)reader[8], true);
                            if (!reader.IsDBNull(9))
                            {
                                tesserato.Istruttore = (string)reader[9];
                                // Istruttore holds the instructor's card number as text; it is
                                // parsed and looked up in the roster, and when no staff member has
                                // that number the display name stays null.
                                Tesserato trovato = istruttori.Find(istruttore => istruttore.NumeroTessera == int.Parse(tesserato.Istruttore));
                                tesserato.NomeCompletoIstruttore = trovato?.NomeCompletoIstruttore;
                            }
                            else
                            {
                                tesserato.Istruttore = "";
                            }
                            if (!reader.IsDBNull(10))
                            {
                                // Without a stored photo ImmagineProfilo is left unset, which
                                // ImageButton_Clicked checks to choose the default template.
                                tesserato.ImmagineProfilo = (byte[])reader[10];
                            }
                            tesserato.RichiestaCambioIstruttore = (bool)reader[11];
                            tesserato.ScadenzaAbbonamento = (DateTime)reader[12];
                            lista.Add(tesserato);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught here; the finally block still closes the
                // connection in every case.
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
            }
        }

        //Metodo per la visualizzazione di tutti i membri dello staff
        private async void GetIstruttori()
        {
            //Per poter assegnare il relativo NomeCompletoIstruttore alla proprietà del tesserato che corrisponde a quell'istruttore, si sono inseriti in una lista apposita gli atleti di tipo istruttore, ovvero il personale del centro che può svolgere il ruolo di istruttore
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    // Staff here means every role other than receptionist and tesserato.
                    MySqlCommand comando = new MySqlCommand("SELECT NumeroTessera,Cognome,Nome FROM Tesserati WHERE Ruolo<>@receptionist AND Ruolo<>@tesserato", con);
                    comando.Parameters.AddWithValue("@receptionist", AccountType.receptionist);
                    comando.Parameters.AddWithValue("@tesserato", AccountType.tesserato);
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each entry keeps only the card number and "Cognome Nome" as its full
                            // name, so Cognome X and Nome Y give "X Y"; the role is set to
                            // istruttore for all of them whatever the stored role is.
                            istruttori.Add(new Tesserato { NumeroTessera = (int)reader[0], NomeCompletoIstruttore = (string)reader[1] + " " + (string)reader[2], Ruolo = AccountType.istruttore });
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
                con.Close();
            }
        }

        //Metodo per l'eliminazione dell'elemento selezionato
        private async void Elimina(object sender, EventArgs e)
        {
            // Disabled at once so repeated taps cannot start a second deletion while the dialogs
            // are open.
            elimina.IsEnabled = false;
            Tesserato t = (Tesserato)listView.SelectedItem;
            if (t == null)
            {
                //Se non c'è alcun elemento selezionato nella lista l'utente viene informato
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista", "Errore");
            }
            else if (t.Ruolo != AccountType.tesserato)
            {
                // Only plain members can be deleted from here; staff are refused before any
                // confirmation is shown.
                await UserDialogs.Instance.AlertAsync("Prima di eliminare un membro dello staff bisogna rimuoverlo tramite il menu Amministrazione", "Errore");
            }
            else
            {
                try
                {
                    if (await UserDialogs.Instance.ConfirmAsync("Eliminare questo tesserato?", "Elimina tesserato", "Ok", "Annulla"))
                    {
                        if (await UserDialogs.Instance.ConfirmAsync("L'eliminazione causerà la rimozione del tesserato e di tutti i dati associati dal database. Continuare?", "Elimina tesserato", "Ok", "Annulla"))
                        {
                            // After both confirmations the method returns without re-enabling the
                            // button, because AggiornaEliminazione re-enables it in its finally
                            // block once the deletion ends; the call is not awaited.
                            AggiornaEliminazione(t);
                            return;
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista", "Errore");
                }
            }
            // Reached when nothing is selected, the member is staff, either confirmation is
            // declined, or the catch ran.
            elimina.IsEnabled = true;
        }

        //Metodo per l'eliminazione dell'atleta dal database
        private async void AggiornaEliminazione(Tesserato t)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    // The member row is deleted first and the Schede rows with the same card
                    // number second, as two separate statements over the same open connection.
                    MySqlCommand comando = new MySqlCommand("DELETE FROM Tesserati WHERE NumeroTessera=@numero", con);
                    comando.Parameters.AddWithValue("@numero", t.NumeroTessera);
                    comando.ExecuteNonQuery();
                    comando = new MySqlCommand("DELETE FROM Schede WHERE NumeroTessera=@numero", con);
                    comando.Parameters.AddWithValue("@numero", t.NumeroTessera);
                    comando.ExecuteNonQuery();
                    await UserDialogs.Instance.AlertAsync("Eliminazione completata");
                    // The entry leaves the visible list only after the success alert has been
                    // dismissed; if a MySqlException occurs it stays.
                    lista.Remove(t);
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
                // Runs on both success and failure, ending the disabled state set in Elimina.
                elimina.IsEnabled = true;
            }
        }

        //Metodo per la modifica dell'elemento selezionato
        private async void ModificaTesserato(object sender, EventArgs e)
        {
            //Si passa l'elemento selezionato alla pagina ModificaTessera che effettuerà le modifiche sul database
            Tesserato tesserato = (Tesserato)listView.SelectedItem;
            if (tesserato == null)
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista", "Errore");
            }
            else
            {
                // The edit page receives the selected object itself together with the shared
                // roster.
                await Navigation.PushAsync(new ModificaTessera(tesserato,istruttori));
            }
        }

        //Metodo per ottenere la SearchBar, si utilizza in MenuPage
        public View GetSearchView()
        {
            return SearchView;
        }

        //Metodo per poter visualizzare l'immagine di un tesserato selezionato
        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                Tesserato tesserato = (Tesserato)listView.SelectedItem;

                //A seconda dell'elemento selezionato, il popup cambierà dinamicamente l'immagine per mostrare quella del tesserato al posto di quella predefinita
                if (tesserato.ImmagineProfilo != null)
                {
                    // The stream is created from the byte array each time the template builds its
                    // view, so the same template can be rendered more than once.
                    PopupView.ContentTemplate = new DataTemplate(() =>
                    {
                        return new Image
                        {
                            Source = ImageSource.FromStream(() => new MemoryStream(tesserato.ImmagineProfilo))
                        };
                    });
                }
                else
                {
                    // Restoring the saved template matters because an earlier click may have
                    // installed another member's photo.
                    PopupView.ContentTemplate = immagineDefault;
                }
                Popup.Show();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista");
            }
        }

        //Metodo per la prenotazione all'allenamento per l'elemnto selezionato
        private async void Prenota_Clicked(object sender, EventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                Tesserato tesserato = (Tesserato)listView.SelectedItem;
                // The booking page receives the selected member object directly.
                await Navigation.PushAsync(new PrenotaAllenamento(tesserato));
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista");
            }
        }

        //Metodo per il corretto funzionamento della SearchBar
        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar searchBar = sender as SearchBar;
            // A query runs only when the search button is pressed, not while typing.
            GetElencoTesserati(searchBar.Text);
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Se il campo di testo è vuoto la lista dei risultati viene svuotata
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                // Reads the named searchBar field rather than sender; blank or whitespace-only
                // text empties the results without querying the database.
                lista.Clear();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning from the edit or booking page leaves nothing selected, so the next action
            // needs a new selection.
            listView.SelectedItem = null;
        }
    }
}
