/*
 * Shows a promotion image stored in the database. The constructor starts CaricaPromozione, which
 * reads the Immagine column of the Promozioni row named "Promozione" into the immagine field and
 * sets ImmaginePromozione from it. Database errors are shown in an alert, and the connection is
 * closed in either case.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Promozioni : ContentPage
	{
		byte[] immagine;

		public Promozioni()
		{
			InitializeComponent();

			CaricaPromozione();

		}

		private async void CaricaPromozione()
		{
			// Creo una connessione al databse                                   
			MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(App.GetDatabaseParams());
			try
			{
				if (con.State == System.Data.ConnectionState.Closed)
				{
					con.Open();
					MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("SELECT Immagine FROM Promozioni WHERE Nome=@Nome", con);
					cmd.Parameters.AddWithValue("Nome", "Promozione");
					using (MySql.Data.MySqlClient.MySqlDataReader reader = cmd.ExecuteReader())
					{
						// If several rows share the name, each one overwrites immagine, so the
						// image from the last row read is the one shown.
						while (reader.Read())
						{
							immagine = (byte[])reader[0];
						}
					}
					// If no row matches, the image stays null and none is shown.
					if (immagine != null)
						ImmaginePromozione.Source = ImageSource.FromStream(() => { return new MemoryStream(immagine); });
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
	}
}
