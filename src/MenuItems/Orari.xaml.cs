/*
 * Reads the picture stored under the fixed name "Calendario" in the Calendari table and shows it
 * in the page's image control when the page is built, reporting database errors in an alert.
 */
using MySql.Data.MySqlClient;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orari : ContentPage
    {
        /// <summary>
        /// Keeps the bytes in a field so the stream factory below can reach them whenever the image
        /// source asks.
        /// </summary>
        private byte[] immagine;
        public Orari()
        {
            InitializeComponent();
            // Not awaited, but its only await is in the error alert, so the query runs before the
            // constructor returns.
            CaricaCalendario();
        }
        private async void CaricaCalendario()
        {
            //Carica l'immagine memorizzata nella tabella Calendari 
            //nell'immagine visualizzata nella pagina
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT Immagine FROM Calendari WHERE Nome=@Nome", con);
                    cmd.Parameters.AddWithValue("Nome", "Calendario");
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // If several rows share the name, the last one read wins; with no rows
                            // the image stays null and no image is shown.
                            immagine = (byte[])dr[0];
                        }
                    }
                    if (immagine != null)
                        ImmagineCalendario.Source = ImageSource.FromStream(() =>
                        {
                            // A fresh stream per call, so each read of the source starts at
                            // position zero.
                            return new MemoryStream(immagine);
                        });
                }
            }
            catch (MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore", null);
            }
            finally
            {
                // Runs after success or a caught database error, so the connection is closed
                // either way.
                con.Close();
            }
        }
    }
}
