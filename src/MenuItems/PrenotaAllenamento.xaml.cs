/*
 * Lets a member book a training slot for today or tomorrow in a MySQL database, and cancel
 * existing bookings. The constructor sets the date range and the weekday or Saturday slot list,
 * then loads the member's rows from PrenotazioniOggi and PrenotazioniDomani into
 * prenotazioniAttive, which the list shows. Picking a date resets the slot picker. Picking a slot
 * counts that slot's bookings and enables the button only if the slot is under capacity and not
 * already past. The button checks subscription, the midnight window and closure days, then inserts
 * a row. Every database step opens its own connection and shows any MySqlException in an alert.
 */
using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaAllenamento : ContentPage
    {
        /// <summary>
        /// Per-slot capacity: booking is enabled only while the slot's count is below 70, so the
        /// 70th booking is still accepted.
        /// </summary>
        readonly int MAX_PERSONE= 70;
        /// <summary>
        /// Member whose NumeroTessera and name drive every query; set once in the constructor.
        /// </summary>
        Views.Tesserato t;
        /// <summary>
        /// Starts as the current time, not midnight; the slot check and the booking use it to
        /// choose between the today and tomorrow tables.
        /// </summary>
        DateTime dataSelezionata= DateTime.Now;

        /// <summary>
        /// The entry text format matters: prenotazioni_ItemTapped reads the date back from it at
        /// index 32, right after the 32-character prefix "Allenamento prenotato per data: ".
        /// </summary>
        public ObservableCollection<string> prenotazioniAttive = new ObservableCollection<string>();
        /// <summary>
        /// Start times before '-' (such as "07:00") are used as column names in the booking tables;
        /// loading maps reader column i to entry i-1.
        /// </summary>
        public ObservableCollection<string> fasceOrarie = new ObservableCollection<string>() { "07:00-08:30", "08:30-10:00", "10:00-11:30", 
            "11:30-13:00", "13:00-14:30", "14:30-16:00", "16:00-17:30", "17:30-19:00", "19:00-20:30", "20:30-22:00" };
        /// <summary>
        /// Saturday uses a shorter day, with the same start times as the weekday list.
        /// </summary>
        public ObservableCollection<string> fasceOrarieSabato = new ObservableCollection<string>() { "08:30-10:00", "10:00-11:30",
            "11:30-13:00", "13:00-14:30", "14:30-16:00", "16:00-17:30", "17:30-19:00" };

        public PrenotaAllenamento(Views.Tesserato t)
        {
            InitializeComponent();

            this.t = t;
            this.scadenzaAbbonamento.Text = "Il tuo abbonamento scade in data: " + t.ScadenzaAbbonamento.ToString("dd/MM/yyyy");
            // Only today and tomorrow can be chosen, one for each booking table.
            data.MinimumDate = DateTime.Today;
            data.MaximumDate = DateTime.Today.AddDays(1);

            // The slot picker is only enabled here when today is not Sunday; otherwise its state
            // is left untouched.
            if (DateTime.Today.DayOfWeek != DayOfWeek.Sunday)
                fasciaOraria.IsEnabled = true;

            if (DateTime.Today.DayOfWeek == DayOfWeek.Saturday)
            {
                fasciaOraria.ItemsSource = fasceOrarieSabato;
            }
            else
            {
                fasciaOraria.ItemsSource = fasceOrarie;
            }

            // Its only await is inside the catch, so without an error it fills the collection
            // before this call returns.
            CaricaPrenotazioniAttive();
            prenotazioni.ItemsSource = prenotazioniAttive;
        }

        /// <summary>
        /// Adds one list entry for each non-null slot column in the member's rows from both tables,
        /// labelled with the weekday slot text of that column.
        /// </summary>
        private async void CaricaPrenotazioniAttive()
        {
            try
            {
                using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                {
                    // A newly created connection is closed, so this branch always runs.
                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();

                        MySqlCommand command;

                        //prende tutte le prenotazioni attive
                        command = new MySqlCommand("SELECT * FROM PrenotazioniOggi WHERE NumeroTessera=@numeroTessera", con);
                        command.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Column 0 and the last two columns are skipped; with 13 columns,
                                // i runs from 1 to 10, matching the ten weekday slots, and a
                                // non-null column 1 becomes "07:00-08:30".
                                for (int i = 1; i < reader.FieldCount - 2; i++)
                                {
                                    if (reader[i] != null && reader[i] != DBNull.Value)
                                        prenotazioniAttive.Add("Allenamento prenotato per data: " + DateTime.Today.ToString("dd/MM")
                                            + ", " + fasceOrarie[i - 1]);
                                }
                            }
                        }

                        // Same scan over tomorrow's table, labelled with tomorrow's date.
                        command = new MySqlCommand("SELECT * FROM PrenotazioniDomani WHERE NumeroTessera=@numeroTessera", con);
                        command.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                for (int i = 1; i < reader.FieldCount - 2; i++)
                                {
                                    if (reader[i] != null && reader[i] != DBNull.Value)
                                        prenotazioniAttive.Add("Allenamento prenotato per data: " + DateTime.Today.AddDays(1).ToString("dd/MM")
                                            + ", " + fasceOrarie[i - 1]);
                                }
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // The error is reported rather than thrown, and the list keeps whatever was
                // already added.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
        }

        private void data_DateSelected(object sender, DateChangedEventArgs e)
        {
            dataSelezionata = e.NewDate;
            // Clearing the slot means a count checked for the old date cannot apply; any
            // SelectedIndexChanged this raises does nothing because of the -1 guard there.
            fasciaOraria.SelectedIndex = -1;

            // Sunday disables both controls and keeps the current slot list.
            if (dataSelezionata.DayOfWeek == DayOfWeek.Sunday)
            {
                fasciaOraria.IsEnabled = false;
                prenota.IsEnabled = false;
                return;
            }
            else if (dataSelezionata.DayOfWeek == DayOfWeek.Saturday)
            {
                fasciaOraria.ItemsSource = fasceOrarieSabato;
            }
            else
            {
                fasciaOraria.ItemsSource = fasceOrarie;
            }

            fasciaOraria.IsEnabled = true;
            // The button stays off until a slot is picked and checked for the new date.
            prenota.IsEnabled = false;
        }

        /// <summary>
        /// Counts the non-null entries in the chosen slot's column of that day's table; the query
        /// returns one row, checked first against the clock and then against capacity.
        /// </summary>
        private async void fasciaOraria_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (fasciaOraria.SelectedIndex > -1)
            {
                try
                {
                    using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                    {
                        if (con.State != System.Data.ConnectionState.Open)
                        {
                            con.Open();

                            // The picker only allows today or tomorrow, so any other day means
                            // tomorrow.
                            string table = dataSelezionata.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
                            // "10:00-11:30" becomes "10:00", the column name.
                            string orario = ((Picker)sender).SelectedItem.ToString().Split('-')[0];

                            MySqlCommand command = new MySqlCommand("SELECT COUNT(`" + orario +"`) FROM " + table, con);
                            using (MySqlDataReader reader = command.ExecuteReader())
                            {
                            
                                while (reader.Read())
                                {
                                    // The first two characters give the start hour, "10" here.
                                    if (!orarioCompatibile(dataSelezionata, orario.Substring(0, 2)))
                                        prenota.IsEnabled = false;
                                    else if ((long)reader[0] < MAX_PERSONE)
                                        prenota.IsEnabled = true;
                                    else
                                    {
                                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Fascia selezionata già piena", "Errore");
                                        prenota.IsEnabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
            }
        }

        /// <summary>
        /// Only refuses a past slot on today's date. If it is 9:15, slot "08" is refused because 8
        /// &lt; 9. At 10:40, slot "10" is still allowed because 10 &lt; 10 is false.
        /// </summary>
        bool orarioCompatibile(DateTime dataSelezionata, string ora)
        {
            if ( dataSelezionata.Day == DateTime.Now.Day)
            {
                if (int.Parse(ora) < DateTime.Now.Hour)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Local checks run before the closure-day query, and all three run before the insert.
        /// </summary>
        private async void prenota_Clicked(object sender, EventArgs e)
        {
            if (AbbonamentoScaduto())
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Il tuo abbonamento è scaduto da oltre una settimana", "Errore");
                return;
            }

            // Bookings are refused from 23:58 through 00:02, while the choice between today's and
            // tomorrow's table depends on the current date.
            if (IsMezzanotte())
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Impossibile prenotarsi a cavallo della mezzanotte, riprova tra qualche minuto", "Errore");
                return;
            }

            // If the closure query fails, it alerts and returns false, so the booking goes ahead.
            if (await GiornoNonDisponibile())
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Impossibile prenotarsi per la data selezionata", "Errore");
                return;
            }

            try
            {
                using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                {
                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();

                        string table = dataSelezionata.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
                        string orario = fasciaOraria.SelectedItem.ToString().Split('-')[0];

                        // Inserts one row for the member with 1 in the chosen slot column.
                        MySqlCommand command = new MySqlCommand("INSERT INTO " + table + "(NumeroTessera,Nome,`" + orario + "`) " +
                            "VALUES (@numeroTessera,@nome,1)", con);
                        command.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);
                        command.Parameters.AddWithValue("@nome", t.Cognome + " " + t.Nome);
                        command.Parameters.AddWithValue("@orario", "`" + orario + "`");

                        command.ExecuteNonQuery();

                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Prenotazione avvenuta per il " + 
                            dataSelezionata.ToString("dd/MM/yyyy") + " alle " + orario, "Prenotazione avvenuta");

                        // Adds the full slot text in the same format used at load, so a tap can
                        // cancel this entry too.
                        prenotazioniAttive.Add("Allenamento prenotato per data: " + dataSelezionata.ToString("dd/MM")
                                            + ", " + fasciaOraria.SelectedItem?.ToString());

                    }
                }
            }
            catch (MySqlException ex)
            {
                // A duplicate key means the member already has a row in that day's table, which is
                // shown as a second booking for the same day.
                if (ex.Number == (int)MySqlErrorCode.DuplicateKeyEntry)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Impossibile prenotarsi due volte per lo stesso giorno", "Errore");
                    return;
                }
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
        }

        private bool IsMezzanotte()
        {
            // Matches 23:58 and 23:59.
            if ((DateTime.Now.Hour == 23 ) && (DateTime.Now.Minute > 57))
                return true;

            // Matches 00:00 through 00:02.
            if (DateTime.Now.Hour == 0 && DateTime.Now.Minute < 3)
                return true;

            return false;
        }

        private bool AbbonamentoScaduto()
        {
            // Seven days of grace: an expiry on 1 March blocks booking from 8 March.
            return t.ScadenzaAbbonamento.AddDays(7) <= DateTime.Today;
        }

        /// <summary>
        /// Returns true as soon as GiorniChiusura has any row for the selected date.
        /// </summary>
        private async Task<bool> GiornoNonDisponibile()
        {
            try
            {
                using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                {
                    if (con.State != System.Data.ConnectionState.Open)
                    {
                        con.Open();

                        //controlla che il giorno desiderato sia disponibile - non è un giorno di chiusura 
                        MySqlCommand command = new MySqlCommand("SELECT * FROM GiorniChiusura WHERE Giorno=@giorno", con);
                        // .Date drops the time part, because dataSelezionata can still hold the
                        // initial DateTime.Now.
                        command.Parameters.AddWithValue("@giorno", dataSelezionata.Date);

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            return false;
        }

        private async void prenotazioni_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            string item = (string)e.Item;

            // Takes the five characters after the prefix, the "dd/MM" part of the entry.
            string data = item.Substring(32, 5);

            if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Disdire prenotazione?", "Attenzione", "DISDICI", "Annulla"))
            {
                // ParseExact gives that day in the current year at midnight, so it can be compared
                // directly with Today.
                string table = DateTime.ParseExact(data, "dd/MM", null) == DateTime.Today ? "PrenotazioniOggi" : "PrenotazioniDomani";

                try
                {
                    using (MySqlConnection con = new MySqlConnection(App.GetDatabaseParams()))
                    {
                        if (con.State != System.Data.ConnectionState.Open)
                        {
                            con.Open();

                            // A Checked value of 1 means the training has been done, and the
                            // cancellation is refused.
                            MySqlCommand command = new MySqlCommand("SELECT Checked FROM "+table+" WHERE NumeroTessera=@numeroTessera", con);
                            command.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);

                            using (MySqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    if ((int)reader[0] == 1)
                                    {
                                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Impossibile disdire un allenamento già effettuato", "Errore");
                                        return;
                                    }
                                }
                            }

                            // Deletes the member's rows in that day's table; the duplicate-key
                            // rule on insert keeps this to one booking per day.
                            command = new MySqlCommand("DELETE FROM " + table + " WHERE NumeroTessera=@numeroTessera", con);
                            command.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);
                            command.ExecuteNonQuery();

                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Prenotazione eliminata", "Conferma");

                            // Removes the tapped entry only after the delete succeeds.
                            prenotazioniAttive.Remove(item);
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
            }
        }
    }
}
