/*
 * Shows how many bookings each time slot has for today and tomorrow, read from a MySQL database,
 * and opens a detail page for a tapped slot. Each time the page appears, OnAppearing resets both
 * totals and both collections. It then calls RicercaOggi and RicercaDomani, which walk the fixed
 * slot list and run two COUNT queries per slot against PrenotazioniOggi or PrenotazioniDomani,
 * adding one PrenotazioniFascia per slot. The per-day totals are summed during these loops and
 * written into the header labels. Tapping a row passes that day's date and the slot string to
 * PrenotazioniSpecifiche.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeRo.MenuItems.SubMenu;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenotazioni : ContentPage
    {
        ObservableCollection<PrenotazioniFascia> fasce = new ObservableCollection<PrenotazioniFascia>();
        ObservableCollection<PrenotazioniFascia> fasceDomani = new ObservableCollection<PrenotazioniFascia>();
        /// <summary>
        /// The first five characters of each entry name a column in the bookings tables, so "07:00
        /// - 08:30" maps to column `07:00`. Rows in both lists follow this order.
        /// </summary>
        List<string> fasceOrarie = new List<string> { "07:00 - 08:30", "08:30 - 10:00", "10:00 - 11:30", "11:30 - 13:00",
            "13:00 - 14:30", "14:30 - 16:00", "16:00 - 17:30", "17:30 - 19:00", "19:00 - 20:30", "20:30 - 22:00"};
        /// <summary>
        /// Running sums of PrenotatiTotali over all slots. OnAppearing zeroes them before each
        /// reload so counts do not pile up across appearances.
        /// </summary>
        private long TotaliOggi;
        private long TotaliDomani;
        public Prenotazioni()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens its own connection and, for each slot, counts the rows whose slot column is
        /// non-null, then counts those among them with Checked=1. The only await is in the catch,
        /// so when no error occurs the whole method finishes before control returns to OnAppearing.
        /// </summary>
        public async void RicercaOggi()
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {               
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    foreach (string fascia in fasceOrarie)
                    {
                        // For example, "10:00 - 11:30" becomes "10:00", which is placed in
                        // backticks as a column name.
                        string fasciaEntrata = fascia.Substring(0, 5);
                        PrenotazioniFascia pf = new PrenotazioniFascia();
                        string queryTotali = "SELECT COUNT(NumeroTessera) FROM PrenotazioniOggi WHERE `" + fasciaEntrata + "` IS NOT NULL";
                        using (MySqlDataReader reader = new MySqlCommand(queryTotali, con).ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                pf.Orario = fascia;
                                // COUNT yields a single row, and its value is cast to long.
                                pf.PrenotatiTotali = (long)reader[0];
                                TotaliOggi += pf.PrenotatiTotali;
                            }
                        }
                        string queryChecked = "SELECT COUNT(Checked) FROM PrenotazioniOggi WHERE `" + fasciaEntrata + "` IS NOT NULL AND Checked=1";
                        using (MySqlDataReader reader = new MySqlCommand(queryChecked, con).ExecuteReader())
                        {                            
                            while (reader.Read())
                            {
                                pf.Checked = (long)reader[0];
                                // The item is added only after both counts are set, so each slot
                                // gets one row.
                                fasce.Add(pf);
                            }
                        }                        
                    }
                }
            }
            catch (MySqlException err)
            {
                // After the alert, the finally block still binds whatever slots were added before
                // the failure.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(err.Message, "Errore");
            }
            finally
            {
                con.Close();
                // The same ObservableCollection is bound each time, so clearing it in OnAppearing
                // also empties the list shown on screen.
                listView.ItemsSource = fasce;
            }
        }

        /// <summary>
        /// Same steps as RicercaOggi, but it reads PrenotazioniDomani and fills fasceDomani and
        /// TotaliDomani.
        /// </summary>
        public async void RicercaDomani()
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    foreach (string fascia in fasceOrarie)
                    {
                        string fasciaEntrata = fascia.Substring(0, 5);
                        PrenotazioniFascia pf = new PrenotazioniFascia();
                        string queryTotali = "SELECT COUNT(NumeroTessera) FROM PrenotazioniDomani WHERE `" + fasciaEntrata + "` IS NOT NULL";
                        using (MySqlDataReader reader = new MySqlCommand(queryTotali, con).ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                pf.Orario = fascia;
                                pf.PrenotatiTotali = (long)reader[0];
                                TotaliDomani += pf.PrenotatiTotali;
                            }
                        }
                        string queryChecked = "SELECT COUNT(Checked) FROM PrenotazioniDomani WHERE `" + fasciaEntrata + "` IS NOT NULL AND Checked=1";
                        using (MySqlDataReader reader = new MySqlCommand(queryChecked, con).ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                pf.Checked = (long)reader[0];
                                fasceDomani.Add(pf);
                            }
                        }
                    }
                }
            }
            catch (MySqlException err)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(err.Message, "Errore");
            }
            finally
            {
                con.Close();
                listViewDomani.ItemsSource = fasceDomani;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TotaliOggi = 0;
            TotaliDomani = 0;
            fasce.Clear();
            fasceDomani.Clear();
            RicercaOggi();
            RicercaDomani();
            // The totals are already summed here because the query loops run synchronously when no
            // error occurs.
            labelOggi.Text = "OGGI (totali " + TotaliOggi.ToString() + ")";
            LabelDomani.Text = "DOMANI (totali " + TotaliDomani.ToString() + ")";
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PrenotazioniFascia tappedItem = e.Item as PrenotazioniFascia;
            // Passes today's date and the full slot string, such as "07:00 - 08:30".
            await Navigation.PushAsync(new PrenotazioniSpecifiche(DateTime.Today, tappedItem.Orario));
        }

        private async void listViewDomani_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PrenotazioniFascia tappedItem = e.Item as PrenotazioniFascia;
            // Same as the today handler, but with tomorrow's date.
            await Navigation.PushAsync(new PrenotazioniSpecifiche(DateTime.Today.AddDays(1), tappedItem.Orario));
        }
    }
}
