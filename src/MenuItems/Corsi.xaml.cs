/*
 * Code-behind for a compiled-XAML Xamarin.Forms page; it only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Corsi : ContentPage
    {
        public Corsi()
        {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
