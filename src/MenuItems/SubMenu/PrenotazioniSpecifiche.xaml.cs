/*
 * A page that lists the bookings for one time slot on today or tomorrow from a MySQL table,
 * filters them by name and writes check-in changes and cancellations back to the same table. Each
 * time the page appears, the list is cleared and reloaded by Ricerca. The search bar filters that
 * in-memory collection, while the checkbox and cancel handlers run their own single-statement
 * commands. All three database paths open a fresh connection and pick the table the same way.
 */
using Acr.UserDialogs;
using ZenbeRo.MenuItems.Views;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems.SubMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrenotazioniSpecifiche : ContentPage
	{
		/// <summary>
		/// Picks the table: a date whose day of year matches today's uses PrenotazioniOggi, and any
		/// other date uses PrenotazioniDomani.
		/// </summary>
		private DateTime data;
		/// <summary>
		/// Its first five characters name the slot column queried by Ricerca, so it must be at
		/// least five characters long.
		/// </summary>
		private string orario;
		private ObservableCollection<Prenotazione> prenotati = new ObservableCollection<Prenotazione>();

		public PrenotazioniSpecifiche(DateTime data, string orario)
		{
			this.data = data;
			this.orario = orario;
			Title = orario;
			InitializeComponent();
		}

		public async void Ricerca()
		{
			var con = new MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (con.State == System.Data.ConnectionState.Closed)
				{
					con.Open();
					var tabella = data.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
					// Only rows with a value in this slot's column are selected, so each row is a
					// booking for this slot.
					MySqlCommand comm = new MySqlCommand("SELECT * FROM " + tabella + " WHERE `" + orario.Substring(0, 5).Replace("`", "``") + "` IS NOT NULL", con);
					using (MySqlDataReader reader = comm.ExecuteReader())
					{
						while (reader.Read())
						{
							Prenotazione p = new Prenotazione();
							// Columns are read by position (0 card number, 11 check state, 12
							// name), so the table's column order must match these indexes.
							p.NumeroTessera = (int)reader[0];
							p.Checked = (int)reader[11];
							p.Nome = (string)reader[12];
							// Lower-case name without spaces for prefix search, e.g. "Anna Maria"
							// becomes "annamaria".
							p.NomeCompleto = p.Nome.ToLower().Replace(" ", string.Empty);
							prenotati.Add(p);
						}
					}
				}
			}
			catch (MySqlException e)
			{
				await UserDialogs.Instance.AlertAsync(e.Message, "Errore");
			}
			finally
			{
				con.Close();
				// Runs even after an error, so the list shows whatever rows were read.
				listView.ItemsSource = prenotati;
			}
		}

		private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			listView.BeginRefresh();
			if (string.IsNullOrWhiteSpace(e.NewTextValue))
				listView.ItemsSource = prenotati;
			else
			{
				var ricerca = e.NewTextValue.ToLower().Replace(" ", string.Empty);
				// The query is normalised like NomeCompleto, so "anna m" becomes "annam" and
				// matches "annamaria".
				listView.ItemsSource = prenotati.Where(i => i.NomeCompleto.StartsWith(ricerca));
			}
			listView.EndRefresh();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Clearing first stops rows from being duplicated when the page reappears, for example
			// after returning from PrenotaProva.
			prenotati.Clear();
			Ricerca();
		}

		void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			var box = (CheckBox)sender;
			// Skips events raised before the binding has set the card number, and those raised when
			// the search replaces the list and the old rows lose their booking.
			if (box.ClassId != null && box.BindingContext != null)
			{
				AggiornaCheckDB(box.ClassId, box.IsChecked);
			}
		}

		private async void AggiornaCheckDB(string classId, bool isChecked)
		{
			int statoCheck = isChecked ? 1 : 0;
			// ClassId must hold the card number as digits, since int.Parse fails on anything else.
			int numeroTessera = int.Parse(classId);
			var con = new MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (con.State == System.Data.ConnectionState.Closed)
				{
					con.Open();
					var tabella = data.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
					// Every row with this card number in the day's table gets the new check state.
					MySqlCommand comm = new MySqlCommand("UPDATE " + tabella + " SET  Checked=@nuovoStato WHERE NumeroTessera=@numeroTessera", con);
					comm.Parameters.AddWithValue("@nuovoStato", statoCheck);
					comm.Parameters.AddWithValue("@numeroTessera", numeroTessera);
					comm.ExecuteNonQuery();
				}
			}
			catch (MySqlException e)
			{
				await UserDialogs.Instance.AlertAsync("Error " + e.Number + ". " + e.Message, "Errore");
			}
			finally
			{ con.Close(); }

		}

		private async void AggiungiProva(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new PrenotaProva(new Tesserato(), data, orario));
		}

		private async void Disdici(object sender, EventArgs e)
		{
			if (listView.SelectedItem == null)
				await UserDialogs.Instance.AlertAsync("Selezionare prima un elemento", "Errore");
			else
			{
				var prenotazione = (Prenotazione)listView.SelectedItem;
				var con = new MySqlConnection(App.GetDatabaseParams());
				try
				{
					if (con.State == System.Data.ConnectionState.Closed)
					{
						con.Open();
						var tabella = data.DayOfYear == DateTime.Today.DayOfYear ? "PrenotazioniOggi" : "PrenotazioniDomani";
						MySqlCommand comm = new MySqlCommand("DELETE FROM " + tabella + " WHERE NumeroTessera=@numeroTessera", con);
						comm.Parameters.AddWithValue("@numeroTessera", prenotazione.NumeroTessera);
						comm.ExecuteNonQuery();
						// The row is removed locally only after the delete has run without a
						// MySqlException.
						prenotati.Remove(prenotazione);
					}
				}
				catch (MySqlException ex)
				{
					await UserDialogs.Instance.AlertAsync(ex.Message, "Errore");
				}
				finally
				{
					con.Close();
					listView.SelectedItem = null;
				}
			}
		}
	}
}
