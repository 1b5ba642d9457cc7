/*
 * Books a trial session for a card holder at a given date and time slot. The constructor enables
 * the booking button only when the slot's hour has not passed on the current day. On click, a
 * temporary card number is assigned first and the name fields are checked. A row is then inserted
 * into today's or tomorrow's booking table, with the chosen time column set to 1. MySQL errors are
 * shown in alerts, and each connection is closed in a finally block.
 */
using System;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeRo.MenuItems.Views;
using Acr.UserDialogs;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaProva : ContentPage
    {
        private Tesserato t;
        private DateTime data;
        private string orario;

        public PrenotaProva(Tesserato t, DateTime data, string orario)
        {
            InitializeComponent();
            this.t = t;
            this.data = data;
            this.orario = orario;
            this.prenota.IsEnabled = orarioCompatibile(data, orario);
        }

        /// <summary>
        /// Reads the hour from the first two characters of orario, so it expects a form like 09:30.
        /// On a date with today's day of the month, 09:30 is rejected once the current hour is 10.
        /// At 09:45 it is still allowed, because only hours are compared.
        /// </summary>
        private bool orarioCompatibile(DateTime dataSelezionata, string orario)
        {
            if (dataSelezionata.Day == DateTime.Now.Day)
            {
                if (int.Parse(orario.Substring(0, 2)) < DateTime.Now.Hour)
                {
                    return false;
                }
            }
            return true;
        }

        private async void prenota_Clicked(object sender, EventArgs e)
        {
            // Runs before the name check, so a number is assigned even when the fields are empty.
            AssegnaNumeroTesseraTemporaneo();
            if (String.IsNullOrEmpty(nome.Text) || String.IsNullOrEmpty(cognome.Text))
            {
                await DisplayAlert("Errore", "Compilare tutti i campi", "OK");
            }
            else
            {
                this.t.Nome = nome.Text;
                this.t.Cognome = cognome.Text;
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        // A date on today's day of the year goes to PrenotazioniOggi, and any
                        // other date goes to PrenotazioniDomani.
                        string tabella = data.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
                        // The time column is named by the first five characters of orario.
                        // Backticks are doubled so the quoted identifier stays closed.
                        MySqlCommand PrenotazioneCommand = new MySqlCommand("INSERT INTO " + tabella + "(NumeroTessera,Nome,`" + orario.Substring(0, 5).Replace("`", "``") + "`) VALUES (@numeroTessera,@nome,1)", con);

                        PrenotazioneCommand.Parameters.AddWithValue("@numeroTessera", this.t.NumeroTessera);
                        // The stored name is surname first, then first name.
                        PrenotazioneCommand.Parameters.AddWithValue("@nome", this.t.Cognome + " " + this.t.Nome);
                        PrenotazioneCommand.ExecuteNonQuery();

                        await UserDialogs.Instance.AlertAsync("Prenotazione avvenuta per il " + data.ToString("dd/MM/yyyy") + " alle " + orario, "Prenotazione avvenuta");

                        this.cognome.Text = "";
                        this.nome.Text = "";
                    }
                }catch(MySqlException ex)
                {
                    await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }

        private async void AssegnaNumeroTesseraTemporaneo()
        {
            int numProva = 10000;
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    string tabella = data.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
                    MySqlCommand cmd = new MySqlCommand("SELECT MAX(NumeroTessera) FROM " + tabella, con);

                    using (MySqlDataReader myReader = cmd.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            if (myReader[0] != DBNull.Value)
                            {
                                // Temporary numbers start at 10000. A NULL or smaller MAX leaves
                                // 10000, while a MAX of 10004 gives 10005.
                                if ((int)myReader[0] >= numProva)
                                {
                                    numProva = (int)myReader[0] + 1;
                                }
                            }
                        }
                    }
                }
            }catch(MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
    
            }
            finally
            {
                con.Close();
                // Assigned in finally, so the card holder still gets a number after a query error,
                // falling back to 10000.
                t.NumeroTessera = numProva;
            }
        }

    }
}
