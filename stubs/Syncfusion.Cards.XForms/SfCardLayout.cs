// Stand-in for Syncfusion's SfCardLayout and SfCardView (assembly Syncfusion.Cards.XForms), which
// no registry here serves: only the members that ZenbeRo uses, built from standard Xamarin.Forms
// views. The card on top is the last one added; "Scorri" swipes it away and shows the one below,
// down to VisibleCardIndex -1, raising VisibleCardIndexChanged.
using System;
using System.Collections.ObjectModel;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.Cards
{
    public class VisibleCardIndexChangedEventArgs : EventArgs
    {
    }

    public class SfCardView : ContentView
    {
        public SfCardView()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }
    }

    public class SfCardLayout : ContentView
    {
        readonly ContentView carta = new ContentView();
        readonly Button scorri = new Button { Text = "Scorri" };

        public event EventHandler<VisibleCardIndexChangedEventArgs> VisibleCardIndexChanged;

        public SfCardLayout()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            Children.CollectionChanged += (s, e) => Mostra(Children.Count - 1);
            scorri.Clicked += (s, e) =>
            {
                Mostra(VisibleCardIndex - 1);
                VisibleCardIndexChanged?.Invoke(this, new VisibleCardIndexChangedEventArgs());
            };
            Mostra(-1);
            Content = new StackLayout { Children = { carta, scorri } };
        }

        public ObservableCollection<View> Children { get; } = new ObservableCollection<View>();

        public SwipeDirection SwipeDirection { get; set; }

        public int VisibleCardIndex { get; private set; }

        void Mostra(int indice)
        {
            VisibleCardIndex = indice;
            carta.Content = indice >= 0 ? Children[indice] : null;
            scorri.IsVisible = indice >= 0;
        }
    }
}
