/*
 * Shows a list of notices loaded from a MySQL table and lets admin roles add and delete them. Each
 * time the page appears, the shared collection is emptied and refilled from the database. The list
 * view stays bound to that same collection, so additions and removals show up without rebinding,
 * and the add page is handed the collection itself. Deleting runs a parameterised DELETE matched
 * on the notice title, then drops the item from the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Acr.UserDialogs;

using MySql.Data.MySqlClient;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeRo.MenuItems.SubMenu;
using ZenbeRo.Models;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Avvisi : ContentPage
	{
		/// <summary>
		/// Bound once as the list view's source and never replaced, only cleared, appended to or
		/// trimmed, so the binding stays live.
		/// </summary>
		public ObservableCollection<Avviso> lista = new ObservableCollection<Avviso> ();

		public Avvisi ()
		{
			InitializeComponent ();

			// Only superadmin and admin get the add toolbar item, single selection and the visible
			// delete control; other roles get none of these changes.
			if (MenuPage.mioAccount.Ruolo == AccountType.superadmin || MenuPage.mioAccount.Ruolo == AccountType.admin)
			{
				ToolbarItem addButton = new ToolbarItem { Text = "Aggiungi Avviso", Order = ToolbarItemOrder.Secondary };
				addButton.Clicked += Item_Clicked;
				ToolbarItems.Add (addButton);

				listView.SelectionMode = ListViewSelectionMode.Single;
				elimina.IsVisible = true;
			}

			listView.ItemsSource = lista;
		}

		#region Database Tasks

		async void GetAvvisi ()
		{
			MySqlConnection con = new MySqlConnection (App.GetDatabaseParams ());

			try
			{
				if (con.State == ConnectionState.Closed)
				{
					con.Open ();

					/* Get All Avvisi from DB */
					MySqlCommand cmd;

					string query = "SELECT * FROM Avvisi";

					cmd = new MySqlCommand (query, con);
					using (MySqlDataReader reader = cmd.ExecuteReader ())
					{
						while (reader.Read ())
						{
							// Columns are read by position: column 0 becomes the title and column
							// 1 the description.
							lista.Add (new Avviso
							{
								Titolo = (string) reader[0],
								Descrizione = (string) reader[1]
							});
						}
					}
				}
			}
			catch (MySqlException ex)
			{
				// Only MySQL errors are caught and shown, with their error number; other
				// exceptions leave this handler.
				await UserDialogs.Instance.AlertAsync ("Error " + ex.Number + ". " + ex.Message, "Errore");
			}
			finally
			{
				con.Close ();
			}
		}

		async void Item_Clicked (object sender, EventArgs e)
		{
			await Navigation.PushAsync(new CaricaNuovoAvviso(lista));
		}

		async void elimina_Clicked (object sender, EventArgs e)
		{
			Avviso avviso = listView.SelectedItem as Avviso;
			if (avviso == null)
				await UserDialogs.Instance.AlertAsync (
					"Selezionare un elemento dalla lista",
					"Errore");
			else if (await UserDialogs.Instance.ConfirmAsync ("Eliminare " + avviso.Titolo + "?", "Elimina avviso", "Ok", "Annulla"))
				EliminaAvviso (avviso);
		}

		async void EliminaAvviso (Avviso avviso)
		{
			MySqlConnection con = new MySqlConnection (App.GetDatabaseParams ());

			try
			{
				if (con.State == ConnectionState.Closed)
				{
					con.Open ();

					MySqlCommand cmd;
					string query = "DELETE FROM Avvisi WHERE Nome=@nome";

					cmd = new MySqlCommand (query, con);
					// The row is matched on its title, so every row with the same title is deleted
					// together.
					cmd.Parameters.AddWithValue ("@nome", avviso.Titolo);
					cmd.ExecuteNonQuery ();

					// Reached only if the command did not throw, so a failed delete leaves the
					// visible list unchanged.
					lista.Remove (avviso);
				}
			}
			catch (MySqlException ex)
			{
				await UserDialogs.Instance.AlertAsync ("Error " + ex.Number + ". " + ex.Message, "Errore");
			}
			finally
			{
				con.Close ();
			}
		}


		#endregion

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// GetAvvisi only appends, so without this clear every return to the page would list
			// each notice again.
			lista.Clear ();
			GetAvvisi ();
		}
	}
}
