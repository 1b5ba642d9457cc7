/*
 * Shows a picked file's bytes in a Syncfusion image editor. When the user saves, the editor's own
 * save is cancelled and the edited image stream goes to the profile's SalvaImmagine, after which
 * the page closes.
 */
using Plugin.FilePicker.Abstractions;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems.SubMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ModificaImmagineProfilo : ContentPage
	{
        public Profilo profilo;

        public ModificaImmagineProfilo (Profilo profilo, FileData file)
		{
            this.profilo = profilo;
            InitializeComponent ();

            // The bytes are captured once, so the stream factory can build a fresh MemoryStream
            // each time the image source asks for one.
            byte[] fileData = file.DataArray;
            Immagine.Source = ImageSource.FromStream(() => new MemoryStream(fileData));
        }

        void Immagine_ImageSaving(object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            // Cancelling stops the editor's default save; the stream is handed to the profile
            // instead.
            args.Cancel = true;
            profilo.SalvaImmagine(args.Stream);
            Navigation.PopAsync();
        }

        void Immagine_ImageSaved(object sender, Syncfusion.SfImageEditor.XForms.ImageSavedEventArgs args)
        {

        }
    }
}
