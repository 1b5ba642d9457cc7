/*
 * Loads one stored image, picked by a fixed name from the Immagini table, and shows it in the
 * page's ImmagineNorme control. The constructor starts the load. If no row matches, the image
 * source is left unset. A MySqlException is shown in an alert.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MySql.Data.MySqlClient;
using System.Data;
using Acr.UserDialogs;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms.Internals;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NormeIgienicoSanitarie : ContentPage
    {
        /// <summary>
        /// Holds the bytes of the last row read. It stays null when no row matches, and then the
        /// image source is never set.
        /// </summary>
        byte[] immagine;
        public NormeIgienicoSanitarie()
        {
            InitializeComponent();
            // The call is not awaited, but the open, the query and the read are synchronous. Only
            // the error alert's await can finish after the constructor returns.
            CaricaNorme();
        }

        async void CaricaNorme()
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                    MySqlCommand query = new MySqlCommand("SELECT Immagine FROM Immagini WHERE Nome=@Nome", con);
                    query.Parameters.AddWithValue("Nome", "NormeIgieniche");
                    using (MySqlDataReader reader = query.ExecuteReader())
                    {
                        // If several rows share the name, each one overwrites the last, so the
                        // last row read is the one shown.
                        while (reader.Read())
                        {
                            immagine = (byte[])reader[0];
                        }
                    }

                    // The lambda makes a new MemoryStream over the same array each time the image
                    // source asks for a stream.
                    if (immagine != null)
                        ImmagineNorme.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(immagine));
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                // This runs after a failed Open too, and after the alert in the catch has been
                // dismissed.
                con.Close();
            }
        }
    }
}
