/*
 * Imports exercises from a picked file into the Esercizi table inside one transaction. The single
 * method opens its own connection per call and closes it in every case, including after an error.
 */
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
        /// <summary>
        /// The class holds no state, so an instance only serves to call Carica.
        /// </summary>
        public ParserExcelEsercizi()
        {
             
        }

        /// <summary>
        /// Reads the file as UTF-8, one exercise per line as "name;group", inserting a row per
        /// line; blank lines are skipped. All rows or none: a line without ";" or a database error
        /// is shown and nothing of the file is kept.
        /// </summary>
        public void Carica(FileData f)
        {
            MySqlConnection con = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();

                    // Every insert below is bound to this transaction, and an exception on any
                    // line jumps past Commit.
                    MySqlTransaction transazione = con.BeginTransaction();
                    // The whole byte array is decoded at once, then read back line by line.
                    StringReader file = new StringReader(Encoding.UTF8.GetString(f.DataArray));

                    string s = file.ReadLine();

                    while (s != null)
                    {
                        // Lines holding only spaces or tabs count as blank too.
                        if (String.IsNullOrWhiteSpace(s))
                        {
                            s = file.ReadLine();
                            continue;
                        }
                        // Fields past the second are ignored, so "Panca; Petto; x" inserts name
                        // "Panca" and group "Petto" after trimming.
                        string[] vals = s.Split(';');
                        if (vals.Length < 2)
                            throw new FormatException("Riga senza ';': " + s);

                        MySqlCommand c1 = new MySqlCommand("INSERT INTO Esercizi (Nome, GruppoMuscolare) VALUES (@nome,@gruppomuscolare)", con, transazione);
                        c1.Parameters.AddWithValue("@nome", vals[0].Trim());
                        c1.Parameters.AddWithValue("@gruppomuscolare", vals[1].Trim());
                        c1.ExecuteNonQuery();

                        s = file.ReadLine();
                    }
                    transazione.Commit();
                }
            }
            catch (MySqlException ex)
            {
                // Shows the server's error number and message.
                UserDialogs.Instance.AlertAsync("Error " + ex.Number + ". " + ex.Message, "Errore");
                return;
            }
            catch (FormatException ex)
            {
                UserDialogs.Instance.AlertAsync(ex.Message, "Errore");
            }
            finally
            {
                con.Close();
            }
        }
    }
}
