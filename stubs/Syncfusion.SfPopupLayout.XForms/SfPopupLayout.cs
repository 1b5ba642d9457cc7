// Stand-in for Syncfusion's SfPopupLayout and PopupView (assembly Syncfusion.SfPopupLayout.XForms),
// which no registry here serves: only the members that ZenbeRo uses, built from standard
// Xamarin.Forms views. Show() puts the content of PopupView.ContentTemplate over the page, which
// stays covered until "Chiudi" closes the popup.
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : Element
    {
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public class SfPopupLayout : StackLayout
    {
        readonly ContentView pagina = new ContentView();
        readonly ContentView finestra = new ContentView();
        readonly StackLayout popup;

        public SfPopupLayout()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            var chiudi = new Button { Text = "Chiudi" };
            chiudi.Clicked += (s, e) => Mostra(false);
            popup = new StackLayout { Children = { finestra, chiudi } };
            Children.Add(pagina);
            Children.Add(popup);
            Mostra(false);
        }

        public View Content
        {
            get => pagina.Content;
            set => pagina.Content = value;
        }

        public PopupView PopupView { get; set; }

        public void Show()
        {
            finestra.Content = PopupView?.ContentTemplate?.CreateContent() as View;
            Mostra(true);
        }

        void Mostra(bool aperto)
        {
            popup.IsVisible = aperto;
            pagina.IsVisible = !aperto;
        }
    }
}
