/*
 * Registers a new member from the form into MySQL. Registra checks the required fields, reads the
 * default profile image from the Immagini table, then inserts a Tesserati row with the parsed card
 * number and dates, the upper-cased fiscal code and the password passed through Password.Cifra.
 * Parse failures and database errors become alert dialogs. GeneraPassword fills the password
 * field, and SvuotaCampi clears the form after a successful insert.
 */
using System;
using System.Data;
using Acr.UserDialogs;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrazioneTesserati : ContentPage
	{
		/// <summary>
		/// Set only inside the read loop, so if no image row is found it keeps whatever an earlier
		/// registration on this page read.
		/// </summary>
		private byte[] immaginePredefinita;

		public RegistrazioneTesserati()
		{
			InitializeComponent();
		}

		private void GeneraPassword(object sender, EventArgs e)
		{
			password.Text = Password.Genera();
		}

		private async void Registra(object sender, EventArgs e)
		{
			// Blocks repeated taps while the awaits run; the finally block re-enables it,
			// including after the early return on missing fields.
			registra.IsEnabled = false;
			MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (con.State == ConnectionState.Closed)
				{
					// Email, telefono and scadenzaAbbonamento are optional and may be left blank.
					if (String.IsNullOrWhiteSpace(tessera.Text) || String.IsNullOrWhiteSpace(nome.Text) || String.IsNullOrWhiteSpace(cognome.Text) || String.IsNullOrWhiteSpace(password.Text) || String.IsNullOrWhiteSpace(codiceFiscale.Text) || String.IsNullOrWhiteSpace(dataNascita.Text))
					{
						await UserDialogs.Instance.AlertAsync("I campi Nome, Cognome, Tessera, Codice Fiscale, Data di nascita e Password sono obbligatori", "Errore");
						return;
					}

					con.Open();
					MySqlCommand cmd = new MySqlCommand("SELECT Immagine FROM Immagini WHERE Nome=@Nome", con);
					cmd.Parameters.AddWithValue("Nome", "ImmagineProfiloPredefinita");
					using (MySqlDataReader reader = cmd.ExecuteReader())
					{
						// If several rows share the name, the last one read is kept.
						while (reader.Read())
						{
							this.immaginePredefinita = (Byte[])reader[0];
						}
					}

					// A blank expiry field means the subscription expires today.
					DateTime scadenza = DateTime.Today;
					if (!String.IsNullOrWhiteSpace(scadenzaAbbonamento.Text))
					{
						scadenza = DateTime.Parse(scadenzaAbbonamento.Text);
					}

					MySqlCommand query = new MySqlCommand("INSERT INTO Tesserati(NumeroTessera,Cognome,Nome,Email,DataNascita,CodiceFiscale,Telefono,Password,ImmagineProfilo,ScadenzaAbbonamento) VALUES (@numeroTessera,@cognome,@nome,@email,@dataNascita,@codiceFiscale,@telefono,@password,@immagineProfilo,@scadenzaAbbonamento)", con);
					// A value such as "12a" throws FormatException, and one above 2147483647
					// throws OverflowException; the first catch handles both.
					query.Parameters.AddWithValue("@numeroTessera", Int32.Parse(tessera.Text));
					query.Parameters.AddWithValue("@cognome", cognome.Text);
					query.Parameters.AddWithValue("@nome", nome.Text);
					query.Parameters.AddWithValue("@email", email.Text);
					query.Parameters.AddWithValue("@dataNascita", DateTime.Parse(dataNascita.Text));
					query.Parameters.AddWithValue("@codiceFiscale", codiceFiscale.Text.ToUpper());
					query.Parameters.AddWithValue("@telefono", telefono.Text);
					query.Parameters.AddWithValue("@password", Password.Cifra(password.Text));
					query.Parameters.AddWithValue("@immagineProfilo", immaginePredefinita);
					query.Parameters.AddWithValue("@scadenzaAbbonamento", scadenza);
					query.ExecuteNonQuery();

					SvuotaCampi();
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				// If the card number parses, the error must have come from one of the two dates.
				// For example, tessera "123" with dataNascita "abc" shows the date message.
				if (Int32.TryParse(tessera.Text, out _))
					await UserDialogs.Instance.AlertAsync("Data di nascita o scadenza abbonamento non valida", "Errore");
				else
					await UserDialogs.Instance.AlertAsync("Il numero di tessera deve essere composto da soli numeri", "Errore");
			}
			catch (MySqlException ex)
			{
				if (ex.Number == (int)MySqlErrorCode.DuplicateKeyEntry)
				{
					await UserDialogs.Instance.AlertAsync("Numero di tessera già registrato", "Errore");
				}
				else
				{
					await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
				}
			}
			finally
			{
				// Also runs when validation returned before Open was called.
				con.Close();
				registra.IsEnabled = true;
			}
		}

		private void SvuotaCampi()
		{
			nome.Text = "";
			cognome.Text = "";
			email.Text = "";
			tessera.Text = "";
			codiceFiscale.Text = "";
			telefono.Text = "";
			password.Text = "";
			dataNascita.Text = "";
			scadenzaAbbonamento.Text = "";

		}
	}
}
