/*
 * Holds one member's training programme and moves it between memory and the MySQL table Schede,
 * and also reads preset programmes from SchedePredefinite. The two parser methods fold day objects
 * into two strings before Upload or Update writes them. The load methods fill the same fields from
 * a row and split the exercise string on '$' into Esercizi. Each database method opens its own
 * connection and closes it in finally. It reports failure by returning a message string, and an
 * empty string means success; only MySqlException is caught, and other exceptions leave the method
 * after the connection is closed.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;

namespace ZenbeRo.Models
{
    public class Scheda
    {
        /// <summary>
        /// Entries rebuilt from ElencoEsercizi by splitting on '$'; the load methods append to this
        /// list rather than replace its contents.
        /// </summary>
        public List<string> Esercizi;
        /// <summary>
        /// Concatenation of every day's string with the '$' characters kept, so that it can be
        /// split back into Esercizi; stored in column Esercizi.
        /// </summary>
        public string ElencoEsercizi;
        /// <summary>
        /// The same kind of concatenation with every '$' removed, stored in column
        /// EserciziTuttiIGiorni.
        /// </summary>
        public string ElencoEserciziTuttiIGiorni;

        public int NumeroTessera { get; set; }
        public int NumeroProgramma { get; set; }
        public DateTime DataInizio { get; set; }
        public DateTime DataFine { get; set; }
        public string Obiettivo { get; set; }
        public int NumeroSedute { get; set; }
        /// <summary>
        /// Holds the instructor's card number as text when loaded; Upload and Update do not read
        /// this property and write the logged-in account's card number instead.
        /// </summary>
        public string Istruttore { get; set; }
        public bool Rinnovare { get; set; }
        /// <summary>
        /// Set by the load methods to first name and surname from Tesserati, joined by a single
        /// space.
        /// </summary>
        public string NomeIstruttore { get; set; }
        /// <summary>
        /// Text forms of the dates in dd/MM/yyyy, set only by the load methods.
        /// </summary>
        public string DataInizioFormattata { get; set; }
        public string DataFineFormattata { get; set; }

        //Per utilizzo schede preimpostate
        public string Tipo { get; set; }
        public string Livello { get; set; }
        public int NumeroLivello { get; set; }

        public Scheda()
        {
            // Created here so the load methods can call AddRange on it without a null check.
            Esercizi = new List<string>();
        }

        /// <summary>
        /// Appends each day's string in list order; when ElencoEsercizi is still null the first +=
        /// yields just that day's string, and a second call appends again instead of starting over.
        /// </summary>
        public void ParserEsercizi(List<Giorno> g)
        {
            foreach (Giorno e in g)
            {
                ElencoEsercizi += e.GetStringaGiorno();
            }
        }

        public void ParserEserciziTuttiIGiorni(Giorno g)
        {
            // Handles one day per call and strips every '$', so a day string "a$b$" is appended as
            // "ab".
            ElencoEserciziTuttiIGiorni += g.GetStringaGiorno().Replace("$","");
        }

        /// <summary>
        /// Inserts the programme as a new row and returns an empty string on success, a fixed
        /// message on a duplicate key, or the MySQL error number and text otherwise.
        /// </summary>
        public string Upload()
        {
            string errore = "";
            MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                // A connection built on the line above is in the Closed state, so this branch is
                // always taken.
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    string sql = "INSERT INTO Schede(NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Esercizi,EserciziTuttiIGiorni,Istruttore)" +
                        "VALUES (@NumeroTessera,@NumeroProgramma,@DataInizio,@DataFine,@Obiettivo,@NumeroSedute,@Esercizi,@EserciziTuttiIGiorni,@Istruttore)";
                    MySqlCommand command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@numeroTessera", NumeroTessera);
                    command.Parameters.AddWithValue("@NumeroProgramma", NumeroProgramma);
                    command.Parameters.AddWithValue("@DataInizio", DataInizio);
                    command.Parameters.AddWithValue("@DataFine", DataFine);
                    command.Parameters.AddWithValue("@Obiettivo", Obiettivo);
                    command.Parameters.AddWithValue("@NumeroSedute", NumeroSedute);
                    command.Parameters.AddWithValue("@Esercizi", ElencoEsercizi);
                    command.Parameters.AddWithValue("@EserciziTuttiIGiorni", ElencoEserciziTuttiIGiorni);
                    // The instructor column gets the logged-in account's card number turned into a
                    // string, not the Istruttore property.
                    command.Parameters.AddWithValue("@Istruttore", MenuPage.mioAccount.NumeroTessera + "");
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                // A duplicate key means that this card and programme number pair
                // is already stored.
                if(ex.Number == (int)MySqlErrorCode.DuplicateKeyEntry)
                {
                    errore = "Programma duplicato nel database";
                }
                else
                    errore = "Errore "+ex.Number + ": " + ex.Message;
            }
            finally
            {
                conn.Close();
            }
            return errore;
        }

        /// <summary>
        /// Rewrites the row matching card and programme number, then runs a second statement on the
        /// same connection with no transaction, so if the second fails the first stays applied.
        /// </summary>
        public string Update()
        {
            string errore = "";
            MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    string sql = "UPDATE Schede SET DataInizio=@DataInizio,DataFine=@DataFine,Obiettivo=@Obiettivo,NumeroSedute=@NumeroSedute,Esercizi=@Esercizi,EserciziTuttiIGiorni=@EserciziTuttiIGiorni,Istruttore=@Istruttore" +
                        " WHERE NumeroTessera=@numeroTessera AND NumeroProgramma=@numeroProgramma";
                    MySqlCommand command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@numeroTessera", NumeroTessera);
                    command.Parameters.AddWithValue("@NumeroProgramma", NumeroProgramma);
                    command.Parameters.AddWithValue("@DataInizio", DataInizio);
                    command.Parameters.AddWithValue("@DataFine", DataFine);
                    command.Parameters.AddWithValue("@Obiettivo", Obiettivo);
                    command.Parameters.AddWithValue("@NumeroSedute", NumeroSedute);
                    command.Parameters.AddWithValue("@Esercizi", ElencoEsercizi);
                    command.Parameters.AddWithValue("@EserciziTuttiIGiorni", ElencoEserciziTuttiIGiorni);
                    command.Parameters.AddWithValue("@Istruttore", MenuPage.mioAccount.NumeroTessera + "");
                    command.ExecuteNonQuery();
                    // Clears the renewal flag on every programme of this card, not only on the one
                    // just updated.
                    sql = "UPDATE Schede SET Rinnovare=0 WHERE NumeroTessera=@numeroTessera";
                    command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@numeroTessera", NumeroTessera);
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                errore = "Errore " + ex.Number + ": " + ex.Message;
            }
            finally
            {
                conn.Close();
            }
            return errore;
        }

        /// <summary>
        /// Loads the card's highest-numbered programme whose start date is not after now; with
        /// programmes 1 and 2 already started and 3 starting tomorrow, it loads 2. If no row
        /// matches, the properties keep their earlier values.
        /// </summary>
        public string LoadScheda(int idTesserato)
        {
            string errore = "";
            MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    string sql = "SELECT * FROM Schede WHERE NumeroTessera=@numeroTessera AND DataInizio<=@dataAttuale ORDER BY NumeroProgramma DESC LIMIT 1";
                    MySqlCommand command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@numeroTessera", idTesserato);
                    command.Parameters.AddWithValue("@dataAttuale", DateTime.Now);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position, so this depends on the column order
                            // that SELECT * returns: card, programme, start, end, goal, sessions,
                            // exercises, all-days exercises, instructor, renewal flag.
                            NumeroTessera = (int)reader[0];
                            NumeroProgramma = (int)reader[1];
                            DataInizio = (DateTime)reader[2];
                            DataInizioFormattata = DataInizio.ToString("dd/MM/yyyy");
                            DataFine = (DateTime)reader[3];
                            DataFineFormattata = DataFine.ToString("dd/MM/yyyy");
                            Obiettivo = (string)reader[4];
                            NumeroSedute = (int)reader[5];
                            // Only the two exercise columns and the instructor column are checked
                            // for DBNull; a NULL in any other column makes its cast throw
                            // InvalidCastException, which is not caught here.
                            if (reader[6] != null && reader[6] != System.DBNull.Value)
                            {
                                ElencoEsercizi = (string)reader[6];
                            }
                            if (reader[7] != null && reader[7] != System.DBNull.Value)
                            {
                                ElencoEserciziTuttiIGiorni = (string)reader[7];
                            }
                            if (reader[8] != null && reader[8] != System.DBNull.Value)
                            {
                                Istruttore = (string)reader[8];
                            }
                            Rinnovare = (bool)reader[9];
                        }
                    }
                    // A second query on the same connection turns the instructor's card number,
                    // read as text, into a display name.
                    sql = "SELECT Nome,Cognome FROM Tesserati WHERE NumeroTessera=@idIstruttore";
                    command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@idIstruttore", Istruttore);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            NomeIstruttore = (string)reader[0] + " " + (string)reader[1];
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                errore = "Errore " + ex.Number + ": " + ex.Message;
            }
            finally
            {
                // This also runs after a database error, so Esercizi is filled from whatever
                // ElencoEsercizi holds at that point; for example "a$b$" adds "a", "b" and a
                // trailing empty entry.
                if (ElencoEsercizi != null)
                {
                    Esercizi.AddRange(ElencoEsercizi.Split('$'));
                }
                conn.Close();
            }
            return errore;
        }

        /// <summary>
        /// Same as LoadScheda, but picks the programme by its number, regardless of its start
        /// date.
        /// </summary>
        public string LoadSchedaNumeroX(int idTesserato, int numeroProgramma)
        {
            string errore = "";
            MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    // Matches both key columns, so at most the one row with that card and
                    // programme pair is read; if none exists, the fields stay unchanged and the
                    // name lookup still runs.
                    string sql = "SELECT * FROM Schede WHERE NumeroTessera=@numeroTessera AND NumeroProgramma=@numeroProgramma";
                    MySqlCommand command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@numeroTessera", idTesserato);
                    command.Parameters.AddWithValue("@numeroProgramma", numeroProgramma);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            NumeroTessera = (int)reader[0];
                            NumeroProgramma = (int)reader[1];
                            DataInizio = (DateTime)reader[2];
                            DataInizioFormattata = DataInizio.ToString("dd/MM/yyyy");
                            DataFine = (DateTime)reader[3];
                            DataFineFormattata = DataFine.ToString("dd/MM/yyyy");
                            Obiettivo = (string)reader[4];
                            NumeroSedute = (int)reader[5];
                            if (reader[6] != null && reader[6] != System.DBNull.Value)
                            {
                                ElencoEsercizi = (string)reader[6];
                            }
                            if (reader[7] != null && reader[7] != System.DBNull.Value)
                            {
                                ElencoEserciziTuttiIGiorni = (string)reader[7];
                            }
                            if (reader[8] != null && reader[8] != System.DBNull.Value)
                            {
                                Istruttore = (string)reader[8];
                            }
                            Rinnovare = (bool)reader[9];
                        }
                    }
                    sql = "SELECT Nome,Cognome FROM Tesserati WHERE NumeroTessera=@idIstruttore";
                    command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@idIstruttore", Istruttore);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            NomeIstruttore = (string)reader[0] + " " + (string)reader[1];
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                errore = "Errore " + ex.Number + ": " + ex.Message;
            }
            finally
            {
                // Same splitting as in LoadScheda; calling either load method twice on one object
                // adds the entries a second time.
                if (ElencoEsercizi != null)
                {
                    Esercizi.AddRange(ElencoEsercizi.Split('$'));
                }
                conn.Close();
            }
            return errore;
        }

        /// <summary>
        /// Returns the preset programmes for a given sex, goal and session count, ordered from the
        /// lowest level. On a MySqlException it returns the list built so far, possibly empty,
        /// instead of an error message.
        /// </summary>
        public static List<Scheda> LoadSchedaPreimpostata(string sesso, string obiettivo, string numeroSedute)
        {
            List<Scheda> schede = new List<Scheda>();
            MySqlConnection conn = new MySqlConnection(App.GetDatabaseParams());

            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    string sql = "SELECT * FROM SchedePredefinite WHERE Sesso=@sesso AND Obiettivo=@obiettivo AND NumeroSedute=@numeroSedute ORDER BY NumeroLivello ASC";
                    MySqlCommand command = new MySqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@sesso", sesso);
                    command.Parameters.AddWithValue("@Obiettivo", obiettivo);
               
                    command.Parameters.AddWithValue("@numeroSedute", numeroSedute);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is skipped and the other columns are read by position; card
                            // number, programme number and dates stay at their defaults, and a
                            // NULL in column 5 or 6 throws on the cast.
                            Scheda s = new Scheda{
                                Obiettivo = (string)reader[1],
                                Livello = (string)reader[2],
                                NumeroSedute = (int)reader[3],
                                NumeroLivello = (int)reader[4],
                                ElencoEsercizi = (string)reader[5],
                                ElencoEserciziTuttiIGiorni = (string)reader[6]
                            };
                            // Splits without a null check, relying on column 5 having been cast to
                            // a string on the line above.
                            s.Esercizi.AddRange(s.ElencoEsercizi.Split('$'));
                            schede.Add(s);
                        }
                    }

                }
            }
            catch (MySqlException)
            {
                return schede;
            }
            finally
            {
                conn.Close();
            }
            return schede;
        }
    }

  
}
