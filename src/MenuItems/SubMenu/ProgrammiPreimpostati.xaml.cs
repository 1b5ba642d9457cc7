/*
 * Lets the user pick a preset workout program through three chained pickers: sex, then goal, then
 * sessions per week. Each choice resets the pickers after it and fills the next one from fixed
 * string lists. The button checks that all three pickers have a selection. It then loads the
 * matching preset cards and opens a card page, passing along the ModificaProgramma received in the
 * constructor.
 */
using Acr.UserDialogs;
using ZenbeRo.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeRo.MenuItems.SubMenu
{
    class Prenotazione
    {
        public int Checked { get; set; }
        public int NumeroTessera { get; internal set; }
        public string Nome { get; internal set; }
        public string NomeCompleto { get; internal set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgrammiPreimpostati : ContentPage
    {
        List<Scheda> schede;
        ModificaProgramma modificaProgramma;
        /// <summary>
        /// Goal options per sex; the second list has no "5x5", so that goal can only be reached
        /// through index 0 of Sesso.
        /// </summary>
        readonly List<string> obiettiviM = new List<string> { "Massa", "Definizione", "5x5", "7x10" };
        readonly List<string> obiettiviF = new List<string> { "Massa", "Definizione", "7x10" };

        /// <summary>
        /// Session counts are strings because the selected item is passed as text to
        /// Scheda.LoadSchedaPreimpostata.
        /// </summary>
        readonly List<string> giorniMassaM = new List<string> { "2", "3", "4", "5" };
        readonly List<string> giorniDefinizioneM = new List<string> { "3", "4" };
        readonly List<string> giorni5x5M = new List<string> { "3", "4" };
        readonly List<string> giorni7x10M = new List<string> { "4", "5" };

        readonly List<string> giorniMassaF = new List<string> { "1", "2", "3", "4", "5" };
        readonly List<string> giorniDefinizioneF = new List<string> { "1", "2", "3", "4", "5" };
        readonly List<string> giorni7x10F = new List<string> { "3", "4", "5" };

        /// <summary>
        /// The ModificaProgramma reference is only stored here and forwarded to the card page when
        /// the button is pressed.
        /// </summary>
        public ProgrammiPreimpostati(ModificaProgramma modificaProgramma)
        {
            this.modificaProgramma = modificaProgramma;
            InitializeComponent();
        }

        private void Sesso_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only index 0 gets the first goal list; every other index, including -1, gets the
            // second.
            if (Sesso.SelectedIndex == 0)
            {
                Obiettivo.ItemsSource = obiettiviM;
            }
            else
            {
                Obiettivo.ItemsSource = obiettiviF;
            }
            // Resetting the goal avoids keeping an index that points into the previously shown
            // list.
            Obiettivo.SelectedIndex = -1;
            Obiettivo.IsEnabled = true;
            NumeroSedute.SelectedIndex = -1;
            // Disabling comes after the goal reset, because resetting Obiettivo can run its
            // handler, which enables NumeroSedute.
            NumeroSedute.IsEnabled = false;
        }

        private void Obiettivo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // NumeroSedute is enabled even when no goal is selected; its list then stays as it
            // was.
            NumeroSedute.SelectedIndex = -1;
            if (Obiettivo.SelectedIndex != -1)
            {
                PopolaNumeroSedute((string)Obiettivo.SelectedItem);
            }
            NumeroSedute.IsEnabled = true;
        }

        /// <summary>
        /// Chooses the session list from sex and goal, for example the second sex with "7x10" gives
        /// "3", "4", "5". A goal that matches no case leaves ItemsSource unchanged.
        /// </summary>
        private void PopolaNumeroSedute(string selectedItem)
        {
            if (Sesso.SelectedIndex == 0)
            {
                switch (selectedItem)
                {
                    case "Massa":
                        NumeroSedute.ItemsSource = giorniMassaM;
                        break;
                    case "Definizione":
                        NumeroSedute.ItemsSource = giorniDefinizioneM;
                        break;
                    case "5x5":
                        NumeroSedute.ItemsSource = giorni5x5M;
                        break;
                    case "7x10":
                        NumeroSedute.ItemsSource = giorni7x10M;
                        break;
                }
            }
            else
            {
                switch (selectedItem)
                {
                    case "Massa":
                        NumeroSedute.ItemsSource = giorniMassaF;
                        break;
                    case "Definizione":
                        NumeroSedute.ItemsSource = giorniDefinizioneF;
                        break;
                    case "7x10":
                        NumeroSedute.ItemsSource = giorni7x10F;
                        break;
                }
            }
        }

        private async void Button_Clicked(object sender, System.EventArgs e)
        {
            // A missing selection in any picker only shows an alert and does not navigate.
            if (Sesso.SelectedIndex == -1 || Obiettivo.SelectedIndex == -1 || NumeroSedute.SelectedIndex == -1)
            {
                await UserDialogs.Instance.AlertAsync("Selezionare tutti i campi", "Errore");
            }
            else
            {
                schede = Scheda.LoadSchedaPreimpostata((string)Sesso.SelectedItem, (string)Obiettivo.SelectedItem, (string)NumeroSedute.SelectedItem);
                await Navigation.PushAsync(new CardViewSchedePredefinite(schede, modificaProgramma));
            }
        }
    }
}
