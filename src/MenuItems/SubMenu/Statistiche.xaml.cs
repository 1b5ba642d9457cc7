/*
 * Builds per-instructor statistics for a page. The constructor stores the staff list and loads
 * every member row that has an instructor, keeping only that instructor value. For each staff
 * member, it then counts those members in memory and counts their Schede rows with a query. The
 * results are bound to the list view as IstruttoreView rows. StoricoProgrammi separately counts
 * the Schede programs for a single card number when it is constructed.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using ZenbeRo.MenuItems.Views;

namespace ZenbeRo.MenuItems.SubMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Statistiche : ContentPage
    {
        /// <summary>
        /// Staff members whose NumeroTessera is compared with each member's Istruttore value.
        /// </summary>
        public List<Tesserato> staff { get; set; }
        public List<Tesserato> tesseratiTotali { get; set; }
        public List<IstruttoreView> istruttoreViews { get; set; }
        public Statistiche(List<Tesserato> staff)
        {
            this.staff = staff;
            this.tesseratiTotali = new List<Tesserato>();
            this.istruttoreViews = new List<IstruttoreView>();

            InitializeComponent();

            // This must run before the next call, which filters tesseratiTotali in memory. Its
            // only await is inside the catch, so on the normal path the list is filled before the
            // method returns.
            GetTesseratiTotali();

            GetTesseratiPerIstruttore();
            
        }
        private async void GetTesseratiTotali()
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    MySqlCommand cmd = new MySqlCommand("SELECT * FROM Tesserati WHERE Istruttore IS NOT NULL", con);

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Tesserato tesserato = new Tesserato();
                            // Column 9 is read as a string and only Istruttore is set; the other
                            // Tesserato fields keep their defaults. NULL values are excluded by
                            // the WHERE clause.
                            tesserato.Istruttore = (string)dr[9];
                            tesseratiTotali.Add(tesserato);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync
                ("Error " + ex.Number + ". " + ex.Message, "Errore");
            }
            finally
            {
                con.Close();
            }
        } 
        private async void GetTesseratiPerIstruttore()
        {

      
            foreach (Tesserato ist in staff)
            {
                int schedeTotali = 0;

                // The query is lazy, so the parse runs when Count() is called below. A non-numeric
                // Istruttore would throw FormatException there.
                var lista = tesseratiTotali.Where(i => int.Parse(i.Istruttore) == ist.NumeroTessera);

                // Each staff member gets its own connection, which the finally block closes before
                // the next iteration.
                MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();

                        MySqlCommand cmd = new MySqlCommand("SELECT * FROM Schede WHERE Istruttore=@istruttore", con);
                        cmd.Parameters.AddWithValue("@istruttore", ist.NumeroTessera);

                        using (MySqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Rows are counted by reading each one; for example, three
                                // matching Schede rows give schedeTotali 3.
                                schedeTotali++;
                            }
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync
                    ("Error " + ex.Number + ". " + ex.Message, "Errore");
                }
                finally
                {
                    con.Close();
                }

                // A row is added even if the query failed, using whatever count was reached before
                // the error (0 if none).
                istruttoreViews.Add(new IstruttoreView
                {
                    Nome = ist.Nome,
                    Cognome = ist.Cognome,
                    NumTesserati = lista.Count().ToString(),
                    NumSchedeTotali = schedeTotali.ToString()
                });

            }
            // Assigned once after the loop, so the list shows all instructors together.
            listview.ItemsSource = istruttoreViews;
        } 
    }
    /// <summary>
    /// A display row whose counts are already formatted as strings for binding.
    /// </summary>
    public class IstruttoreView {
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string NumTesserati { get; set; }
        public string NumSchedeTotali { get; set; }
    }
    public class StoricoProgrammi
    {
        //storico programmi
        public int numeroProgrammi { get; set; }
        public StoricoProgrammi(int numeroTessera)
        {
            GetStoricoProgrammi(numeroTessera);
        }
        public void GetStoricoProgrammi(int id)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    // COUNT yields a single row, so the loop below sets numeroProgrammi once.
                    MySqlCommand cmd = new MySqlCommand("SELECT COUNT(NumeroProgramma) FROM Schede WHERE NumeroTessera=@numeroTessera", con);

                    cmd.Parameters.AddWithValue("@numeroTessera", id);

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // MySQL returns COUNT as a 64-bit value, so it must be unboxed as long
                            // before being narrowed to int.
                            numeroProgrammi = (int)(long)dr[0];
                        }
                    }
                }
            }
            finally
            {
                // There is no catch here, so a MySqlException reaches whoever constructed
                // StoricoProgrammi after the connection is closed.
                con.Close();
            }
        }
        
    }
    
}
