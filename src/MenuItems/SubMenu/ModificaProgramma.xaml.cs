/*
 * A page for building a member's training program: it shows the member's name, proposes the next
 * program number from their history, lets the user add day blocks and one every-day block, and
 * uploads the result as a Scheda. Each day lives in two parallel structures, the Giorni list and
 * GiorniView, where every day takes two children (header row, then day view), so their indices
 * must stay in step. A stored program can be reloaded, either the latest one from history or a
 * Scheda passed in, and the chosen goal sets a static default rest time.
 */
using ZenbeRo.Models;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeRo.MenuItems.Views;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModificaProgramma : CarouselPage
    {
        #region Attributi
        public Tesserato tesserato;
        /// <summary>
        /// Count of day blocks shown; kept equal to Giorni.Count and mirrored in the NumeroSedute
        /// label.
        /// </summary>
        private int NumSedute = 0;
        private StoricoProgrammi StoricoProgrammi;
        public string frequenza;
        private List<string> ListaObiettivi = new List<string> { "Massa", "Definizione", "Tonificazione", "Alta Intensità" };
        private List<Giorno> Giorni = new List<Giorno>(); 
        /// <summary>
        /// Exercises for every day; its view sits in TuttiIGiorniView, apart from the numbered
        /// days.
        /// </summary>
        private Giorno TuttiIGiorni;
        
        public static Color[] coloriGruppiMuscolari = new Color[]
        {
            Color.LightBlue,
            Color.PaleGreen,
            Color.LightGoldenrodYellow,
            Color.LavenderBlush
        };
        public static int indiceColoriGruppiMuscolari = 0;

        /// <summary>
        /// Default rest time as text; reset to "60" by each new page and changed by the goal
        /// picker.
        /// </summary>
        public static string RecuperoPredefinito { get; set; }

        #endregion Attributi

        #region Costruttore
        public ModificaProgramma(Tesserato t)
        {
            // InitializeComponent must run before the named controls below are used, since they
            // are created by it.
            RecuperoPredefinito = "60";
            InitializeComponent();
            tesserato = t;
            Nome.Text = t.Nome + " " + t.Cognome;
            StoricoProgrammi = new StoricoProgrammi(tesserato.NumeroTessera);
            // The next program number is the stored count plus one, e.g. 3 programs in history
            // gives 4.
            NumeroProgramma.Text = (StoricoProgrammi.numeroProgrammi+1).ToString();
            NumeroSedute.Text = "0";
            Obiettivo.ItemsSource = ListaObiettivi;
            AggiungiTuttiIGiorni();
            GeneraStoricoProgrammi();
        }
        #endregion Costruttore

        #region Metodi Privati
        /// <summary>
        /// Builds a Scheda from the form and uploads it; Upload returns "" on success, so any other
        /// text is shown as an error, except the duplicate message, which offers an overwrite
        /// through Update. Only a fresh upload closes the page; a successful overwrite keeps it
        /// open.
        /// </summary>
        private async void SalvaProgramma(object sender, EventArgs e)
        {
            if (Obiettivo.SelectedItem == null)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Selezionare un obiettivo", "Errore");
            }

            else
            {
                Scheda s = new Scheda();
                s.NumeroTessera = tesserato.NumeroTessera;
                s.NumeroProgramma = Int32.Parse(NumeroProgramma.Text);
                s.DataInizio = DataInizio.Date;
                s.DataFine =DataFine.Date;
                s.Obiettivo = Obiettivo.SelectedItem.ToString();
                s.NumeroSedute = Int32.Parse(NumeroSedute.Text);
                s.ParserEsercizi(Giorni);
                s.ParserEserciziTuttiIGiorni(TuttiIGiorni);
                s.Istruttore = MenuPage.mioAccount.NumeroTessera.ToString();
                string resultText = s.Upload();
                if (resultText == "")
                {
                    // Reloading the history keeps later program numbers counted from the saved
                    // state.
                    StoricoProgrammi = new StoricoProgrammi(tesserato.NumeroTessera);
                    await Navigation.PopAsync();
                }
                else if (resultText == "Programma duplicato nel database")
                {
                    if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Programma già presente nel database. Sovrascrivere?", "", "Ok", "Annulla"))
                    {
                        resultText = s.Update();
                        if (resultText == "")
                            StoricoProgrammi = new StoricoProgrammi(tesserato.NumeroTessera);
                        else
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(resultText, "Errore");

                    }
                }
                else await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(resultText, "Errore");
            }
        }

        /// <summary>
        /// Appends a day as a header row (label plus trash button) followed by its view; the
        /// button's ClassId is Giorni.Count before the add, i.e. the new day's zero-based index.
        /// With 2 days, the new button gets "2", its header lands at child 4 and its view at child
        /// 5.
        /// </summary>
        private void AggiungiGiorno(object sender, EventArgs e)
        {
            NumSedute++;
            Giorno g = new Giorno();
            StackLayout sk = new StackLayout();
            sk.Orientation = StackOrientation.Horizontal;
            Label l = new Label()
            {
                Text = "Giorno " + NumSedute.ToString(),
                FontAttributes = FontAttributes.Bold,
            };
            NumeroSedute.Text = NumSedute.ToString();
            ImageButton ib = new ImageButton()
            {
                Source = "trash.png",
            };
            ib.Clicked += RimuoviGiorno;
            ib.BackgroundColor = Color.Transparent;
            ib.ClassId = Giorni.Count.ToString();
            ib.WidthRequest = 40;
            sk.Children.Add(l);
            sk.Children.Add(ib);
            l.VerticalOptions = LayoutOptions.Center;
            ib.HorizontalOptions = LayoutOptions.End;
            GiorniView.Children.Add(sk);
            GiorniView.Children.Add(g.GetView());
            // NumSedute was just incremented, so Save is enabled here.
            if (NumSedute > 0) Salva.IsEnabled = true;
            Giorni.Add(g);
        }
        /// <summary>
        /// Same layout as the handler above, but returns the new Giorno so loaders can fill it with
        /// exercises.
        /// </summary>
        private Giorno AggiungiGiorno()
        {
            NumSedute++;
            Giorno g = new Giorno();
            StackLayout sk = new StackLayout();
            sk.Orientation = StackOrientation.Horizontal;
            Label l = new Label()
            {
                Text = "Giorno " + NumSedute.ToString(),
                FontAttributes = FontAttributes.Bold,
            };
            l.HorizontalOptions = LayoutOptions.Center;
            NumeroSedute.Text = NumSedute.ToString();
            ImageButton ib = new ImageButton()
            {
                Source = "trash.png",
            };
            ib.WidthRequest = 40;
            ib.Clicked += RimuoviGiorno;
            ib.BackgroundColor = Color.Transparent;
            ib.ClassId = Giorni.Count.ToString();
            sk.Children.Add(l);
            sk.Children.Add(ib);
            l.VerticalOptions = LayoutOptions.Center;
            ib.HorizontalOptions = LayoutOptions.End;
            GiorniView.Children.Add(sk);
            GiorniView.Children.Add(g.GetView());
            if (NumSedute > 0) Salva.IsEnabled = true;
            Giorni.Add(g);
            return g;
        }


        /// <summary>
        /// Removes the day whose index is held in the button's ClassId, then renumbers the rest.
        /// </summary>
        private void RimuoviGiorno(object sender, EventArgs e)
        {
             int index = Int32.Parse(((ImageButton)sender).ClassId);
            Giorni.RemoveAt(index);
            GiorniView.Children.RemoveAt(index * 2);
            // The first removal shifts the day view down into the header's slot, so the same index
            // is removed twice.
            GiorniView.Children.RemoveAt(index * 2);

            // Walks the header rows at even child positions, resetting each ClassId to the
            // zero-based index and each label to index plus one. Removing day 1 of three drops
            // children 2 and 3, and the old third header, now at child 2, gets ClassId "1" and
            // "Giorno 2".
            int i = 0;
            for (int j = 0; j < Giorni.Count*2; j+=2)
            {
                StackLayout StackPerGiorno = (StackLayout)GiorniView.Children[j];
                ((ImageButton)StackPerGiorno.Children[1]).ClassId = i.ToString();
                i++;
                ((Label)StackPerGiorno.Children[0]).Text = "Giorno " + i.ToString();
            }

            NumSedute--;
            NumeroSedute.Text = NumSedute.ToString();
        }

        /// <summary>
        /// Replaces TuttiIGiorni with a new Giorno and appends its header and view to
        /// TuttiIGiorniView.
        /// </summary>
        private Giorno AggiungiTuttiIGiorni()
        {
            TuttiIGiorni = new Giorno();
            StackLayout sk = new StackLayout();
            sk.Orientation = StackOrientation.Horizontal;
            Label l = new Label();
            l.Text = "Tutti i giorni";
            l.FontAttributes = FontAttributes.Bold;
            l.VerticalOptions = LayoutOptions.Center;
            l.HorizontalOptions = LayoutOptions.Center;
            sk.Children.Add(l);
            TuttiIGiorniView.Children.Add(sk);
            TuttiIGiorniView.Children.Add(TuttiIGiorni.GetView());
            return TuttiIGiorni;
        }

        private async void UsaPreimpostata(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProgrammiPreimpostati(this));
        }

        /// <summary>
        /// Clears all days, then loads the latest stored program (number equal to the history
        /// count) into the form. The program number still shows count plus one, so saving it makes
        /// a new program.
        /// </summary>
        public void ModificaProgrammaEsistente(object sender, EventArgs e)
        {
            GiorniView.Children.Clear();
            TuttiIGiorniView.Children.Clear();
            Giorni.Clear();
            // This Giorno has no view yet; the every-day section is rebuilt only if the loaded
            // program has every-day exercises, otherwise it stays empty.
            TuttiIGiorni = new Giorno();
            AggiungiGiornoButton.IsEnabled = true;
            Salva.IsEnabled = true;

            Scheda s = new Scheda();
            s.LoadSchedaNumeroX(tesserato.NumeroTessera, StoricoProgrammi.numeroProgrammi);
            NumeroProgramma.Text = (StoricoProgrammi.numeroProgrammi+1).ToString();
            DataInizio.Date = s.DataInizio;
            DataFine.Date = s.DataFine;
            Obiettivo.SelectedItem = s.Obiettivo;
            NumSedute = 0;
            NumeroSedute.Text = "0";

            AggiungiGiorniProgrammati(s);
        }

        /// <summary>
        /// Same reset as above for a Scheda given by the caller; dates on the form are left as they
        /// are.
        /// </summary>
        public void ModificaProgrammaEsistente(Scheda s)
        {
            GiorniView.Children.Clear();
            TuttiIGiorniView.Children.Clear();
            Giorni.Clear();
            TuttiIGiorni = new Giorno();
            AggiungiGiornoButton.IsEnabled = true;
            Salva.IsEnabled = true;

            NumeroProgramma.Text = (StoricoProgrammi.numeroProgrammi + 1).ToString();
            Obiettivo.SelectedItem = s.Obiettivo;
            NumSedute = 0;
            NumeroSedute.Text = "0";

            AggiungiGiorniProgrammati(s);
        }

        /// <summary>
        /// Each non-blank entry of Esercizi becomes one day; its muscle groups are separated by '|'
        /// and the last piece is skipped. "A|B|" splits into "A", "B", "" and adds only A and B.
        /// </summary>
        public void AggiungiGiorniProgrammati(Scheda s)
        {
            foreach (string str in s.Esercizi)
            {
                if (!String.IsNullOrWhiteSpace(str))
                {
                    Giorno g = AggiungiGiorno();
                    string[] esercizi = str.Split('|');
                    for (int i = 0; i < esercizi.Length - 1; i++)
                    {
                        g.AggiungiGruppoMuscolareProgrammato(esercizi[i]);
                    }
                }
            }
            // The every-day block follows the same '|' format and is rebuilt only when present.
            if (!String.IsNullOrWhiteSpace(s.ElencoEserciziTuttiIGiorni))
            {
                AggiungiTuttiIGiorni();
                string[] esercizi = s.ElencoEserciziTuttiIGiorni.Split('|');
                for (int j = 0; j < esercizi.Length - 1; j++)
                {
                    TuttiIGiorni.AggiungiGruppoMuscolareProgrammato(esercizi[j]);
                }
            }
        }

        private void GeneraStoricoProgrammi()
        {
                
            // Adds one card per stored program, newest first, counting down from the history count
            // to 1.
            for (int i = StoricoProgrammi.numeroProgrammi; i > 0; i--)
            {
                SchedaPersonale s = new SchedaPersonale(tesserato.NumeroTessera,i);
                Syncfusion.XForms.Cards.SfCardView sfCardView = new Syncfusion.XForms.Cards.SfCardView();
                sfCardView.Padding = 5;
                sfCardView.Content = s.GetViewStorico();
                CardLayout.Children.Add(sfCardView);
            }
        }


        private async void CaricaNuovoEsercizio(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NuovoEsercizio());
        }
        #endregion Metodi Privati

        private void Obiettivo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items come from ListaObiettivi, so the cast is to string; with no selection it is
            // null and the rest time stays "60".
            string selection =(string) ((Picker)sender).SelectedItem;
            // Only these two goals change the rest time; any other goal returns to 60.
            RecuperoPredefinito = "60";
            if (selection == "Massa")
                RecuperoPredefinito = "90";
            if (selection == "Alta Intensità")
                RecuperoPredefinito = "30";
            // Choosing a goal unlocks adding days and saving.
            AggiungiGiornoButton.IsEnabled = true;
            Salva.IsEnabled = true;
        }
    }
}
