/*
 * Lets the instructor find their own trainees by a text prefix and open one to edit their training
 * programme. The allievi collection is bound to listView once, so the handlers refill or empty it
 * in place and the list follows. Pressing search runs Ricerca with the bar's text, clearing the
 * bar empties the list, and tapping a row pushes a ModificaProgramma page for that trainee.
 */
using ZenbeRo.MenuItems.SubMenu;
using ZenbeRo.MenuItems.Views;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgrammaAllenamento : ContentPage
	{
		/// <summary>
		/// Keep this same instance for the page's lifetime, because listView holds it as
		/// ItemsSource and a new collection would not be shown.
		/// </summary>
		private ObservableCollection<Tesserato> allievi = new ObservableCollection<Tesserato>();        
		public ProgrammaAllenamento()
		{
			InitializeComponent();
			listView.ItemsSource = allievi;
		}

		public async void Ricerca(string ricerca)
		{
			// Cleared first so results never mix with an earlier search, and a failed query leaves
			// the list empty.
			allievi.Clear();
			// Creo una connessione al databse                                   
			MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (con.State == System.Data.ConnectionState.Closed)
				{
					con.Open();
					MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("SELECT NumeroTessera,Cognome,Nome FROM Tesserati WHERE Istruttore=@id AND (Cognome LIKE @ricerca OR Nome LIKE @ricerca OR NumeroTessera LIKE @ricerca)", con);
					cmd.Parameters.AddWithValue("@id", MenuPage.mioAccount.NumeroTessera);
					// Prefix match, so "Ro" is sent as "Ro%" and matches surnames, names or card
					// numbers that start with Ro.
					cmd.Parameters.AddWithValue("@ricerca", ricerca + "%");
					using (MySql.Data.MySqlClient.MySqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							Tesserato tesserato = new Tesserato();
							tesserato.NumeroTessera = (int)reader[0];
							tesserato.Cognome = (string)reader[1];
							tesserato.Nome = (string)reader[2];
							allievi.Add(tesserato);
						}
					}
				}
			}
			catch (MySql.Data.MySqlClient.MySqlException ex)
			{
				// Show error
				await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message,
				"Errore", null);
			}
			finally
			{
				// Close connection
				con.Close();
			}
		}

		private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// This only clears the list; typed text is not searched until the search button is
			// pressed.
			if (String.IsNullOrWhiteSpace(searchBar.Text))
			{
				allievi.Clear();
			}
		}

		private async void ModificaProgramma(object sender, ItemTappedEventArgs e)
		{
			Tesserato tesserato = (Tesserato)e.Item;
			await Navigation.PushAsync(new ModificaProgramma(tesserato));
		}

		private void searchBar_SearchButtonPressed(object sender, EventArgs e)
		{
			SearchBar searchBar = sender as SearchBar;
			Ricerca(searchBar.Text);
		}
	}
}
