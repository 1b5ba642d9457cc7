/*
 * Keeps one day's GruppoMuscolare sections in a list that mirrors the child views of the View
 * layout. It adds each section just before the Aggiungi control, removes sections by id, and joins
 * the sections' strings into one day string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MySql.Data.MySqlClient;

namespace ZenbeRo.Models
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Giorno : ContentPage
    {
        /// <summary>
        /// Kept in the same order as the section views in View.Children, so entry k of this list is
        /// child k of the layout, and each section's id is its position here.
        /// </summary>
        List<GruppoMuscolare> ListaGruppiMuscolari = new List<GruppoMuscolare>();
        public Giorno()
        {
            InitializeComponent();

        }

        private void AggiungiGruppoMuscolare(object sender, EventArgs e)
        {
            GruppoMuscolare GruppoMuscolareVarie = new GruppoMuscolare(ListaGruppiMuscolari.Count, this);

            ListaGruppiMuscolari.Add(GruppoMuscolareVarie);

            int index = View.Children.IndexOf(Aggiungi);

            View.Children.Insert(index, GruppoMuscolareVarie.GetView());
        }

        public void AggiungiGruppoMuscolareProgrammato(string s)
        {
            GruppoMuscolare GruppoMuscolareVarie = new GruppoMuscolare(ListaGruppiMuscolari.Count, this, s);

            ListaGruppiMuscolari.Add(GruppoMuscolareVarie);

            int index = View.Children.IndexOf(Aggiungi);

            View.Children.Insert(index, GruppoMuscolareVarie.GetView());
        }

        public View GetView()
        {
            return View;
        }

        /// <summary>
        /// This works only when section views start at child 0. Ids are then renumbered, so
        /// removing id 1 from ids 0, 1, 2 leaves ids 0, 1.
        /// </summary>
        public void RimuoviGruppoMuscolare(int id)
        {
            ListaGruppiMuscolari.RemoveAt(id);
            View.Children.RemoveAt(id);

            int i = 0;
            foreach (GruppoMuscolare gm in ListaGruppiMuscolari)
            {
                gm.id = i;
                i++;
            }
        }

        public List<GruppoMuscolare> GetLista()
        {
            return ListaGruppiMuscolari;
        }

        /// <summary>
        /// Each section's string is followed by '|' and the whole ends with '$', so sections A and
        /// B give "A|B|$" and no sections give "$".
        /// </summary>
        public string GetStringaGiorno()
        {
            string ret = "";
            foreach (GruppoMuscolare gm in ListaGruppiMuscolari)
            {
                ret += gm.GetStringaGruppoMuscolare();
                ret += "|";
            }
            ret += "$";
            return ret;
        }
    }
}
