/*
 * Signs a member in by card number and password against the Tesserati table, and keeps the
 * remember-me card number and key in Settings. Button_Clicked checks the fields, updates Settings,
 * then calls the static Login and reads the State it leaves behind. "Accesso completato" switches
 * MainPage to a MenuPage built from the static tesserato. Any other non-empty State is a MySQL
 * error message. An empty State means no row matched or the password did not. Because the page and
 * Login share these static fields, State is only meaningful right after Login returns.
 */
using MySql.Data.MySqlClient;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeRo.MenuItems.Views;
using Acr.UserDialogs;
using ZenbeRo.MenuItems.SubMenu;

namespace ZenbeRo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// Replaced only when Login finds a matching row; the constructor resets it to an empty
		/// Tesserato.
		/// </summary>
		public static Tesserato tesserato;
		public static String State;
		public LoginPage ()
		{
			tesserato = new Tesserato();
			State = "";
			InitializeComponent ();
            username.Text = Settings.TesseraSalvata;
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(password.Text))
			{
				await UserDialogs.Instance.AlertAsync("Inserire tuti i campi", "Errore", "OK");
				return;
			}
			if (Ricordami.IsToggled)
			{
				Settings.TesseraSalvata = username.Text.Trim();
			}
			else
			{
				Settings.TesseraSalvata = String.Empty;
				Settings.ChiaveSalvata = String.Empty;
			}
			// Login runs synchronously, so State and tesserato are already set when the next line
			// reads them.
			Login(username.Text.Trim(), password.Text.Trim());
			if (State == "Accesso completato")
			{
				// Ricordami keeps the password's key, never the password (see Password)
				if (Ricordami.IsToggled)
					Settings.ChiaveSalvata = Password.Chiave(password.Text.Trim(), tesserato.Password);
				Application.Current.MainPage = new MenuPage(tesserato);
				return;
			}
			if (State != "")
			{
				// a database error, not a wrong password: what Ricordami saved stays
				await UserDialogs.Instance.AlertAsync(State, "Errore", "OK");
				return;
			}
            // Empty State means wrong credentials, so remember-me is switched off and both saved
            // values are wiped.
            Ricordami.IsToggled = false;
            Settings.TesseraSalvata = String.Empty;
            Settings.ChiaveSalvata = String.Empty;
            await UserDialogs.Instance.AlertAsync("I dati non sono corretti. Riprovare", "Errore", "OK");
			return;
		}
		/// <summary>
		/// Only the listed role names are recognised; any other name, including an unknown one,
		/// falls back to AccountType.tesserato.
		/// </summary>
		private AccountType GetAccountType(string username)
		{
			switch (username)
			{
				case "creator":
					return AccountType.creator;
				case "superadmin":
					return AccountType.superadmin;
				case "admin":
					return AccountType.admin;
				case "receptionist":
					return AccountType.receptionist;
				case "istruttore":
					return AccountType.istruttore;
				case "tesserato":
					return AccountType.tesserato;
				default:
					return AccountType.tesserato;
			}
		}

		private async void RecuperaPassword(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new RecuperoPassword());
		}

		// password is the one typed, or with chiave the key that Ricordami kept
		public static void Login(string username, string password, bool chiave = false)
		{
			// Reset first so a State left by an earlier call is never mistaken for this one's
			// result.
			State = "";
			MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (conn.State == System.Data.ConnectionState.Closed)  // Se non è aperta connessione, apre connessione...
				{
					conn.Open();
					// NumeroTessera, Cognome, Nome, Email, Password, DataNascita, CodiceFiscale, Telefono
					string query = "SELECT * FROM Tesserati WHERE NumeroTessera=@username";
					MySqlCommand command = new MySqlCommand(query, conn);
					command.Parameters.AddWithValue("@username", username);
					using (MySqlDataReader rdr = command.ExecuteReader())
					{
						while (rdr.Read())
						{
							// Leaving the loop here keeps State empty, which the caller reports as
							// incorrect data.
							if (!Password.Corrisponde(password, (string)rdr["Password"], chiave))
								break;
							Tesserato tesserato = new Tesserato();
							tesserato.NumeroTessera = (int)rdr["NumeroTessera"];
							tesserato.Cognome = (string)rdr["Cognome"];
							tesserato.Nome = (string)rdr["Nome"];
							// The ordinals 3, 7, 9 and 10 rely on the table's column order under
							// SELECT * (Email, Telefono, Istruttore, ImmagineProfilo).
							if (!rdr.IsDBNull(3))
							{
								tesserato.Email = (string)rdr["Email"];
							}
							else
							{
								tesserato.Email = "";
							}
							tesserato.Password = (string)rdr["Password"];
							tesserato.DataNascita = (DateTime)rdr["DataNascita"];
							tesserato.CodiceFiscale = (string) rdr["CodiceFiscale"];
							if (!rdr.IsDBNull(7))
							{
								tesserato.Telefono = (string)rdr["Telefono"];
							}
							else
							{
								tesserato.Telefono = "";
							}
							// The parse ignores case. A Ruolo that names no AccountType member
							// throws an ArgumentException, which the MySqlException handler does
							// not catch.
							tesserato.Ruolo = (AccountType) Enum.Parse(typeof(AccountType), (string)rdr["Ruolo"], true);
							if(!rdr.IsDBNull(9))
							{
								tesserato.Istruttore = (string)rdr["Istruttore"];
							}
							else
							{
								tesserato.Istruttore = "";
							}
							if (!rdr.IsDBNull(10))
							{
								tesserato.ImmagineProfilo = (byte[])rdr["ImmagineProfilo"];
							}
							else
							{
								tesserato.ImmagineProfilo = null;
							}
                            tesserato.RichiestaCambioIstruttore = (bool)rdr["RichiestaCambioIstruttore"];
                            tesserato.ScadenzaAbbonamento = (DateTime)rdr["ScadenzaAbbonamento"];

                            LoginPage.tesserato = tesserato;
							State = "Accesso completato";
						}
					}
				}
			}
			catch (MySqlException e)
			{
				// The driver's message becomes State, so the caller shows it and leaves the
				// remember-me values untouched.
				State = e.Message;
			}
			finally
			{
				// Runs on success and on a caught error alike, so the connection opened above is
				// always closed.
				conn.Close();
			}
			return;
		}
	}
}
