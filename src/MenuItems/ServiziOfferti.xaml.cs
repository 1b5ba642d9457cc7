/*
 * Shows the services stored in the Servizi table, with a layout chosen by role: admins and
 * superadmins get a tappable list plus an add action, everyone else a plain list. Both list views
 * bind to the same lista collection, so adding or removing items updates whichever view is active.
 * Each time the page appears, lista is emptied and refilled from the database. Add and edit pass
 * lista to CaricaNuovoServizio. Database errors are shown in an alert.
 */
using ZenbeRo.Models;
using ZenbeRo.MenuItems.Views;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using ZenbeRo.MenuItems.SubMenu;
using MySql.Data.MySqlClient;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiziOfferti : ContentPage
    {
        /// <summary>
        /// Handed to CaricaNuovoServizio and bound as ItemsSource, so it is changed in place rather
        /// than replaced.
        /// </summary>
        public ObservableCollection<Servizio> lista = new ObservableCollection<Servizio>();

        public ServiziOfferti()
        {
            InitializeComponent();
            // Only superadmin and admin get the toolbar action and the admin view; every other
            // role falls to the user view.
            if (MenuPage.mioAccount.Ruolo == AccountType.superadmin || MenuPage.mioAccount.Ruolo == AccountType.admin)
            {
                var toolbarItem = new ToolbarItem

                {
                    Text = "Aggiungi Servizio",
                    Order = ToolbarItemOrder.Secondary
                };
                toolbarItem.Clicked += Item_Clicked;
                this.ToolbarItems.Add(toolbarItem);

                viewAdmin.IsEnabled = true;
                viewAdmin.IsVisible = true;
                listViewAdmin.ItemsSource = lista;
            }
            else
            {
                viewUser.IsEnabled = true;
                viewUser.IsVisible = true;
                listViewUser.ItemsSource = lista;
            }

        }

        private async void GetServizi()
        {
            
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    using (MySqlDataReader reader = new MySqlCommand("SELECT * FROM Servizi", con).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position, so column 0 becomes Titolo and column
                            // 1 Descrizione; each must hold a string or the cast throws.
                            lista.Add(new Servizio() { Titolo = (string)reader[0], Descrizione = (string)reader[1] });
                        }
                    }
                    
                }
            }
                
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                // Closes the connection whether the query succeeded or raised an error.
                con.Close();
            }
        }

        async void Item_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CaricaNuovoServizio(lista));
        }

        async void elimina_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            // The Servizio carried in CommandParameter is both named in the prompt and deleted;
            // choosing Annulla leaves everything unchanged.
            if (await UserDialogs.Instance.ConfirmAsync("Eliminare " +((Servizio)mi.CommandParameter).Titolo + "?", "Elimina servizio", "Ok", "Annulla"))
            {
                 EliminaServizio((Servizio)mi.CommandParameter);
            }
            
        }

        private async void EliminaServizio(Servizio servizio)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    // Rows are matched by comparing Nome with the service's Titolo, so every row
                    // with that name is removed.
                    MySqlCommand cmd = new MySqlCommand("DELETE FROM Servizi WHERE Nome=@nome", con);
                    cmd.Parameters.AddWithValue("@nome", servizio.Titolo);
                    cmd.ExecuteNonQuery();

                    // Reached only after the DELETE returns without error, so a failed delete
                    // leaves the item in the list.
                    lista.Remove(servizio);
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

        async void modifica_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            await Navigation.PushAsync(new CaricaNuovoServizio(lista, (Servizio)mi.CommandParameter));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing first stops each return to the page, for example after CaricaNuovoServizio
            // closes, from adding a second copy of every service.
            lista.Clear();
            GetServizi();

        }

        private async void listViewAdmin_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Servizio s = (Servizio)e.Item;

            await UserDialogs.Instance.AlertAsync(s.Descrizione, s.Titolo);
        }
    }
}
