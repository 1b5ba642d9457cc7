/*
 * Builds one section of a day: a picker of group names plus a list of Esercizio views kept in step
 * with the layout's children. The group names come from the Esercizi table, with an added
 * "Multifrequenza" entry. Picking a group loads the matching exercise names and enables adding,
 * and adding any exercise locks the picker. A section can be rebuilt from a string of the form
 * group%pieces, where the pieces are split on '£'. GetStringaGruppoMuscolare writes that shape
 * back out. Ids equal list positions and are renumbered after each removal, both here and in the
 * parent Giorno.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MySql.Data.MySqlClient;
using System.Data;

using Acr.UserDialogs;

namespace ZenbeRo.Models
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GruppoMuscolare : ContentPage
    {
        public int id { get; set; }
        /// <summary>
        /// Filled once per instance from the database, then "Multifrequenza" is added and the list
        /// sorted; it is the picker's item source.
        /// </summary>
        public List<string> GruppiMuscolari = new List<string>();

        /// <summary>
        /// Exercise names for the selected group; this same list object is passed to every
        /// Esercizio built in this section.
        /// </summary>
        private List<string> ListaEsercizi = new List<string>();
        private List<string> ListaVolumi = new List<string>();

        private List<Esercizio> ListaEserciziView = new List<Esercizio>();

        private Giorno padre;

        /// <summary>
        /// Loads the lists but never calls InitializeComponent, so the XAML controls are not
        /// created on an instance built this way.
        /// </summary>
        public GruppoMuscolare()
        {
            GetGruppiMuscolariEVolumi();
        }

        public GruppoMuscolare(int id, Giorno padre)
        {
            InitializeComponent();

            this.padre = padre;
            this.id = id;

            // Colors cycle through a static array by a shared counter. With 3 colors and the
            // counter at 4, this section gets color 1, and the next section built anywhere gets
            // color 2.
            View.BackgroundColor = MenuItems.SubMenu.ModificaProgramma.coloriGruppiMuscolari[MenuItems.SubMenu.ModificaProgramma.indiceColoriGruppiMuscolari % MenuItems.SubMenu.ModificaProgramma.coloriGruppiMuscolari.Length];
            MenuItems.SubMenu.ModificaProgramma.indiceColoriGruppiMuscolari++;

            // The loader is async void but awaits only on error, so on success the lists are
            // already full when the next line binds them.
            GetGruppiMuscolariEVolumi();

            GruppoMuscolarePicker.ItemsSource = GruppiMuscolari;

        }

        public GruppoMuscolare(int id, Giorno padre, string s)
        {
            InitializeComponent();

            this.padre = padre;
            this.id = id;

            View.BackgroundColor = MenuItems.SubMenu.ModificaProgramma.coloriGruppiMuscolari[MenuItems.SubMenu.ModificaProgramma.indiceColoriGruppiMuscolari % MenuItems.SubMenu.ModificaProgramma.coloriGruppiMuscolari.Length];
            MenuItems.SubMenu.ModificaProgramma.indiceColoriGruppiMuscolari++;

            GetGruppiMuscolariEVolumi();

            GruppoMuscolarePicker.ItemsSource = GruppiMuscolari;


            // s must contain '%'. The part before it selects the group, and the part after it is
            // split on '£'.
            string[] esercizi = s.Split('%');

            GruppoMuscolarePicker.SelectedItem = esercizi[0];

            string[] splittati = esercizi[1].Split('£');

            // The last piece is skipped, so "X%a£b£" adds a and b and drops the empty tail, while
            // "X%a£b" adds only a.
            for (int i = 0; i < splittati.Length - 1; i++)
                AggiungiEsercizioProgrammato(splittati[i]);

        }

        private void AggiungiEsercizio(object sender, EventArgs e)
        {
            Esercizio esercizioView = new Esercizio(ListaEsercizi, ListaVolumi, ListaEserciziView.Count, this);

            ListaEserciziView.Add(esercizioView);

            int index = View.Children.IndexOf(Add);

            View.Children.Insert(index, esercizioView.GetView());

            GruppoMuscolarePicker.IsEnabled = false;

        }

        private void AggiungiEsercizioProgrammato(string s)
        {
            Esercizio esercizioView = new Esercizio(ListaEsercizi, ListaVolumi, ListaEserciziView.Count, this, s);

            ListaEserciziView.Add(esercizioView);

            int index = View.Children.IndexOf(Add);

            View.Children.Insert(index, esercizioView.GetView());

            GruppoMuscolarePicker.IsEnabled = false;
        }

        public View GetView()
        {
            return View;
        }

        private void SelezionaGruppoMuscolare(object sender, EventArgs e)
        {
            // Cleared in place rather than replaced, so the list object already handed to
            // Esercizio constructors stays the one being refilled.
            ListaEsercizi.Clear();
            GetListaEsercizi((String)GruppoMuscolarePicker.SelectedItem);

            // Adding exercises is enabled here, after a group has been chosen.
            Add.IsEnabled = true;
        }

        private async void GetGruppiMuscolariEVolumi()
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    MySqlCommand c = new MySqlCommand("SELECT DISTINCT GruppoMuscolare FROM Esercizi", con);

                    using (MySqlDataReader r = c.ExecuteReader())
                    {
                        while (r.Read())
                            GruppiMuscolari.Add(((string)r[0]).Trim());
                    }

                    c = new MySqlCommand("SELECT Volume FROM Volumi", con);

                    using (MySqlDataReader r = c.ExecuteReader())
                    {
                        while (r.Read())
                            ListaVolumi.Add(((string)r[0]).Trim());
                    }

                }

                // On a database error this entry and the sort are skipped, and the picker keeps
                // whatever rows were read before the failure.
                GruppiMuscolari.Add("Multifrequenza");

                GruppiMuscolari.Sort();
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
            }
        }

        private async void GetListaEsercizi(string gruppo)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    MySqlCommand c;

                    // Multifrequenza is not a stored group: choosing it lists every exercise name
                    // with no filter.
                    if (gruppo == "Multifrequenza")
                    {
                        c = new MySqlCommand("SELECT Nome FROM Esercizi", con);
                    }
                    else
                    {
                        c = new MySqlCommand("SELECT Nome FROM Esercizi WHERE GruppoMuscolare=@gruppo", con);
                        c.Parameters.AddWithValue("@gruppo", gruppo);
                    }


                    using (MySqlDataReader r = c.ExecuteReader())
                    {
                        while (r.Read())
                            ListaEsercizi.Add((string)r[0]);
                    }
                }
            }
            catch (MySqlException ex)
            {
                await UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
            }

        }

        private void Elimina_Clicked(object sender, EventArgs e)
        {
            padre.RimuoviGruppoMuscolare(id);
        }

        public void RimuoviEsercizio(int id)
        {
            ListaEserciziView.RemoveAt(id);
            // One child precedes the exercise views, so exercise k is child k+1. Renumbering then
            // makes each id equal its list position again.
            View.Children.RemoveAt(id+1);

            int i = 0;
            foreach (Esercizio esercizio in ListaEserciziView)
            {
                esercizio.id = i;
                i++;
            }
        }

        /// <summary>
        /// The output is the selected group, then '%', then each exercise's string with no
        /// separator added between them. This throws if no group is selected.
        /// </summary>
        public string GetStringaGruppoMuscolare()
        {
            string ret = "";
            ret += GruppoMuscolarePicker.SelectedItem.ToString();
            ret += "%";
            foreach (Esercizio esercizio in ListaEserciziView)
                ret += esercizio.GetStringaEsercizio();

            return ret;
        }
    }
}
