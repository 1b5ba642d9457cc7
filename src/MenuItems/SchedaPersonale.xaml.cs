/*
 * Builds a page that shows one workout card (Scheda), either loaded by card number, loaded by card
 * and program number, or passed in ready-made. Each constructor sets the Scheda as BindingContext
 * before InitializeComponent, then calls AggiungiGiorni, which parses the Scheda's encoded
 * exercise strings into labels and grids appended to GiorniView. Rows are striped through the
 * shared pariODispari counter. When the current card ends within a week, a toolbar item lets the
 * user flag it for renewal in the MySQL Schede table.
 */
using System;
using System.Data;
using Acr.UserDialogs;
using MySql.Data.MySqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeRo.Models;

namespace ZenbeRo.MenuItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedaPersonale : ContentPage
    {
        /// <summary>
        /// Counts every exercise row rendered by this page, across all days and the "Tutti i
        /// giorni" block, so the striping continues from one day to the next instead of restarting
        /// at each day.
        /// </summary>
        public int pariODispari;

        public byte[] logo { get; set; }

        private Scheda scheda = new Scheda();

        public SchedaPersonale(int numTessera)
        {
            // A non-blank return value is an error message; the page is still built with whatever
            // the Scheda holds after the failed load.
            string mex = scheda.LoadScheda(numTessera);
            if (!string.IsNullOrWhiteSpace(mex))
                DisplayAlert("Errore", mex, "OK");

            BindingContext = scheda;

            // AggiungiGiorni must run after this call, because GiorniView is a XAML-named element
            // that only exists once InitializeComponent has run.
            InitializeComponent();

            AggiungiGiorni();

            // Negative differences also pass, so a card that has already expired gets the renewal
            // item too. For example, an end date 3.5 days away gives 3.5 <= 7, so the item is
            // added.
            if ((scheda.DataFine - DateTime.Now).TotalDays <= 7)
            {
                ToolbarItem item = new ToolbarItem
                {
                    Text = "Richiedi rinnovo scheda",
                    Order = ToolbarItemOrder.Secondary
                };
                item.Clicked += RichiestaRinnovo_Clicked;
                ToolbarItems.Add(item);
            }
        }

        //Istorico
        public SchedaPersonale(int numTessera, int numProgramma)
        {
            // Only this loader and the ready-made constructor below skip the renewal toolbar item.
            string mex = scheda.LoadSchedaNumeroX(numTessera, numProgramma);
            if (!String.IsNullOrWhiteSpace(mex))
                DisplayAlert("Errore", mex, "OK");

            BindingContext = scheda;

            InitializeComponent();

            AggiungiGiorni();
        }

        public SchedaPersonale(Scheda s)
        {
            scheda = s;
            BindingContext = scheda;

            InitializeComponent();

            AggiungiGiorni();
        }

        /// <summary>
        /// Each Esercizi entry is one day, split on '|' into muscle groups, and each group is split
        /// on '%' into the name [0] and the exercise list [1].
        /// </summary>
        private void AggiungiGiorni()
        {

            int nGiorno = 1;
            foreach (string giorno in scheda.Esercizi)
            {
                if (!string.IsNullOrWhiteSpace(giorno))
                {
                    Label labelGiorno = new Label
                    {
                        Text = "Giorno " + nGiorno,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    GiorniView.Children.Add(labelGiorno);
                    string[] esercizi = giorno.Split('|');
                    // The loop stops before the last split piece, so text after the final '|' is
                    // never rendered.
                    for (int i = 0; i < esercizi.Length - 1; i++)
                    {
                        string[] specificheEsercizio = esercizi[i].Split('%');
                        Label labelGruppo = new Label
                        {
                            Text = specificheEsercizio[0],
                            FontAttributes = FontAttributes.Bold
                        };
                        GiorniView.Children.Add(labelGruppo);
                        AggiungiEsercizi(GiorniView, specificheEsercizio[1]);
                    }
                }
                // The counter advances even for blank days, so the numbering keeps gaps. For
                // example, the days "A", "", "B" are shown as Giorno 1 and Giorno 3.
                nGiorno++;
            }


            //Se ci sono esercizi tutti i giorni li aggiungo
            if (!String.IsNullOrWhiteSpace(scheda.ElencoEserciziTuttiIGiorni))
            {
                Label labelGiorno = new Label
                {
                    Text = "Tutti i giorni",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center
                };
                GiorniView.Children.Add(labelGiorno);
                string[] esercizi = scheda.ElencoEserciziTuttiIGiorni.Split('|');
                for (int i = 0; i < esercizi.Length - 1; i++)
                {
                    string[] specificheEsercizio = esercizi[i].Split('%');
                    Label labelGruppo = new Label
                    {
                        Text = specificheEsercizio[0],
                        FontAttributes = FontAttributes.Bold
                    };
                    GiorniView.Children.Add(labelGruppo);
                    AggiungiEsercizi(GiorniView, specificheEsercizio[1]);
                }
            }
        }

        /// <summary>
        /// Splits the list on '£' into exercises and skips the piece after the last '£'. Each
        /// exercise is split on ',' and must yield at least seven fields, with es[3] parsable as an
        /// integer.
        /// </summary>
        private void AggiungiEsercizi(StackLayout s, string esercizi)
        {
            string[] elencoEsercizi = esercizi.Split('£');
            for (int i = 0; i < elencoEsercizi.Length - 1; i++)
            {
                string[] es = elencoEsercizi[i].Split(',');
                Grid gridEsercizio = new Grid();
                gridEsercizio.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                gridEsercizio.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                gridEsercizio.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                gridEsercizio.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                Label labelEsercizio = new Label();
                // Fields 0 to 2 are joined with spaces into the first column, and blank fields are
                // left out.
                if (!String.IsNullOrWhiteSpace(es[0]))
                    labelEsercizio.Text += es[0] + " ";
                if (!String.IsNullOrWhiteSpace(es[1]))
                    labelEsercizio.Text += es[1] + " ";
                if (!String.IsNullOrWhiteSpace(es[2]))
                    labelEsercizio.Text += es[2] + " ";
                gridEsercizio.Children.Add(labelEsercizio, 0, 0);

                //Aggiungo la sbarra solo se c'è,ovvero se il numero è maggiore di 0
                if (int.Parse(es[3]) > 0)
                {
                    Image immagineSbarra = new Image();
                    // The bar number selects a bundled image, so es[3] = "2" gives "sbarra_2.png".
                    immagineSbarra.Source = "sbarra_" + es[3] + ".png";
                    immagineSbarra.WidthRequest = 20;
                    immagineSbarra.HeightRequest = 20;
                    immagineSbarra.Aspect = Aspect.AspectFit;
                    gridEsercizio.Children.Add(immagineSbarra, 1, 0);
                }

                Label labelEserciziCorrelati = new Label();
                if (!String.IsNullOrWhiteSpace(es[4]))
                    labelEserciziCorrelati.Text += es[4] + " ";
                if (!String.IsNullOrWhiteSpace(es[5]))
                    labelEserciziCorrelati.Text += "Superset " + es[5] + " ";
                // es[6] is shown after "Rec." with a trailing double quote. For example, "90" is
                // displayed as Rec. 90".
                if (!String.IsNullOrWhiteSpace(es[6]))
                    labelEserciziCorrelati.Text += "Rec. " + es[6] + "\"";
                gridEsercizio.Children.Add(labelEserciziCorrelati, 2, 0);

                gridEsercizio.Padding = new Thickness(5, 0, 0, 0);

                // Rows with an even counter value (0, 2, 4…) get the pink background.
                if (pariODispari % 2 == 0)
                {
                    gridEsercizio.BackgroundColor = Color.LightPink;
                }
                pariODispari++;

                s.Children.Add(gridEsercizio);
            }
        }

        async void RichiestaRinnovo_Clicked(object sender, EventArgs e)
        {
            // The local Rinnovare flag stops a second request while this page's Scheda is in use.
            if (scheda.Rinnovare)
                await UserDialogs.Instance.AlertAsync("Hai già richiesto il rinnovo di questa scheda", "Error");
            else
            {
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                        // The row is matched on the logged-in account's card number from
                        // MenuPage.mioAccount, not the numTessera given to the constructor,
                        // together with this Scheda's program number.
                        var cmd = new MySqlCommand("UPDATE Schede SET Rinnovare=1 WHERE NumeroTessera=@numeroTessera AND NumeroProgramma=@numeroProgramma", con);
                        cmd.Parameters.AddWithValue("@numeroTessera", MenuPage.mioAccount.NumeroTessera);
                        cmd.Parameters.AddWithValue("@numeroProgramma", scheda.NumeroProgramma);
                        cmd.ExecuteNonQuery();
                        // The flag is set only after the UPDATE has run without throwing, so a
                        // failed request can be retried.
                        scheda.Rinnovare = true;
                        await UserDialogs.Instance.AlertAsync("Richiesta inviata");
                    }
                }
                catch (MySqlException ex)
                {
                    // Only MySqlException is caught here and shown with its server error number.
                    // The finally block closes the connection on both paths.
                    await UserDialogs.Instance.AlertAsync("Errore " + ex.Number + ": " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }
            }
        }

        public View GetView()
        {
            return ViewSchedaPersonale;
        }

        public View GetViewStorico()
        {
            // Returns only the generated day list, without the rest of the page layout that
            // GetView returns.
            return GiorniView;
        }

        public Scheda GetScheda()
        {
            return scheda;
        }
    }
}
