/*
 * Shows and edits one exercise entry and turns it to and from a comma-separated line that ends in
 * £. The four-argument constructor builds a blank entry with the default recovery from
 * ModificaProgramma. The five-argument constructor refills the same controls from a line in the
 * layout GetStringaEsercizio writes. The GruppoMuscolare parent embeds the page's View through
 * GetView and removes the entry by id when Elimina is clicked.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using Xamarin.Forms.Xaml;
using ZenbeRo.MenuItems.SubMenu;
using Syncfusion.XForms.ComboBox;

namespace ZenbeRo.Models
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Esercizio : ContentPage
    {
        public int id { get; set; }
        public List<string> ListaImpugnature = new List<string>
        {
            " ",
            "Neutra",
            "Prona",
            "Supina",
            "Parallela",
        };

        public List<string> ImpugnaturaSingolaODoppia = new List<string>
        {
            " ",
            "Singola",
            "Doppia",
        };
        public List<string> ListaEsercizi;

        GruppoMuscolare padre;
        /// <summary>
        /// Builds a blank entry whose recovery field starts from the shared default in
        /// ModificaProgramma.
        /// </summary>
        public Esercizio(List<string> ListaEsercizi, List<string> ListaVolumi, int id, GruppoMuscolare padre)
        {
            this.padre = padre;
            this.id = id;
            this.ListaEsercizi = ListaEsercizi;
            InitializeComponent();

            View.BackgroundColor = Color.White;

            EserciziCB.ComboBoxSource = ListaEsercizi;
            TipoImpugnatura.ComboBoxSource = ListaImpugnature;
            SingolaODoppia.ComboBoxSource = ImpugnaturaSingolaODoppia;
            DisegnoImpugnatura.DataSource = new SbarreViewModel().SbarreCollection;
            VolumeCB.ComboBoxSource = ListaVolumi;
            Recupero.Text = MenuItems.SubMenu.ModificaProgramma.RecuperoPredefinito;
        }

        /// <summary>
        /// s needs at least seven comma fields in GetStringaEsercizio's order; with fewer, indexing
        /// arr throws, and a non-integer fourth field makes int.Parse throw. Example
        /// "Panca,Prona,Singola,2,3x10,,90" selects drawing 2, leaves the superset off and sets
        /// recovery to 90.
        /// </summary>
        public Esercizio(List<string> ListaEsercizi, List<string> ListaVolumi, int id, GruppoMuscolare padre, string s)
        {
            this.padre = padre;
            this.id = id;
            this.ListaEsercizi = ListaEsercizi;
            InitializeComponent();

            View.BackgroundColor = Color.White;
            EserciziCB.ComboBoxSource = ListaEsercizi;
            TipoImpugnatura.ComboBoxSource = ListaImpugnature;
            SingolaODoppia.ComboBoxSource = ImpugnaturaSingolaODoppia;
            DisegnoImpugnatura.DataSource = new SbarreViewModel().SbarreCollection;
            VolumeCB.ComboBoxSource = ListaVolumi;
            var arr = s.Split(',');
            EserciziCB.Text = arr[0];
            TipoImpugnatura.SelectedItem = arr[1];
            SingolaODoppia.SelectedItem = arr[2];
            // Index 3 holds the drawing's SelectedIndex; -1, nothing chosen, leaves the selection unset.
            int disegno = int.Parse(arr[3]);
            if(disegno>=0)
            {
                DisegnoImpugnatura.SelectedIndex = disegno;
            }
            VolumeCB.Text = arr[4];
            // Recupero is set after this switch is turned on, so if Superset_Toggled runs here and
            // clears Recupero, the saved value still wins.
            if (!String.IsNullOrWhiteSpace(arr[5]))
            {
                Superset.IsToggled = true;
                SupersetCount.Text = arr[5];
            }
            Recupero.Text = arr[6];
        }

        /// <summary>
        /// Hands out the named View element so the parent can place it in its own layout.
        /// </summary>
        public View GetView()
        {
            return View;
        }

        private void Elimina_Clicked(object sender, EventArgs e)
        {
            // The parent finds this entry by the id given at construction.
            padre.RimuoviEsercizio(id);
        }

        //Ogni caratteristica è separata da una , mentre gli esercizi sono separati da una £
        public string GetStringaEsercizio()
        {
            // The field order here must match the arr indexes the five-argument constructor reads.
            // The drawing is saved as its SelectedIndex, not its name.
            return  $"{EserciziCB.Text}," +
                    $"{TipoImpugnatura.Text}," +
                    $"{SingolaODoppia.Text}," +
                    $"{DisegnoImpugnatura.SelectedIndex}," +
                    $"{VolumeCB.Text}," +
                    $"{SupersetCount.Text}," +
                    $"{Recupero.Text}£";
        }

        /// <summary>
        /// Turning the superset on clears the recovery. Turning it off empties the count, so the
        /// saved superset field is blank and a reload leaves the switch off.
        /// </summary>
        void Superset_Toggled(object sender, ToggledEventArgs e)
        {
            var superset = sender as Switch;
            if (superset.IsToggled)
            {
                SupersetCount.IsEnabled = true;
                Recupero.Text = "";
            }
            else
            {
                SupersetCount.IsEnabled = false;
                SupersetCount.Text = "";
            }
        }

        /// <summary>
        /// Shows the chosen Sbarra's image and name in the preview next to the combo.
        /// </summary>
        void DisegnoImpugnatura_SelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            Sbarra s = e.Value as Sbarra;
            image.Source = s.Image;
            label.Text = s.Name;
        }
    }
}
