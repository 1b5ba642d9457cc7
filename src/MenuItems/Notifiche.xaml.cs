/*
 * Builds a notification list for the logged-in account from two database flags: renewal requests
 * on training cards assigned to this account, and requests to change instructor. The rows go into
 * a static list that every instance shares and that the ListView shows. Selecting a row offers two
 * choices: clear its flag, or open the related page. Either way this page is replaced by a new
 * one. A row's kind is found by comparing its Cambio text with the renewal message rebuilt from
 * DataFine. The message format in AggiornaNotifiche and the comparisons in the handlers must stay
 * identical.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Data;
using MySql.Data.MySqlClient;
using Plugin.Settings;
using Plugin.Messaging;
using Acr.UserDialogs;
using ZenbeRo.MenuItems.SubMenu;
using ZenbeRo.MenuItems.Views;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifiche : ContentPage

    {
        /// <summary>
        /// Static, so every Notifiche instance and every caller of AggiornaNotifiche share it. As a
        /// plain List it does not notify a ListView that is already bound, so later Clear or Add
        /// calls do not refresh the display by themselves.
        /// </summary>
        static List<Richiesta> richieste = new List<Richiesta>();

        /// <summary>
        /// Holds one row of the list. DataFine is set only for renewal rows. Change rows keep
        /// default(DateTime).
        /// </summary>
        public class Richiesta
        {
            public int NumeroTessera { get; set; }
            public string Nome { get; set; }
            public string Cognome { get; set; }
            public DateTime DataFine { get; set; }
            /// <summary>
            /// This text is both the text shown and the way the handlers tell renewal rows apart
            /// from change rows.
            /// </summary>
            public string Cambio { get; set; }
        }

        public Notifiche()
        {
            InitializeComponent();
            // The list is filled before it is bound, so the ListView finds the rows on its first
            // read.
            AggiornaNotifiche();
            ListView.ItemsSource = richieste;
        }

        /// <summary>
        /// Clears the shared list, then runs two separate queries, each gated by the current
        /// account's role. A MySqlException in either query is shown, and the list keeps
        /// whatever rows were added before the failure.
        /// </summary>
        public static void AggiornaNotifiche()
        {
            // Clearing first stops repeated calls from adding the same rows twice.
            richieste.Clear();

             // notifiche di rinnovo
            if (MenuPage.mioAccount.Ruolo == AccountType.tesserato ||
                MenuPage.mioAccount.Ruolo == AccountType.istruttore ||
                MenuPage.mioAccount.Ruolo == AccountType.admin ||
                MenuPage.mioAccount.Ruolo == AccountType.superadmin)
            {
                // All four roles run the renewal query. Only tesserato and superadmin also run the
                // change query below, so those two roles see both kinds of row.
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                        // Keeps only cards with Rinnovare=1 whose Istruttore equals the current
                        // account's NumeroTessera. The order of the selected columns matches the
                        // reader indices used below.
                        MySqlCommand query = new MySqlCommand("SELECT Schede.NumeroTessera,DataFine,Nome,Cognome FROM Schede JOIN Tesserati ON Schede.NumeroTessera=Tesserati.NumeroTessera WHERE Rinnovare=1 AND Schede.Istruttore=@istruttore", con);
                        query.Parameters.AddWithValue("istruttore", MenuPage.mioAccount.NumeroTessera);
                        using (MySqlDataReader reader = query.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Richiesta r = new Richiesta();
                                // The direct casts expect non-null columns of these types. A
                                // DBNull raises InvalidCastException, which the MySqlException
                                // catch does not take.
                                r.NumeroTessera = (int)reader[0];
                                r.DataFine = (DateTime)reader[1];
                                r.Nome = (string)reader[2];
                                r.Cognome = (string)reader[3];
                                // The date is written as dd/MM/yyyy. The selection and delete
                                // handlers rebuild this exact string to recognise a renewal row.
                                r.Cambio = "chiede il rinnovo della scheda che scade il " + r.DataFine.ToString("dd/MM/yyyy");
                                richieste.Add(r);
                            }
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
            // notifiche di cambio istruttore
            if (MenuPage.mioAccount.Ruolo == AccountType.tesserato ||
                MenuPage.mioAccount.Ruolo == AccountType.superadmin)
            {
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                        // Has no instructor filter, so every member with the flag set appears,
                        // whoever is logged in.
                        MySqlCommand query = new MySqlCommand("SELECT NumeroTessera,Nome,Cognome FROM Tesserati WHERE RichiestaCambioIstruttore=1", con);
                        using (MySqlDataReader reader = query.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Richiesta r = new Richiesta();
                                r.NumeroTessera = (int)reader[0];
                                r.Nome = (string)reader[1];
                                r.Cognome = (string)reader[2];
                                // DataFine stays DateTime.MinValue here. The rebuilt renewal text
                                // then ends in 01/01/0001 and never equals this text, so the
                                // handlers treat the row as a change request.
                                r.Cambio = "chiede di cambiare istruttore";
                                richieste.Add(r);
                            }
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Counts the shared static list, so the result reflects the most recent AggiornaNotifiche
        /// call by any caller.
        /// </summary>
        public int GetRichieste()
        {
            return richieste.Count;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and this guard skips that case.
            if (e.SelectedItem != null)
            {
                Richiesta r = (Richiesta)e.SelectedItem;
                // Only these three fields are copied into the Tesserato passed on below.
                Tesserato tess = new Tesserato() { NumeroTessera = r.NumeroTessera, Nome = r.Nome, Cognome = r.Cognome};

                // The sheet has an empty title, Annulla as cancel, ELIMINA as the destructive
                // button and one extra button, Vai a. The returned string is the text of the
                // button tapped.
                string action = await UserDialogs.Instance.ActionSheetAsync("", "Annulla", "ELIMINA", null, "Vai a");
                if (action == "ELIMINA")
                {
                    if (await UserDialogs.Instance.ConfirmAsync("Sei sicuro di voler eliminare questa notifica?", "Conferma eliminazione", "Elimina", "Annulla"))
                    {
                        // Not awaited. EliminaNotifica runs its database update and navigation on
                        // its own.
                        EliminaNotifica(tess, r);
                    }
                }
                if (action == "Vai a")
                {
                    // Renewal rows open ModificaProgramma for that member. Change rows open
                    // ElencoTesserati.
                    if (r.Cambio == "chiede il rinnovo della scheda che scade il " + r.DataFine.ToString("dd/MM/yyyy"))
                    {
                        await Navigation.PushAsync(new ModificaProgramma(tess));
                        // Removing this page after the push means going back skips this list.
                        Navigation.RemovePage(this);
                    }
                    else
                    {
                        await Navigation.PushAsync(new ElencoTesserati());
                        Navigation.RemovePage(this);
                    }                    
                }
            }
        }

        async void EliminaNotifica(Tesserato t, Richiesta r)
        {
            // Uses the same text comparison as the selection handler to choose which flag to
            // clear.
            if(r.Cambio == "chiede il rinnovo della scheda che scade il " + r.DataFine.ToString("dd/MM/yyyy"))
            {
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                        // Clears Rinnovare on every Schede row of that member, not only rows whose
                        // Istruttore is the current account.
                        MySqlCommand query = new MySqlCommand("UPDATE Schede SET Rinnovare=0 WHERE NumeroTessera=@numeroTessera", con);
                        query.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);
                        query.ExecuteNonQuery();
                        // The new page's constructor runs AggiornaNotifiche again, so the rebuilt
                        // list no longer has the cleared row. The old page is then removed.
                        await Navigation.PushAsync(new Notifiche());
                        Navigation.RemovePage(this);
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
            else
            {
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                        // Clears the change request flag on the member, which drops the row from
                        // the next query.
                        MySqlCommand query = new MySqlCommand("UPDATE Tesserati SET RichiestaCambioIstruttore=0 WHERE NumeroTessera=@numeroTessera", con);
                        query.Parameters.AddWithValue("@numeroTessera", t.NumeroTessera);
                        query.ExecuteNonQuery();
                        await Navigation.PushAsync(new Notifiche());
                        Navigation.RemovePage(this);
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

        }
    }
}
