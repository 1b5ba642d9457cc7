/*
 * Lets the user add an exercise to the Esercizi table. The constructor fills the muscle-group
 * picker and preselects its first entry. The Carica handler checks the name, then inserts a row
 * with the name and the selected group, and clears the name field on success. MySQL errors are
 * shown in an alert, and the connection is closed in the finally block.
 */
using System;
using ZenbeRo.Models;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZenbeRo.MenuItems.SubMenu
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuovoEsercizio : ContentPage
    {
        public NuovoEsercizio()
        {
            InitializeComponent();
            Gruppi.ItemsSource = new GruppoMuscolare().GruppiMuscolari;
            Gruppi.SelectedIndex = 0;
        }

        private async void Carica(object sender, EventArgs e)
        {
            // A blank or whitespace-only name stops the insert. The field is reset to empty so
            // leftover spaces do not remain.
            if (string.IsNullOrWhiteSpace(Nome.Text))
            {
                await UserDialogs.Instance.AlertAsync("Il nome non può essere vuoto", "Errore");
                Nome.Text = "";
                return;
            }

            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand creaEsercizioCommand = new MySqlCommand("INSERT INTO `Esercizi` (`Nome`,`GruppoMuscolare`) VALUES (@nome,@gruppo)", con);
                    creaEsercizioCommand.Parameters.AddWithValue("@nome", Nome.Text);
                    // The group is stored as the string form of the picker's selected item.
                    creaEsercizioCommand.Parameters.AddWithValue("@gruppo", Gruppi.SelectedItem.ToString());
                    creaEsercizioCommand.ExecuteNonQuery();
                    Nome.Text = "";
                }
            }catch(MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Errore");

            }
            finally
            {
                con.Close();
            }
        }
    }
}
