/*
 * End-to-end tests of sign-in and the account pages. Each test seeds members with Tesserato, runs
 * console commands through Usa and checks the printed screen text it returns, plus
 * Settings.ChiaveSalvata and database values read back with Sql. Accedi supplies sign-in commands
 * for a card number and an optional password. Commands reach a control by its number on the last
 * screen or by its label text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenbeRo.Tests
{
    // Sign-in, Ricordami, password recovery, the menu of each role, Profilo, Corsi and Contatti.
    public class AccessoTests : Telefono
    {
        /// <summary>
        /// Menu labels in the order OgniVoceDelMenuApreLaSuaPagina taps them. Its titoli array must
        /// stay aligned with this one, entry by entry.
        /// </summary>
        static readonly string[] Voci = { "Notifiche", "Nuovi tesserati", "Schede", "Prenota Allenamento", "Prenotazioni", "Elenco Tesserati",
            "Registrazione", "Amministrazione", "Scheda Personale", "Avvisi", "Norme Igienico Sanitarie", "Profilo", "Promozioni", "Calendario",
            "Corsi", "Servizi", "Contatti" };
        // From the start page, Profilo's "Cambia password" from pw to nuova.
        static readonly string[] CambiaPw = { "menu", "tocca Profilo", "tocca Cambia password", "scrivi 1 pw", "scrivi 2 nuova", "scrivi 3 nuova", "tocca 4" };

        [Fact]
        public void RicordamiAccedeAllAvvioSeguenteFinoAlLogout()
        {
            Tesserato(1, ruolo: "2", password: "segreta");

            // Field 3 is tapped before Login. SenzaRicordamiNullaResta signs in the same way
            // without that tap and nothing is kept, so this tap is what makes the session
            // remembered.
            Usa("scrivi 1 1", "scrivi 2 segreta", "tocca 3", "tocca Login");
            string salvata = Settings.ChiaveSalvata;
            string avvio = Usa("menu", "tocca Logout");
            // Usa with no commands prints the first screen of a fresh start, which is how these
            // tests check what a later launch would show.
            string dopoLogout = Usa();

            // The saved key must not be the plain password.
            Assert.NotEqual("segreta", salvata);
            Assert.StartsWith("\n==== Notifiche", avvio);
            Assert.Contains("> tocca Logout\n\n==== Palestra Demo", avvio);
            Assert.StartsWith("\n==== Palestra Demo", dopoLogout);
            // what the database keeps, or a key no longer valid, signs no one in
            Settings.ChiaveSalvata = (string)Sql("SELECT Password FROM Tesserati WHERE NumeroTessera=1");
            Assert.StartsWith("\n==== Palestra Demo", Usa());
        }

        [Fact]
        public void SenzaRicordamiNullaResta()
        {
            Tesserato(1, password: "segreta");

            Usa("scrivi 1 1", "scrivi 2 segreta", "tocca Login");

            // Without the remembered sign-in, a fresh start opens the sign-in page with the
            // Username field empty.
            Assert.StartsWith("\n==== Palestra Demo\nimmagine: logo_elite.png\n[1] Username: \n", Usa());
        }

        [Fact]
        public void RecuperaPasswordMostraLaPasswordSoloConDatiGiusti()
        {
            Tesserato(8, password: "ricordata");
            string[] apri = { "tocca Recupera password" };

            // The new password is cut from the recovery alert as the 8 characters that follow its
            // message text.
            string nuova = Usa(apri.Concat(new[] { "scrivi 1 8", "scrivi 2 rssmra90c15h501x", "tocca 3" }).ToArray()).Split("*** Recupera password: La tua nuova password è: ")[1].Substring(0, 8);
            Assert.Contains("==== Prenota un allenamento", Usa(Accedi(8, nuova)));
            // Once recovery has replaced the old password, it no longer signs in.
            Assert.Contains("I dati non sono corretti", Usa(Accedi(8, "ricordata")));
            Assert.Contains("*** Errore: I dati non sono corretti\n", Usa(apri.Concat(new[] { "scrivi 1 8", "scrivi 2 XXXXXX90C15H501X", "tocca 3" }).ToArray()));
            // Only the card field is filled, so the blank-field check fires before any query runs.
            Assert.Contains("*** Errore: Inserire tutti i campi", Usa(apri.Concat(new[] { "scrivi 1 8", "tocca 3" }).ToArray()));
        }

        /// <summary>
        /// Each row gives a role code, the title of the first page after sign-in, and the
        /// comma-separated entries of Voci that role must not see. An empty string hides nothing.
        /// </summary>
        [Theory]
        [InlineData("0", "Scheda Personale", "")]
        [InlineData("1", "Notifiche", "Corsi")]
        [InlineData("2", "Notifiche", "Corsi")]
        [InlineData("3", "Prenotazioni", "Scheda Personale,Schede,Notifiche,Prenota Allenamento,Corsi,Nuovi tesserati,Amministrazione")]
        [InlineData("4", "Notifiche", "Registrazione,Prenotazioni,Elenco Tesserati,Amministrazione,Corsi")]
        [InlineData("5", "Prenota un allenamento", "Notifiche,Nuovi tesserati,Schede,Registrazione,Prenotazioni,Elenco Tesserati,Amministrazione,Corsi")]
        public void OgniRuoloVedeIlSuoMenuEParteDallaSuaPagina(string ruolo, string inizio, string nascoste)
        {
            Tesserato(1, ruolo: ruolo);

            string schermo = Usa(Accedi(1).Append("menu").ToArray());

            Assert.Contains("> tocca Login\n\n==== " + inizio + "\n", schermo);
            // Only the last menu printed is checked, so earlier screens in the output don't count.
            string menu = schermo.Substring(schermo.LastIndexOf("==== Menu"));
            // Each entry must show as <entry> exactly when it is missing from nascoste. A flagged
            // entry printed as <Notifiche (Nuove)> would not count as <Notifiche> here.
            foreach (string voce in Voci)
                Assert.Equal(!nascoste.Split(',').Contains(voce), menu.Contains("<" + voce + ">"));
        }

        [Fact]
        public void OgniVoceDelMenuApreLaSuaPagina()
        {
            Tesserato(1, ruolo: "0");
            string[] titoli = { "Notifiche", "Nuovi Tesserati", "Crea Nuovo Programma", "Prenota un allenamento", "Prenotazioni", "Elenco Tesserati",
                "Registrazione Nuovi Tesserati", "Amministrazione", "Scheda Personale", "Bacheca Avvisi", "Norme Igienico Sanitarie", "Il Mio Profilo",
                "Promozione In Corso", "Calendario Di Apertura", "I Nostri Corsi", "Servizi Offerti", "I Nostri Contatti" };

            string schermo = Usa(Accedi(1).Concat(Voci.SelectMany(v => new[] { "menu", "tocca " + v })).ToArray());

            // Skip(2) drops the text before the first tap and the text after the first tap, so it
            // lines up only while Accedi(1) issues a single tocca command. In each remaining part,
            // the first header after the tap is the page the menu entry opened.
            var aperte = schermo.Split("> tocca ").Skip(2).Select(parte => parte.Split("\n==== ")[1].Split('\n')[0]).ToArray();
            Assert.Equal(titoli, aperte);
        }

        [Fact]
        public void LeNotificheNuoveSonoSegnalateNelMenu()
        {
            Tesserato(1, ruolo: "1");
            Tesserato(2, ruolo: "5");
            Assert.Contains("<Notifiche>", Usa(Accedi(1).Append("menu").ToArray()));

            // Setting RichiestaCambioIstruttore on member 2 is what turns the menu entry of member
            // 1 (role 1) into Notifiche (Nuove).
            Sql("UPDATE Tesserati SET RichiestaCambioIstruttore=1 WHERE NumeroTessera=2");

            Assert.Contains("<Notifiche (Nuove)>", Usa(Accedi(1).Append("menu").ToArray()));
        }

        [Fact]
        public void ProfiloSalvaLaNuovaImmagine()
        {
            Tesserato(5);
            string foto = Path.GetTempFileName();
            // Five known bytes let the test compare the saved image exactly. The profile then
            // shows it as "5 byte", the length Schermo prints for a stream image.
            File.WriteAllBytes(foto, new byte[] { 1, 2, 3, 4, 5 });

            // The bare path after the tap is the input line the app reads as the chosen file.
            string schermo = Usa(Accedi(5).Concat(new[] { "menu", "tocca Profilo", "tocca Modifica immagine profilo", foto, "tocca Salva" }).ToArray());

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Sql("SELECT ImmagineProfilo FROM Tesserati WHERE NumeroTessera=5"));
            Assert.Contains("==== Il Mio Profilo\nMario Rossi\nimmagine: 5 byte", schermo);
        }

        [Theory]
        [InlineData("pw", "a b", "a b", "*** Errore: La password non può contenere spazi")]
        [InlineData("pw", "nuova", "altra", "*** Errore: Le password non corrispondono")]
        [InlineData("sbagliata", "nuova", "nuova", "*** Errore: La vecchia password non corrisponde")]
        [InlineData("pw", null, null, "*** Errore: Inserire tutti i campi")]
        public void CambiaPasswordRifiutaDatiSbagliati(string vecchia, string nuova, string conferma, string avviso)
        {
            Tesserato(5);
            string salvata = (string)Sql("SELECT Password FROM Tesserati WHERE NumeroTessera=5");
            string[] campi = { "scrivi 1 " + vecchia, "scrivi 2 " + nuova, "scrivi 3 " + conferma };

            // A field whose value is null becomes "scrivi N " with a trailing space and is
            // dropped, so that field stays blank. Tapping 4 confirms.
            string schermo = Usa(Accedi(5).Concat(new[] { "menu", "tocca Profilo", "tocca Cambia password" }).Concat(campi.Where(c => !c.EndsWith(" "))).Append("tocca 4").ToArray());

            Assert.Contains(avviso, schermo);
            // A rejected change must leave the stored password exactly as it was.
            Assert.Equal(salvata, Sql("SELECT Password FROM Tesserati WHERE NumeroTessera=5"));
        }

        [Fact]
        public void CambiaPasswordValeAlProssimoAccesso()
        {
            Tesserato(5);

            Assert.Contains("*** Password modificata", Usa(Accedi(5).Concat(CambiaPw).ToArray()));
            // A change made without the remembered sign-in leaves the saved key empty.
            Assert.Equal("", Settings.ChiaveSalvata);
            Assert.Contains("==== Prenota un allenamento", Usa(Accedi(5, "nuova")));
            // The stored form of the password must not contain the plain new password.
            Assert.DoesNotContain("nuova", (string)Sql("SELECT Password FROM Tesserati WHERE NumeroTessera=5"));

            Tesserato(6);
            // Member 6 signs in with field 3 tapped and then changes password. The fresh start
            // below must still open signed in on the booking page.
            Usa(new[] { "scrivi 1 6", "scrivi 2 pw", "tocca 3", "tocca Login" }.Concat(CambiaPw).ToArray());
            LoginPage.tesserato = null; // the next start is a new process, signed in as nobody yet

            Assert.StartsWith("\n==== Prenota un allenamento", Usa());
        }

        [Fact]
        public void IlCambioIstruttoreSiChiedeUnaVoltaDopoPiuSchede()
        {
            Tesserato(9, ruolo: "4");
            Tesserato(5, istruttore: 9);
            string[] profilo = Accedi(5).Concat(new[] { "menu", "tocca Profilo" }).ToArray();
            // With only one card, the request button shows but is disabled.
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Istruttore) VALUES (5,1,'2026-01-01','2026-02-01','Massa',3,'9')");
            Assert.Contains("[3] <Richiedi cambio istruttore> (disabilitato)", Usa(profilo));

            // A second card enables the request. The first tap sends it, and the second tap must
            // be refused as already sent.
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Istruttore) VALUES (5,2,'2026-02-01','2026-03-01','Massa',3,'9')");
            string schermo = Usa(profilo.Concat(new[] { "tocca Richiedi cambio istruttore", "tocca Richiedi cambio istruttore" }).ToArray());

            Assert.Contains("*** Richiesta inviata", schermo);
            Assert.Contains("*** Errore: Richiesta già inviata", schermo);
            Assert.Equal(true, Sql("SELECT RichiestaCambioIstruttore FROM Tesserati WHERE NumeroTessera=5"));
            // A member with role 2 sees no request button at all.
            Tesserato(1, ruolo: "2");
            Assert.DoesNotContain("Richiedi cambio istruttore", Usa(Accedi(1).Concat(new[] { "menu", "tocca Profilo" }).ToArray()));
        }

        [Fact]
        public void RicaricaDatiPersonaliRileggeLAccount()
        {
            Tesserato(5);

            Usa(Accedi(5).Concat(CambiaPw).Concat(new[] { "indietro", "tocca Ricarica dati personali" }).ToArray());

            // After the change and the reload, MenuPage.mioAccount must hold the stored form of
            // the new password.
            Assert.True(Password.Corrisponde("nuova", MenuPage.mioAccount.Password));
        }

        [Fact]
        public void CorsiEContatti()
        {
            Tesserato(5, ruolo: "0");

            // Instagram and the phone number are tapped by their row text. The asserts expect the
            // link to open and the number to be dialled without its slash.
            string schermo = Usa(Accedi(5).Concat(new[] { "menu", "tocca Corsi", "menu", "tocca Contatti", "tocca Instagram", "tocca 0123/4567890" }).ToArray());

            Assert.Contains("==== I Nostri Corsi\n!Pagina in costruzione!", schermo);
            Assert.Contains("[1] riga: Facebook\n[2] riga: Instagram\n[3] riga: YouTube\n[4] riga: www.palestra.example\n[5] riga: 0123/4567890", schermo);
            Assert.Contains("Apertura di https://www.instagram.com/examplegym/?hl=it", schermo);
            Assert.Contains("Chiamata al numero 01234567890", schermo);
        }
    }
}
