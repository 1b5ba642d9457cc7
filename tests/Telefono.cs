using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenbeRo.Tests
{
    // Drives the app through the console host, as a user would, against the test database
    // (ZENBERO_DB, else the local zenbero_test that src/Database/setup.sh creates).
    public abstract class Telefono
    {
        static Telefono()
        {
            if (Environment.GetEnvironmentVariable("ZENBERO_DB") == null)
                Environment.SetEnvironmentVariable("ZENBERO_DB", "server=localhost;Port=3306;database=zenbero_test;User Id=zenbero;Password=zenbero;charset=utf8");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "zenbero-test-" + Environment.ProcessId));
        }

        // Every test starts from an empty gym: no members, bookings or saved sign-in.
        protected Telefono()
        {
            foreach (var tabella in new[] { "Tesserati", "Schede", "SchedePredefinite", "PrenotazioniOggi", "PrenotazioniDomani", "Esercizi", "Avvisi", "Servizi", "GiorniChiusura" })
                Sql("DELETE FROM " + tabella);
            Settings.TesseraSalvata = Settings.ChiaveSalvata = "";
        }

        // Runs the host on these input lines and returns all that it printed.
        protected static string Usa(params string[] righe)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var schermo = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", righe) + "\n"));
            Console.SetOut(schermo);
            try { Host.Programma.Main(); }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return schermo.ToString();
        }

        // The lines that sign in with card number and password.
        protected static string[] Accedi(int tessera, string password = "pw") =>
            new[] { "scrivi 1 " + tessera, "scrivi 2 " + password, "tocca Login" };

        protected static void Tesserato(int tessera, string ruolo = "5", string password = "pw", string cognome = "Rossi", string nome = "Mario", int? istruttore = null, DateTime? scadenza = null)
        {
            Sql("INSERT INTO Tesserati (NumeroTessera,Cognome,Nome,Password,DataNascita,CodiceFiscale,Ruolo,Istruttore,ScadenzaAbbonamento) " +
                "VALUES (@t,@c,@n,@p,'1990-03-15','RSSMRA90C15H501X',@r,@i,@s)",
                ("@t", tessera), ("@c", cognome), ("@n", nome), ("@p", Password.Cifra(password)), ("@r", ruolo), ("@i", istruttore?.ToString()), ("@s", scadenza ?? DateTime.Today.AddYears(1)));
        }

        protected static object Sql(string sql, params (string nome, object valore)[] parametri)
        {
            using var con = new MySqlConnection(App.GetDatabaseParams());
            con.Open();
            var cmd = new MySqlCommand(sql, con);
            foreach (var p in parametri)
                cmd.Parameters.AddWithValue(p.nome, p.valore);
            return cmd.ExecuteScalar();
        }
    }
}
