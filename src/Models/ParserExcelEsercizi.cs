using Acr.UserDialogs;
using ZenbeRo.Models;

using System;

using Xamarin.Forms;
using MySql.Data.MySqlClient;
using System.Data;

using System.Xml.Serialization;
using Plugin.FilePicker.Abstractions;
using System.IO;
using System.Text;

namespace ZenbeRo.Models
{
    class ParserExcelEsercizi
    {
        public ParserExcelEsercizi()
        {
             
        }

        /// <summary>
        /// Reads the file as UTF-8, one exercise per line as "name;group", inserting a row per
        /// line.
        /// </summary>
        public void Metodo(FileData f)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    StringReader file = new StringReader(Encoding.UTF8.GetString(f.DataArray));

                    string s = file.ReadLine();

                    while (s != null)
                    {
                        // A line without ";" has no second field, so reading vals[1] throws; only
                        // database errors are caught below.
                        string[] vals = s.Split(';');

                        MySqlCommand c1 = new MySqlCommand("INSERT INTO Esercizi (Nome, GruppoMuscolare) VALUES (@nome,@gruppomuscolare)", con);
                        c1.Parameters.AddWithValue("@nome", vals[0].Trim());
                        c1.Parameters.AddWithValue("@gruppomuscolare", vals[1].Trim());
                        c1.ExecuteNonQuery();

                        s = file.ReadLine();
                    }
                }
            }
            catch (MySqlException)
            {
                return;
            }
            finally
            {
                con.Close();
            }
        }
    }
}
