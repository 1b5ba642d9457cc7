/*
 * Books for members and reception against the real clock, so tests that need an open slot take it
 * from Libera and return early when none exists or when Mezzanotte holds. Bookings are rows in
 * PrenotazioniOggi or PrenotazioniDomani, one per member, with a column per slot start time set to
 * 1 when booked.
 */
using System;
using System.Linq;
using Xunit;

namespace ZenbeRo.Tests
{
    // Bookings: the member's own, the reception's view of each slot, trials and the midnight
    // switch. Where the clock matters, the tests take a day and slot valid when they run.
    public class PrenotazioniTests : Telefono
    {
        /// <summary>
        /// Ten 90-minute slots from 07:00 to 22:00; the first five characters of each name a
        /// booking-table column.
        /// </summary>
        static readonly string[] Fasce = { "07:00-08:30", "08:30-10:00", "10:00-11:30", "11:30-13:00", "13:00-14:30", "14:30-16:00", "16:00-17:30", "17:30-19:00", "19:00-20:30", "20:30-22:00" };

        public PrenotazioniTests()
        {
            Tesserato(5, cognome: "Verdi", nome: "Luca");
        }

        /// <summary>
        /// On Saturday only 08:30 to 19:00 counts, seven slots, and indices refer to this shorter
        /// list, so index 0 is 08:30.
        /// </summary>
        static string[] Fasce_(DateTime giorno) => giorno.DayOfWeek == DayOfWeek.Saturday ? Fasce.Skip(1).Take(7).ToArray() : Fasce;

        // A day and slot that can be booked now: tomorrow's first slot, unless tomorrow is Sunday;
        // then today's first slot not yet begun (none on a Saturday evening).
        static (DateTime giorno, int fascia) Libera()
        {
            DateTime domani = DateTime.Today.AddDays(1);
            if (domani.DayOfWeek != DayOfWeek.Sunday) return (domani, 0);
            // Reached only on Saturday. At 09:40 the start hours read 8, 10, 11 and so on; the
            // first not below 9 is 10, index 1. From 18:00 nothing qualifies and FindIndex gives
            // -1.
            return (DateTime.Today, Array.FindIndex(Fasce_(DateTime.Today), f => int.Parse(f.Substring(0, 2)) >= DateTime.Now.Hour));
        }

        /// <summary>
        /// True within three minutes either side of midnight, when booking is refused.
        /// </summary>
        static bool Mezzanotte() => DateTime.Now.TimeOfDay > new TimeSpan(23, 57, 0) || DateTime.Now.TimeOfDay < new TimeSpan(0, 3, 0);

        static string Tabella(DateTime giorno) => giorno == DateTime.Today ? "PrenotazioniOggi" : "PrenotazioniDomani";

        /// <summary>
        /// Types the date as dd/MM/yyyy into control 1, picks the slot index in control 2 and taps
        /// Prenota, then runs any further steps.
        /// </summary>
        static string Prenota(int tessera, DateTime giorno, int fascia, params string[] dopo) =>
            Usa(Accedi(tessera).Concat(new[] { "data 1 " + giorno.ToString("dd/MM/yyyy"), "scegli 2 " + fascia, "tocca Prenota" }).Concat(dopo).ToArray());

        [Fact]
        public void PrenotaSalvaEMostraLaPrenotazione()
        {
            var (giorno, fascia) = Libera();
            // Seeded before the early return so member 5 always has today's 20:30 booking, listed
            // as row 4, which also blocks a second booking today.
            Sql("INSERT INTO PrenotazioniOggi (NumeroTessera,`20:30`,Nome) VALUES (5,1,'Verdi Luca')");
            if (fascia < 0) return;

            string schermo = Prenota(5, giorno, fascia);

            Assert.Contains("LE TUE PRENOTAZIONI\n[4] riga: Allenamento prenotato per data: " + DateTime.Today.ToString("dd/MM") + ", 20:30-22:00\n", schermo);
            string slot = Fasce_(giorno)[fascia];
            if (Mezzanotte())
            {
                Assert.Contains("Impossibile prenotarsi a cavallo della mezzanotte", schermo);
                return;
            }
            // Libera gives today only on Saturdays, and today is already booked.
            if (giorno == DateTime.Today)
            {
                Assert.Contains("*** Errore: Impossibile prenotarsi due volte per lo stesso giorno", schermo);
                return;
            }
            Assert.Contains("*** Prenotazione avvenuta: Prenotazione avvenuta per il " + giorno.ToString("dd/MM/yyyy") + " alle " + slot.Substring(0, 5), schermo);
            Assert.Contains("[5] riga: Allenamento prenotato per data: " + giorno.ToString("dd/MM") + ", " + slot + "\n", schermo);
            // The column is the slot start, for example `07:00` for weekday index 0.
            Assert.Equal(1, Sql("SELECT `" + slot.Substring(0, 5) + "` FROM " + Tabella(giorno) + " WHERE NumeroTessera=5"));
        }

        [Fact]
        public void LeFasceSeguonoIlGiornoEOggiLOraPassata()
        {
            foreach (DateTime giorno in new[] { DateTime.Today, DateTime.Today.AddDays(1) })
            {
                string schermo = Usa(Accedi(5).Concat(new[] { "data 1 " + giorno.ToString("dd/MM/yyyy"), "scegli 2 0" }).ToArray());
                // Keeps only the screen after the last step, from its final heading.
                string ultimo = schermo.Substring(schermo.LastIndexOf("==== "));
                if (giorno.DayOfWeek == DayOfWeek.Sunday)
                {
                    Assert.Contains("[3] <Prenota> (disabilitato)", ultimo);
                    Assert.Contains(" } (disabilitato)\n", ultimo);
                    continue;
                }
                Assert.Contains("{ " + string.Join("  ", Fasce_(giorno).Select((f, i) => "(" + i + ") " + f)) + " }\n", ultimo);
                // Disabled only for today and only when the first slot's start hour is below the
                // current hour: a weekday at 08:15 has 7 below 8, so disabled.
                bool passata = giorno == DateTime.Today && int.Parse(Fasce_(giorno)[0].Substring(0, 2)) < DateTime.Now.Hour;
                Assert.Equal(passata, ultimo.Contains("[3] <Prenota> (disabilitato)"));
            }
        }

        [Theory]
        [InlineData("chiuso", "Impossibile prenotarsi per la data selezionata")]
        [InlineData("scaduto", "Il tuo abbonamento è scaduto da oltre una settimana")]
        [InlineData("pieno", "Fascia selezionata già piena")]
        public void PrenotaRifiutaGiorniChiusiAbbonamentiScadutiEFascePiene(string caso, string avviso)
        {
            var (giorno, fascia) = Libera();
            if (fascia < 0 || Mezzanotte()) return;
            if (caso == "chiuso") Sql("INSERT INTO GiorniChiusura VALUES (@g)", ("@g", giorno));
            if (caso == "scaduto") Sql("UPDATE Tesserati SET ScadenzaAbbonamento=@s", ("@s", DateTime.Today.AddDays(-8)));
            // Seventy other members, cards 100 to 169, fill the chosen slot.
            for (int i = 0; caso == "pieno" && i < 70; i++)
                Sql("INSERT INTO " + Tabella(giorno) + " (NumeroTessera,`" + Fasce_(giorno)[fascia].Substring(0, 5) + "`) VALUES (@t,1)", ("@t", 100 + i));

            Assert.Contains("*** Errore: " + avviso, Prenota(5, giorno, fascia));
            // Whatever the refusal, member 5 gets no row.
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM " + Tabella(giorno) + " WHERE NumeroTessera=5"));
        }

        [Fact]
        public void DisdiciTogliePrenotazioniNonAncoraEffettuate()
        {
            Sql("INSERT INTO PrenotazioniOggi (NumeroTessera,`07:00`,Checked,Nome) VALUES (5,1,1,'Verdi Luca')");
            Sql("INSERT INTO PrenotazioniDomani (NumeroTessera,`07:00`,Nome) VALUES (5,1,'Verdi Luca')");

            // Row 4 is today's booking, already checked in, so it stays; row 5 is tomorrow's and
            // is deleted.
            string schermo = Usa(Accedi(5).Concat(new[] { "tocca 4", "DISDICI", "tocca 5", "DISDICI" }).ToArray());

            Assert.Contains("*** Errore: Impossibile disdire un allenamento già effettuato", schermo);
            Assert.Contains("*** Conferma: Prenotazione eliminata", schermo);
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM PrenotazioniOggi"));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM PrenotazioniDomani"));

            // on a phone whose dates are month first
            Sql("UPDATE PrenotazioniOggi SET Checked=0");
            // Cleared in finally so a failed step cannot leave other tests running under the other
            // culture.
            Environment.SetEnvironmentVariable("ZENBERO_LINGUA", "en-US");
            try { schermo = Usa(Accedi(5).Concat(new[] { "tocca 4", "DISDICI" }).ToArray()); }
            finally { Environment.SetEnvironmentVariable("ZENBERO_LINGUA", null); }
            Assert.Contains("*** Conferma: Prenotazione eliminata", schermo);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM PrenotazioniOggi"));
        }

        [Fact]
        public void LaReceptionVedeOgniFasciaConPrenotatiEPresenti()
        {
            Tesserato(3, ruolo: "3");
            // Member 7 has only 19:00, so today totals 3 rows while 07:00 counts 2 booked and 1
            // present.
            Sql("INSERT INTO PrenotazioniOggi (NumeroTessera,`07:00`,Checked,Nome) VALUES (5,1,1,'Verdi Luca'),(6,1,0,'Blu Ada'),(7,NULL,0,'Neri Ugo')");
            Sql("UPDATE PrenotazioniOggi SET `19:00`=1 WHERE NumeroTessera=7");
            Sql("INSERT INTO PrenotazioniDomani (NumeroTessera,`11:30`,Nome) VALUES (5,1,'Verdi Luca')");

            // Role "3" is the receptionist. Today's ten slots are rows 1 to 10, so 14 is
            // tomorrow's 11:30.
            string schermo = Usa(Accedi(3).Append("tocca 14").ToArray());

            Assert.Contains("OGGI (totali 3)\n Orario\n Prenotati\n Presenti\n[1] riga: 07:00 - 08:30 | 2 | 1\n", schermo);
            Assert.Contains("[9] riga: 19:00 - 20:30 | 1 | 0\n", schermo);
            Assert.Contains("DOMANI (totali 1)\n Orario\n Prenotati\n Presenti\n[11] riga: 07:00 - 08:30 | 0 | 0\n", schermo);
            Assert.Contains("[14] riga: 11:30 - 13:00 | 1 | 0\n", schermo);
            Assert.Contains("> tocca 14\n\n==== Prenotazioni\n[1] <Aggiungi Prova>\n[2] cerca Cerca: \n Accesso\n Tessera\n Nome\n[3] riga: 5 | Verdi Luca\n    [4] casella: [ ]\n[5] <Disdici prenotazione>", schermo);
        }

        [Fact]
        public void InUnaFasciaSiSegnaLAccessoSiCercaESiDisdice()
        {
            Tesserato(3, ruolo: "3");
            Sql("INSERT INTO PrenotazioniDomani (NumeroTessera,`11:30`,Nome) VALUES (5,1,'Verdi Luca'),(6,1,'Blu Ada')");

            // Box 4 checks member 5 in. The filter bl keeps only Blu Ada; Disdici with nothing
            // chosen fails; clearing the filter brings back both rows, where 5 is Ada's row, and
            // Ada is removed.
            string schermo = Usa(Accedi(3).Concat(new[] { "tocca 14", "tocca 4", "scrivi 2 bl", "tocca Disdici prenotazione", "scrivi 2 ", "tocca 5", "tocca Disdici prenotazione" }).ToArray());

            Assert.Equal(1, Sql("SELECT Checked FROM PrenotazioniDomani WHERE NumeroTessera=5"));
            Assert.Contains("> scrivi 2 bl\n\n==== Prenotazioni\n[1] <Aggiungi Prova>\n[2] cerca Cerca: bl\n Accesso\n Tessera\n Nome\n[3] riga: 6 | Blu Ada\n    [4] casella: [ ]\n[5] <Disdici", schermo);
            Assert.Contains("*** Errore: Selezionare prima un elemento", schermo);
            Assert.Equal("5", Sql("SELECT GROUP_CONCAT(NumeroTessera) FROM PrenotazioniDomani"));

            // Tapping the box again sets Checked back to 0.
            Usa(Accedi(3).Concat(new[] { "tocca 14", "tocca 4" }).ToArray());
            Assert.Equal(0, Sql("SELECT Checked FROM PrenotazioniDomani WHERE NumeroTessera=5"));
        }

        [Fact]
        public void UnaProvaSiPrenotaConUnaTesseraTemporanea()
        {
            Tesserato(3, ruolo: "3");
            // The new trial is expected on 10001, one above the existing 10000.
            Sql("INSERT INTO PrenotazioniDomani (NumeroTessera,`11:30`,Nome) VALUES (10000,1,'Prova Vecchia')");

            // The first Prenota has only the surname and fails; the name is stored surname first.
            string schermo = Usa(Accedi(3).Concat(new[] { "tocca 14", "tocca Aggiungi Prova", "scrivi 1 Blu", "tocca Prenota", "scrivi 2 Ada", "tocca Prenota" }).ToArray());

            Assert.Contains("*** Errore: Compilare tutti i campi", schermo);
            Assert.Contains("*** Prenotazione avvenuta: Prenotazione avvenuta per il " + DateTime.Today.AddDays(1).ToString("dd/MM/yyyy") + " alle 11:30 - 13:00", schermo);
            Assert.Equal("Blu Ada", Sql("SELECT Nome FROM PrenotazioniDomani WHERE NumeroTessera=10001 AND `11:30`=1"));
        }

        [Fact]
        public void UnaProvaInUnaFasciaGiaIniziataNonSiPrenota()
        {
            Tesserato(3, ruolo: "3");

            // Control 1 is today's 07:00 slot: at 07:45 the hour is 7 and the button stays
            // enabled, at 08:10 it is disabled.
            string schermo = Usa(Accedi(3).Concat(new[] { "tocca 1", "tocca Aggiungi Prova" }).ToArray());

            Assert.Equal(DateTime.Now.Hour > 7, schermo.EndsWith("[3] <Prenota> (disabilitato)\n----\n"));
        }

        [Fact]
        public void AMezzanotteLePrenotazioniDiDomaniDiventanoDiOggi()
        {
            Sql("INSERT INTO PrenotazioniOggi (NumeroTessera,`07:00`,Nome) VALUES (6,1,'Blu Ada')");
            Sql("INSERT INTO PrenotazioniDomani (NumeroTessera,`11:30`,Nome) VALUES (5,1,'Verdi Luca')");

            // Tomorrow's rows replace today's, so Ada's booking disappears, and tomorrow is
            // emptied; the scheduled event that runs this call must be enabled.
            Sql("CALL CambioGiorno()");

            Assert.Equal("5 1", Sql("SELECT CONCAT_WS(' ',NumeroTessera,`11:30`) FROM PrenotazioniOggi"));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM PrenotazioniDomani"));
            Assert.Equal("CALL CambioGiorno()", Sql("SELECT EVENT_DEFINITION FROM information_schema.EVENTS WHERE EVENT_NAME='CambioGiornoPrenotazioni' AND STATUS='ENABLED'"));
        }
    }
}
