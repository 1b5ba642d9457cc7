/*
 * Shows preset training schedules as swipeable cards, with a label for the visible card's goal and
 * level and a button that passes the chosen schedule back to the ModificaProgramma page that
 * opened this one. Cards are added in reverse order, so a card's position and its list index are
 * mirrored.
 */
using ZenbeRo.MenuItems.Views;
using ZenbeRo.Models;
using Syncfusion.XForms.Cards;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardViewSchedePredefinite : ContentPage
    {
        List<Scheda> schede;
        ModificaProgramma padre;
        public CardViewSchedePredefinite(List<Scheda> schede, ModificaProgramma modificaProgramma)
        {
            padre = modificaProgramma;
            this.schede = schede;
            InitializeComponent();

            // Adding from the last element down puts schede[0] last; with 3 schedules, cards 0, 1,
            // 2 hold schede[2], [1], [0].
            for (int i = schede.Count - 1; i >= 0; i--)
            {
                CardLayout.Children.Add(new SfCardView()
                {
                    Padding = 5,
                    Content = new SchedaPersonale(schede[i]).GetViewStorico()
                    
                });
            }
            // Needs at least one schedule, or schede[0] throws.
            LabelLivello.Text = schede[0].Obiettivo + " " + schede[0].Livello;
        }

        private void CardLayout_VisibleCardIndexChanged(object sender, VisibleCardIndexChangedEventArgs e)
        {
            // Undoes the reversed order: with 3 schedules, VisibleCardIndex 0 gives index 2. Index
            // equals Count only when VisibleCardIndex is -1; the label is then cleared and the
            // button hidden.
            int index = (schede.Count - 1) - CardLayout.VisibleCardIndex;
            if (index == schede.Count)
            {
                LabelLivello.Text = "";
                Seleziona.IsVisible = false;
                return;
            }
            else
            {
                LabelLivello.Text = schede[index].Obiettivo + " " + schede[index].Livello;
                Seleziona.IsVisible = true;
            }

        }

        private async void Seleziona_Clicked(object sender, EventArgs e)
        {
            int index = schede.Count - 1 - CardLayout.VisibleCardIndex;
            padre.ModificaProgrammaEsistente(schede[index]);
            // Removing the page below this one before popping takes the user back two pages in one
            // step.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }
    }
}
