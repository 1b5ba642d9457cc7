/*
 * Edits one member record already loaded into a Views.Tesserato. The constructor fills the form
 * from that object and appends a placeholder entry, meaning "no instructor", to the instructor
 * picker. Modifica_Clicked checks the fields and writes them back with an UPDATE keyed by the card
 * number the member had when loaded. After a successful save, ControllaCambioIstruttore clears
 * RichiestaCambioIstruttore if the instructor changed. The photo button hands the member and a
 * picked file to another page, and the password button reveals the password field after
 * confirmation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MySql.Data.MySqlClient;
using Acr.UserDialogs;
using System.IO;
using Syncfusion.SfImageEditor.XForms;
using Plugin.FilePicker;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ModificaTessera : ContentPage
	{
		Views.Tesserato t;
		List<Views.Tesserato> istruttori;
		public ModificaTessera ( Views.Tesserato t , List<Views.Tesserato> istruttori)
		{
			this.t = t;
			InitializeComponent ();
            this.istruttori = istruttori;
            // This changes the caller's list. The placeholder must be the last item, because
            // RiempiCampi and Modifica_Clicked tell it apart by its position and by its
            // NumeroTessera being 0.
            istruttori.Add(new Views.Tesserato() { Ruolo = AccountType.istruttore });
            listaIstruttori.ItemsSource = istruttori;
            RiempiCampi();
        }

        private void RiempiCampi()
        {
            // The lambda is a stream factory, so each load of the image gets a new MemoryStream
            // over the stored byte array.
            immagine_profilo.Source = ImageSource.FromStream(() => new MemoryStream(t.ImmagineProfilo));
            cognome.Text = t.Cognome;
            nome.Text = t.Nome;
            tessera.Text = t.NumeroTessera + "";
            codiceFiscale.Text = t.CodiceFiscale;
            dataNascita.Text = t.DataNascita.ToString("dd/MM/yyyy");
            scadenzaAbbonamento.Text = t.ScadenzaAbbonamento.ToString("dd/MM/yyyy");
            email.Text = t.Email;
            telefono.Text = t.Telefono;
            password.Text = t.Password;
            int i = 0;
            if (!string.IsNullOrEmpty(t.Istruttore))
            {
                // The loop stops before the placeholder, so it can never match it. If no
                // instructor matches, i ends at Count-1 and the placeholder is selected. For
                // example, with 3 instructors plus the placeholder, Count is 4 and an unknown
                // number leaves i at 3.
                for (; i < istruttori.Count -1; i++)
                {
                    if (int.Parse(t.Istruttore) == istruttori[i].NumeroTessera)
                    {
                        break;
                    }
                }
            }
            else
            {
                i = istruttori.Count-1;
            }
            listaIstruttori.SelectedIndex = i;
        }

        async private void modificaFoto_Clicked(object sender, EventArgs e)
        {
            if (t!=null)
            {
                var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".jpg", ".png" });
                if (fileData!=null)
                {
                    // The picked file goes to the image editor page together with a Profilo built
                    // from this member, so that page saves the photo itself.
                    await Navigation.PushAsync(new SubMenu.ModificaImmagineProfilo(new Profilo(t),  fileData));
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista", "Errore");
            }
        }

        async private void visualizzaPassword_Clicked(object sender, EventArgs e)
        {
            if (t!=null)
            {
                if (await UserDialogs.Instance.ConfirmAsync($"Vuoi visualizzare la password di {t.Nome} {t.Cognome}?","Procedere?","Ok","Annulla"))
                {
                    // The field stays disabled and masked until the user confirms. After that it
                    // can be read and edited.
                    password.IsEnabled = true;
                    password.IsPassword = false;
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Selezionare un elemento dalla lista", "Errore");
            }
        }

        async private void Modifica_Clicked(object sender, EventArgs e)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    // These checks run before con.Open. Returning here still passes through
                    // finally, where Close is called on a connection that was never opened.
                    if (String.IsNullOrWhiteSpace(tessera.Text) || String.IsNullOrWhiteSpace(nome.Text) ||
                        String.IsNullOrWhiteSpace(cognome.Text) || String.IsNullOrWhiteSpace(password.Text) ||
                        String.IsNullOrWhiteSpace(codiceFiscale.Text) || String.IsNullOrWhiteSpace(dataNascita.Text))
                    {
                        await UserDialogs.Instance.AlertAsync("I campi Nome, Cognome, Tessera, Codice Fiscale, Data di nascita e Password sono obbligatori", "Errore");
                        return;
                    }
                    con.Open();
                    // If the expiry field is empty, today's date is saved as the expiry.
                    DateTime ScadenzaAbbonamento = DateTime.Today;
                    if (!string.IsNullOrWhiteSpace(scadenzaAbbonamento.Text))
                    {
                        ScadenzaAbbonamento = DateTime.Parse(scadenzaAbbonamento.Text);
                    }
                    // The row is found by @vecchioNumero, the number loaded into t, so the same
                    // UPDATE can also change the card number.
                    MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET NumeroTessera=@numeroTessera,Cognome=@cognome,Nome=@nome,Email=@email,DataNascita=@dataNascita,CodiceFiscale=@codiceFiscale,Telefono=@telefono,Password=@password,ScadenzaAbbonamento=@scadenzaAbbonamento,Istruttore=@istruttore WHERE NumeroTessera=@vecchioNumero",con);
                    cmd.Parameters.AddWithValue("@vecchioNumero", t.NumeroTessera);
                    cmd.Parameters.AddWithValue("@numeroTessera", int.Parse(tessera.Text));
                    cmd.Parameters.AddWithValue("@cognome", cognome.Text);
                    cmd.Parameters.AddWithValue("@nome", nome.Text);
                    cmd.Parameters.AddWithValue("@email", email.Text);
                    cmd.Parameters.AddWithValue("@dataNascita", DateTime.Parse(dataNascita.Text));
                    cmd.Parameters.AddWithValue("@codiceFiscale", codiceFiscale.Text.ToUpper());
                    cmd.Parameters.AddWithValue("@telefono", telefono.Text);
                    // an untouched field holds the stored value (see Password), which is kept as it is
                    cmd.Parameters.AddWithValue("@password", password.Text == t.Password ? t.Password : Password.Cifra(password.Text));
                    cmd.Parameters.AddWithValue("@scadenzaAbbonamento", ScadenzaAbbonamento);
                    var istruttore = listaIstruttori.SelectedItem as Views.Tesserato;
                    // The placeholder appended in the constructor has number 0, and choosing it
                    // stores NULL as the instructor.
                    if (istruttore.NumeroTessera == 0)
                    {
                        cmd.Parameters.AddWithValue("@istruttore", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@istruttore", istruttore.NumeroTessera);
                    }
                    cmd.ExecuteNonQuery();
                    // t is updated only after the UPDATE succeeds, so a second save on this page
                    // finds the row by its new number.
                    t.NumeroTessera = int.Parse(tessera.Text);

                    await UserDialogs.Instance.AlertAsync("Modificato","");
                    // The instructor goes in as a string, with "0" for none, so it can be compared
                    // with the string t.Istruttore.
                    ControllaCambioIstruttore(int.Parse(tessera.Text), istruttore.NumeroTessera + "");
                }
            }
            catch (MySqlException ex)
            {
                // A duplicate key here comes from giving the member a card number that another row
                // already uses.
                if (ex.Number == (int)MySqlErrorCode.DuplicateKeyEntry)
                {
                    await UserDialogs.Instance.AlertAsync("Numero di tessera già registrato", "Errore");
                    return;
                }
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                return;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // The FormatException or OverflowException came from int.Parse or DateTime.Parse.
                // Parsing the card number again shows which one failed: if it parses, one of the
                // dates was the cause. For example, "12a" gives the card-number message.
                if (int.TryParse(tessera.Text, out _))
                    await UserDialogs.Instance.AlertAsync("Data di nascita o scadenza abbonamento non valida", "Errore");
                else
                    await UserDialogs.Instance.AlertAsync("Il numero di tessera deve essere composto da soli numeri", "Errore");
                return;
            }
            finally
            {
                con.Close();
            }
        }

        async private void ControllaCambioIstruttore(int numeroTessera, string istruttore)
        {
            // The reset runs only when the instructor really changed. An empty old value with a
            // new "0" both mean "none" and are skipped. A change from "5" to "7", or from "" to
            // "7", goes on to the reset.
            if (t.Istruttore!=istruttore && (!string.IsNullOrEmpty(t.Istruttore) || istruttore != "0"))
            {
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                        // The flag is cleared on the row's current number, which Modifica_Clicked
                        // passes in after a possible change.
                        MySqlCommand cmd = new MySqlCommand("UPDATE Tesserati SET RichiestaCambioIstruttore=0 WHERE NumeroTessera=@numero",con);
                        cmd.Parameters.AddWithValue("@numero", numeroTessera);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (MySqlException err)
                {
                    // A failure here is only reported. The member update itself has already been
                    // saved and confirmed.
                    await UserDialogs.Instance.AlertAsync("Error " + err.Number + ". " + err.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }
    }
}
