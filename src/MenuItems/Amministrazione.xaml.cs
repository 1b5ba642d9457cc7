/*
 * Runs the administration page. It loads every member whose role is not tesserato into the staff
 * list, then shows each one as a grid row with a role picker, a save button and a delete button.
 * The save and delete handlers find their member from the row number stored in the button's
 * ClassId. Save finds the row's picker by its position among the grid's children, so it depends on
 * the exact order in which Aggiungi adds controls. Role changes compare numeric role values, where
 * a lower value outranks a higher one. The other handlers store a chosen image as bytes in a fixed
 * named row, pass a CSV to an exercise parser, or open the statistics and member search pages.
 * Each database action opens its own MySQL connection and shows any MySqlException in an alert.
 */
using ZenbeRo.MenuItems.SubMenu;
using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using Plugin.FilePicker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Amministrazione : ContentPage
    {
        /// <summary>
        /// GetStaff fills this list, Aggiungi draws it, and Salva and Elimina index it by grid row.
        /// The statistics page receives this same list instance. Grid row i matches staff[i] as of
        /// the last call to Aggiungi.
        /// </summary>
        public List<Tesserato> staff { get; set; }
        
        public Amministrazione()
        {
            InitializeComponent();
            staff = new List<Tesserato>();
            // GetStaff has no await on its success path, so it finishes reading before it returns
            // and Aggiungi sees the filled list. It yields only on a MySqlException, while the
            // alert is shown.
            GetStaff();
            Aggiungi();
        }

        /// <summary>
        /// Ricerca nel database tutti i tesserati che fanno parte dello staff
        /// </summary>
        private async void GetStaff()
        {
            var con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT NumeroTessera,Cognome,Nome,Ruolo FROM Tesserati WHERE Ruolo<>@ruolo", con);
                    // Only members whose stored role differs from tesserato are selected.
                    cmd.Parameters.AddWithValue("@ruolo", AccountType.tesserato);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Tesserato t = new Tesserato();
                            t.NumeroTessera = (int)reader[0];
                            t.Cognome = (string)reader[1];
                            t.Nome = (string)reader[2];
                            // The role column is read as text and matched to an AccountType name,
                            // ignoring case. A name that matches no member makes Enum.Parse throw
                            // ArgumentException, which the catch below does not handle.
                            t.Ruolo = (AccountType)Enum.Parse(typeof(AccountType), (string)reader[3], true);
                            staff.Add(t);
                        }
                    }
                }
            }
            catch(MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                // The connection is closed whether the read succeeded or the alert was shown.
                con.Close();
            }
        }

        /// <summary>
        /// Va alla pagina di ricerca dei soci nel database per aggiungere questi ultimi allo staff
        /// </summary>
        private async void AggiungiStaff_Clicked(object sender, EventArgs e)
        {
             // The search page receives this page instance.
             await Navigation.PushAsync(new RicercaPerStaff(this));
        }

        /// <summary>
        /// Aggiunge i membri dello staff alla griglia così da poterli visualizzare
        /// con pulsanti per la gestione del ruolo di ognuno
        /// </summary>
        public void Aggiungi()
        {
            // Clearing first keeps exactly four children per row, starting from child 0, which the
            // position arithmetic in Salva relies on.
            GrigliaStaff.Children.Clear();
            for(int i = 0;i < staff.Count; i++)
            {
                GrigliaStaff.Children.Add(new Label { Text = staff[i].Nome + " " + staff[i].Cognome, VerticalOptions = LayoutOptions.Center }, 0,i);
                var picker = new Picker();
                picker.ItemsSource = GetElencoRuoli();
                // The picker lists roles with superadmin at index 0, so a role with numeric value
                // k is shown at index k-1. Tesserato is not among the choices, so such a member is
                // left with no selection.
                if (staff[i].Ruolo != AccountType.tesserato)
                {
                    picker.SelectedIndex = (int)staff[i].Ruolo - 1;
                }
                GrigliaStaff.Children.Add(picker, 1,i);
                // ClassId carries the row number as text, e.g. "3", which Salva and Elimina parse
                // back into an index into staff.
                var b1 = new Button { Text = "Salva", ClassId = i+"" };
                b1.Clicked += Salva;
                GrigliaStaff.Children.Add(b1, 2, i);
                var b2 = new ImageButton { Source = "trash.png", ClassId = i + "" };
                b2.Clicked += Elimina;
                GrigliaStaff.Children.Add(b2, 3, i);
            }
        }

        /// <summary>
        /// Restituisce la lista dei ruoli che può avere un membro dello staff
        /// </summary>
        /// <returns></returns>
        IList GetElencoRuoli()
        {
            List<AccountType> elenco = new List<AccountType>();
            // Every value from superadmin up to, but not including, tesserato is added in
            // ascending order. This fixes the index-to-role mapping that Aggiungi and Salva both
            // use.
            for (AccountType ruolo = AccountType.superadmin; ruolo < AccountType.tesserato; ruolo++)
            {
                elenco.Add(ruolo);
            }
            return elenco;
        }

        /// <summary>
        /// Gestore dell'evento 'Salva' per un membro dello staff. 
        /// Imposta un nuovo ruolo rispettando i privilegi
        /// </summary>
        public async void Salva(object sender, EventArgs args)
        {
            int index = int.Parse(((Button)sender).ClassId);
            var elementi = GrigliaStaff.Children.ToList();
            // A lower role value outranks a higher one. The caller may edit a member only if the
            // caller's own value is strictly lower: a caller with 2 may edit a member with 3 but
            // not one with 2.
            if (MenuPage.mioAccount.Ruolo >= staff[index].Ruolo)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Privilegi insufficienti", "Errore");
            }
            else
            {
                // Each row adds a label, a picker, a button and an image button in that order, so
                // the picker for row index is child 1 + index*4. For row 2 that is child 9.
                int indexCombo = 1 + index * 4;
                // The picked index plus one is the new role value, so the caller cannot grant a
                // role above its own. For a caller with 2, picking index 0 (value 1) is refused
                // and index 1 (value 2) is allowed. With nothing picked, SelectedIndex is -1 and
                // the value compared is 0.
                if ((int)MenuPage.mioAccount.Ruolo > ((Picker)elementi[indexCombo]).SelectedIndex + 1)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Privilegi insufficienti", "Errore");
                }
                else
                {
                    var con = new MySqlConnection(App.GetDatabaseParams());
                    try
                    {
                        if (con.State == System.Data.ConnectionState.Closed)
                        {
                            con.Open();
                            MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET Ruolo=@ruolo WHERE NumeroTessera=@numeroTessera", con);
                            // The AccountType chosen in the picker is bound directly as the new
                            // role. The staff entry in memory is not changed here, so later
                            // privilege checks on this page use the role loaded at the last
                            // refresh.
                            cmd.Parameters.AddWithValue("@ruolo", ((Picker)elementi[indexCombo]).SelectedItem);
                            cmd.Parameters.AddWithValue("@numeroTessera", staff[index].NumeroTessera);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (MySqlException ex)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gestore dell'evento 'Elimina'. Imposta il ruolo di un membro dello staff a tesserato e ne elimina le influenze
        /// sui dati nel database
        /// </summary>
        public async void Elimina(object sender, EventArgs args)
        {
            int index = int.Parse(((ImageButton)sender).ClassId);
            // Same rule as in Salva: removal is refused when the caller's role value is not
            // strictly lower than the member's.
            if ((int)staff[index].Ruolo > -1 && MenuPage.mioAccount.Ruolo >= staff[index].Ruolo)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Privilegi insufficienti", "Errore");
            }
            else
            {
                // Two confirmations in a row are required; cancelling either one leaves the
                // database untouched.
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Eliminare questo membro dallo staff?","Elimina staff","Ok","Annulla"))
                {
                    if(await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("L'eliminazione impostarà il membro a tesserato e causerà la rimozione di tutti i dati associati nel database. Continuare?", "Elimina staff", "Ok", "Annulla"))
                    {
                        var con = new MySqlConnection(App.GetDatabaseParams());
                        try
                        {
                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                                // The member is demoted, then references to their card number are
                                // cleared in Tesserati.Istruttore and Schede.Istruttore. The three
                                // commands run one after another on this connection. If a later
                                // one fails, the earlier ones stay applied and the alert below is
                                // shown.
                                MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET Ruolo=@ruolo WHERE NumeroTessera=@numeroTessera", con);
                                cmd.Parameters.AddWithValue("@ruolo", AccountType.tesserato);
                                cmd.Parameters.AddWithValue("@numeroTessera", staff[index].NumeroTessera);
                                cmd.ExecuteNonQuery();
                                MySqlCommand cmd2 = new MySqlCommand("UPDATE Tesserati SET Istruttore=@istruttore WHERE Istruttore=@numeroTessera", con);
                                cmd2.Parameters.AddWithValue("@istruttore", null);
                                cmd2.Parameters.AddWithValue("@numeroTessera", staff[index].NumeroTessera);
                                cmd2.ExecuteNonQuery();
                                MySqlCommand cmd3 = new MySqlCommand("UPDATE Schede SET Istruttore=@istruttore WHERE Istruttore=@numeroTessera", con);
                                cmd3.Parameters.AddWithValue("@istruttore", null);
                                cmd3.Parameters.AddWithValue("@numeroTessera", staff[index].NumeroTessera);
                                cmd3.ExecuteNonQuery();
                                // The reload runs only after all three updates succeed. It
                                // rebuilds the grid so the row numbers in ClassId match the new
                                // staff list. It opens its own connection while this one is still
                                // open.
                                Ricarica();
                            }
                        }
                        catch (MySqlException ex)
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                        }
                        finally
                        {
                            con.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ricarica la lista dello staff e reimposta quest'ultima sulla griglia
        /// </summary>
        private void Ricarica()
        {
            // Clearing first stops GetStaff from appending duplicates of members already in the
            // list. Aggiungi then redraws from the refreshed list.
            staff.Clear();
            GetStaff();
            Aggiungi();
        }

        /// <summary>
        /// Gestore dell'evento click. Apre la pagina del filepicker per scegliere l'immagine con le info di una promozione
        /// e aggiorna il database con la nuova immagine
        /// </summary>
        private async void NuovaPromozione_Clicked(object sender, EventArgs e)
        {
            // Only .jpg and .png are offered. A cancelled pick returns null, and nothing is
            // written.
            var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".jpg", ".png" });
            if(fileData != null)
            {
                var con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        // The whole file is stored as bytes in the single row named Promozione. If
                        // no such row exists, the UPDATE changes nothing and no error is raised.
                        MySqlCommand cmd = new MySqlCommand("UPDATE Promozioni SET Immagine=@Immagine WHERE Nome=@Nome", con);
                        cmd.Parameters.AddWithValue("@Nome", "Promozione");
                        cmd.Parameters.AddWithValue("@Immagine", fileData.DataArray);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Gestore dell'evento click. Apre la pagina del filepicker per scegliere l'immagine di un nuovo calendario
        /// e aggiorna il database con la nuova immagine
        /// </summary>
        private async void AggiornaCalendario(object sender, EventArgs e)
        {
            // Same pattern as the promotion image, with the same extension filter and the same
            // handling of a cancelled pick.
            var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".jpg", ".png" });
            if (fileData != null)
            {
                var con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        // Writes into the Calendari row named Calendario. A missing row means no
                        // change.
                        MySqlCommand cmd = new MySqlCommand("UPDATE Calendari SET Immagine=@Immagine WHERE Nome=@Nome", con);
                        cmd.Parameters.AddWithValue("@Nome", "Calendario");
                        cmd.Parameters.AddWithValue("@Immagine", fileData.DataArray);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Gestore dell'evento click. Apre la pagina del filepicker per scegliere il file degli esercizi
        /// (una riga "nome;gruppo" per esercizio) e li carica nel database
        /// </summary>
        private async void CaricaEsercizi(object sender, EventArgs e)
        {
            // Only .csv files are offered. Parsing and saving are left to ParserExcelEsercizi, and
            // this handler does not report the outcome to the user.
            var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".csv" });
            if (fileData != null)
            {
                new Models.ParserExcelEsercizi().Carica(fileData);
            }
        }

        /// <summary>
        /// Gestore dell'evento click. Apre al pagina delle statistiche
        /// </summary>
        private async void VisualizzaStatistiche(object sender, EventArgs e)
        {
            // Passes the staff list as loaded at the last refresh, so role edits made through
            // Salva since then are not reflected in its entries.
            await Navigation.PushAsync(new SubMenu.Statistiche(staff));
        }

        /// <summary>
        /// Gestore dell'evento click. Apre la pagina del filepicker per scegliere l'immagine delle norme igieniche
        /// e aggiorna il database con la nuova immagine
        /// </summary>
        private async void AggiornaNorme(object sender, EventArgs e)
        {
            var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".jpg", ".png" });
            if (fileData != null)
            {
                var con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        // Same pattern as the other image uploads, writing into the Immagini row
                        // named NormeIgieniche.
                        MySqlCommand cmd = new MySqlCommand("UPDATE Immagini SET Immagine=@Immagine WHERE Nome=@Nome", con);
                        cmd.Parameters.AddWithValue("@Nome", "NormeIgieniche");
                        cmd.Parameters.AddWithValue("@Immagine", fileData.DataArray);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }
    }
}
