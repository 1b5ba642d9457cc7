/*
 * Shows a fixed list of social, website and phone contacts and opens the matching target when one
 * is tapped. The tap handler reads the selected item, dispatches on its display name, and then
 * clears the selection. Links open through the platform's URI handler. The phone entry dials only
 * if the device reports it can place calls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

using Plugin.Messaging;

namespace ZenbeRo.MenuItems
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Contatti : ContentPage
	{
	    public Contatti ()
		{
			// Each Nome here also serves as a case key in DirezionaEvento, so renaming an entry
			// without its case makes its tap do nothing.
			List<OggettoElenco> listaContatti = new List<OggettoElenco>
			{
			    new OggettoElenco{Icona="facebook.png", Nome="Facebook"},
                new OggettoElenco{Icona="instagram.png", Nome="Instagram"},
                new OggettoElenco{Icona="youtube.png", Nome="YouTube"},
			    new OggettoElenco{Icona="logo_elite.png", Nome="www.palestra.example"},
			    new OggettoElenco{Icona="telephone.png", Nome="0123/4567890"}
			};

		    InitializeComponent();

            listView.ItemsSource = listaContatti;
        }

        [System.Obsolete]
        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listview = (ListView)sender;
            DirezionaEvento((OggettoElenco) listview.SelectedItem);
            // Clearing the selection lets the same row be tapped again and handled a second time.
            listview.SelectedItem = null;
        }

        [System.Obsolete]
        private void DirezionaEvento(OggettoElenco oggetto)
        {
            // A name with no matching case falls through, and the tap has no effect.
            switch(oggetto.Nome)
            {
                case "Facebook":
                    Device.OpenUri(new System.Uri("https://www.facebook.com/examplegym/"));
                    break;

                case "Instagram":
                    Device.OpenUri(new System.Uri("https://www.instagram.com/examplegym/?hl=it"));
                    break;

                case "YouTube":
                    Device.OpenUri(new System.Uri("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID"));
                    break;

                case "www.palestra.example":
                    Device.OpenUri(new System.Uri("https://www.palestra.example/Sito/"));
                    break;

                case "0123/4567890":
                    var phoneCallTask = CrossMessaging.Current.PhoneDialer;

                    if (phoneCallTask.CanMakePhoneCall)
                    {
                        // The number dialled is a separate literal from the list label, so both
                        // must be kept in step.
                        phoneCallTask.MakePhoneCall("01234567890");
                    }
                    break;
            }
        }
    }
        
    /// <summary>
    /// Item shape for the contact list: an icon file name and the text shown, which is also the
    /// dispatch key.
    /// </summary>
    class OggettoElenco
    {
        public string Icona { get; set; }
        public string Nome { get; set; }
    }
}
