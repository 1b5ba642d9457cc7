/*
 * Exercises the programme editor as instructor 9 and the member and notification screens that read
 * the same Schede rows. Exercises are stored as text, with days in Esercizi each ending in $ and
 * every-day exercises in EserciziTuttiIGiorni; the constants are samples of that text, seeded
 * through Scheda and expected back after saving, and Editor opens the form for member 5.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenbeRo.Tests
{
    // Training programmes: the editor, its history, presets, exercises, the member's own programme
    // and the notifications that programmes and instructor changes raise.
    public class ProgrammiTests : Telefono
    {
        /// <summary>
        /// One Pettorali day; the member page shows it as Panca piana Prona Singola, image
        /// sbarra_6.png and 4x6 Rec. 90".
        /// </summary>
        const string Giorno = "Pettorali%Panca piana,Prona,Singola,6,4x6,,90£|$";
        const string Superset = "Gambe%Squat,Neutra,Doppia,3,5x5,2,£|$";
        /// <summary>
        /// No trailing $; it belongs in EserciziTuttiIGiorni.
        /// </summary>
        const string TuttiIGiorni = "Bicipiti%Curl,Supina,Singola,0,3x12,,60£|";

        public ProgrammiTests()
        {
            // Member 5's instructor is 9, and the three exercises give three muscle groups.
            Tesserato(9, ruolo: "4", cognome: "Neri", nome: "Ugo");
            Tesserato(5, cognome: "Verdi", nome: "Luca", istruttore: 9);
            foreach (var (nome, gruppo) in new[] { ("Panca piana", "Pettorali"), ("Squat", "Gambe"), ("Curl", "Bicipiti") })
                Sql("INSERT INTO Esercizi VALUES (@n,@g)", ("@n", nome), ("@g", gruppo));
        }

        /// <summary>
        /// Always member 5 with one session; istruttore defaults to 9.
        /// </summary>
        static void Scheda(int numero, DateTime inizio, DateTime fine, string esercizi, string tuttiIGiorni = "", string istruttore = "9", string obiettivo = "Massa")
        {
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Esercizi,EserciziTuttiIGiorni,Istruttore) " +
                "VALUES (5,@n,@i,@f,@o,1,@e,@t,@s)", ("@n", numero), ("@i", inizio), ("@f", fine), ("@o", obiettivo), ("@e", esercizi), ("@t", tuttiIGiorni), ("@s", istruttore));
        }

        /// <summary>
        /// An empty search lists all members; row 2 is Luca.
        /// </summary>
        static string[] Editor(params string[] righe) =>
            Accedi(9).Concat(new[] { "menu", "tocca Schede", "cerca 1 ", "tocca 2" }).Concat(righe).ToArray();

        [Fact]
        public void UnNuovoProgrammaSiSalvaNelFormatoDeiGiorni()
        {
            // Choice 0 of control 6 is Massa, and group choice 3 is Pettorali in the sorted list
            // with Multifrequenza added; the exercise picks and 4x6 yield exactly the Giorno text.
            string schermo = Usa(Editor("scegli 6 0", "data 4 01/03/2027", "data 5 31/05/2027", "tocca + Aggiungi giorno", "tocca 8", "scegli 8 3",
                "tocca + Aggiungi Esercizio", "scegli 11 0", "scegli 13 2", "scegli 15 1", "scegli 16 6", "scrivi 17 4x6", "tocca Salva programma"));

            Assert.Contains("[2] riga: 5 | Verdi Luca\n", schermo);
            Assert.Contains("Luca Verdi\nProgramma n°\n1\n", schermo);
            Assert.Contains("[8] Gruppo muscolare: -  { (0) Bicipiti  (1) Gambe  (2) Multifrequenza  (3) Pettorali }", schermo);
            // Empty EserciziTuttiIGiorni shows as two spaces in CONCAT_WS, and Rinnovare starts at
            // 0.
            Assert.Equal("1 2027-03-01 2027-05-31 Massa 1 " + Giorno + "  9 0",
                Sql("SELECT CONCAT_WS(' ',NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Esercizi,EserciziTuttiIGiorni,Istruttore,Rinnovare) FROM Schede"));
            Assert.EndsWith("> tocca Salva programma\n\n==== Crea Nuovo Programma\n[1] cerca Cerca: \n[2] riga scelta: 5 | Verdi Luca\n----\n", schermo);
        }

        [Fact]
        public void GiorniGruppiEdEserciziSiTolgonoERinumerano()
        {
            // Adds three days and deletes day 2 with bin 9; gives day 1 Multifrequenza, adds an
            // exercise, removes it with 22, then removes the group with 9.
            string schermo = Usa(Editor("scegli 6 3", "tocca + Aggiungi giorno", "tocca + Aggiungi giorno", "tocca + Aggiungi giorno", "tocca 9",
                "tocca 8", "scegli 8 2", "tocca 10", "tocca 22", "tocca 9"));
            // Each piece is one step's command and its screen, so passi[^6] is the screen right
            // after the day was deleted.
            string[] passi = schermo.Split("\n> ");

            // The remaining days are renumbered and NumeroSedute follows the count.
            Assert.Contains("NumeroSedute\n2\nGiorno 1\n[7] <immagine trash.png>\n[8] <+ Aggiungi Gruppo Muscolare>\nGiorno 2\n[9] <immagine trash.png>\n[10] <+ Aggiungi Gruppo Muscolare>\n[11] <+ Aggiungi giorno>", passi[^6]);
            // Multifrequenza offers every exercise; recovery defaults to 30.
            Assert.Contains("[11] Esercizio: -  { (0) Panca piana  (1) Squat  (2) Curl }", passi[^3]);
            Assert.Contains("Recupero\n[21] testo: 30\n", passi[^3]);
            // With its exercise gone the group stays locked to Multifrequenza until the group
            // itself is removed.
            Assert.Contains("[8] Gruppo muscolare: Multifrequenza  { (0) Bicipiti  (1) Gambe  (2) Multifrequenza  (3) Pettorali } (disabilitato)\n[9] <immagine trash.png>\n[10] <+ Aggiungi Esercizio>\n", passi[^2]);
            Assert.Contains("Giorno 1\n[7] <immagine trash.png>\n[8] <+ Aggiungi Gruppo Muscolare>\nGiorno 2\n", passi[^1]);
        }

        [Fact]
        public void UnNumeroGiaSalvatoSiSovrascriveDopoConferma()
        {
            Scheda(1, DateTime.Today, DateTime.Today, "$");
            // With two programmes the form proposes 3, which exists under instructor 1; saving
            // asks to overwrite and Ok replaces it with choice 1, Definizione, under instructor 9.
            Scheda(3, DateTime.Today, DateTime.Today, "$", istruttore: "1");

            string schermo = Usa(Editor("scegli 6 1", "tocca Salva programma", "Ok"));

            Assert.Contains("*** Programma già presente nel database. Sovrascrivere?", schermo);
            Assert.Equal("Definizione 9", Sql("SELECT CONCAT_WS(' ',Obiettivo,Istruttore) FROM Schede WHERE NumeroProgramma=3"));
        }

        [Fact]
        public void SenzaObiettivoNonSiSalva()
        {
            // With no earlier programme there is nothing to copy, so no objective is set and
            // nothing is saved.
            string schermo = Usa(Editor("tocca Modifica precedente", "tocca Salva programma"));

            Assert.Contains("*** Errore: Selezionare un obiettivo", schermo);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Schede"));
        }

        [Fact]
        public void LaSecondaPaginaMostraUnaSchedaPerProgramma()
        {
            Scheda(1, DateTime.Today, DateTime.Today, Giorno);
            Scheda(2, DateTime.Today, DateTime.Today, Superset);

            // The page opened by avanti shows programme 1, the first Scorri programme 2, and the
            // second no longer shows programme 2.
            string[] passi = Usa(Editor("avanti", "tocca Scorri", "tocca Scorri")).Split("\n> ");

            Assert.Contains("Panca piana Prona Singola", passi[^3]);
            Assert.Contains("Squat Neutra Doppia", passi[^2]);
            Assert.DoesNotContain("Squat", passi[^1]);
        }

        [Fact]
        public void ModificaPrecedenteRiempieIlModuloDallUltimoProgramma()
        {
            Scheda(1, DateTime.Today, DateTime.Today, Giorno);
            Scheda(2, new DateTime(2027, 1, 4), new DateTime(2027, 2, 5), Giorno + Superset, TuttiIGiorni);

            // The form copies dates and both exercise texts from programme 2, the latest, and
            // saves them as number 3.
            string schermo = Usa(Editor("tocca Modifica precedente", "tocca Salva programma"));

            Assert.Contains("Programma n°\n3\nData Inizio\n[4] data: 04/01/2027\nData Fine\n[5] data: 05/02/2027\n", schermo);
            Assert.Equal(Giorno + Superset + " " + TuttiIGiorni, Sql("SELECT CONCAT_WS(' ',Esercizi,EserciziTuttiIGiorni) FROM Schede WHERE NumeroProgramma=3"));
        }

        [Fact]
        public void UnaSchedaPreimpostataRiempieIlModulo()
        {
            Sql("INSERT INTO SchedePredefinite VALUES ('M','Massa','Principiante',3,1,@a,''),('M','Massa','Intermedio',3,2,@b,'')",
                ("@a", Giorno), ("@b", Superset));

            // The first Carica has no selections and fails; after three choices both presets load,
            // Scorri moves to the second and Seleziona copies it into the editor with its Gambe
            // group.
            string schermo = Usa(Editor("tocca Usa preimpostata", "tocca Carica", "scegli 1 0", "scegli 2 0", "scegli 3 1", "tocca Carica", "tocca Scorri", "tocca Seleziona"));

            Assert.Contains("*** Errore: Selezionare tutti i campi", schermo);
            Assert.Contains("==== Programmi Preimpostati\nMassa Principiante\nGiorno 1\nPettorali\nPanca piana", schermo);
            Assert.Contains("==== Programmi Preimpostati\nMassa Intermedio\nGiorno 1\nGambe\nSquat", schermo);
            Assert.Contains("[8] Gruppo muscolare: Gambe", schermo.Substring(schermo.LastIndexOf("tocca Seleziona")));
        }

        [Fact]
        public void NuovoEsercizioSiAggiungeSoloConUnNome()
        {
            // A name alone suffices; with no group chosen the exercise is stored under Bicipiti.
            string schermo = Usa(Editor("tocca Nuovo esercizio", "tocca Carica esercizio", "scrivi 1 Affondi", "tocca Carica esercizio"));

            Assert.Contains("*** Errore: Il nome non può essere vuoto", schermo);
            Assert.Equal("Bicipiti", Sql("SELECT GruppoMuscolare FROM Esercizi WHERE Nome='Affondi'"));
        }

        [Fact]
        public void GliEserciziArrivanoDaUnFileDiAmministrazione()
        {
            Sql("DELETE FROM Esercizi");
            Tesserato(1, ruolo: "2");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Affondi;Gambe\nPlank\n");
            // A line without ';' stops the import and nothing from the file is kept, not even the
            // valid first line.
            Assert.Contains("*** Errore: Riga senza ';': Plank", Usa(Accedi(1).Concat(new[] { "menu", "tocca Amministrazione", "tocca Esercizi", file }).ToArray()));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Esercizi"));
            // A blank line is tolerated; with the table emptied, only these groups and
            // Multifrequenza appear, sorted.
            File.WriteAllText(file, "Panca inclinata;Pettorali\n\nStacco;Schiena\n");

            Usa(Accedi(1).Concat(new[] { "menu", "tocca Amministrazione", "tocca Esercizi", file }).ToArray());
            // Choice 2 is Schiena, whose only exercise is Stacco.
            string schermo = Usa(Editor("scegli 6 0", "tocca + Aggiungi giorno", "tocca 8", "scegli 8 2", "tocca + Aggiungi Esercizio"));

            Assert.Contains("[8] Gruppo muscolare: -  { (0) Multifrequenza  (1) Pettorali  (2) Schiena }", schermo);
            Assert.Contains("[11] Esercizio: -  { (0) Stacco }", schermo);
        }

        [Fact]
        public void LaSchedaPersonaleMostraLUltimaIniziataEChiedeIlRinnovo()
        {
            Scheda(1, DateTime.Today.AddDays(-60), DateTime.Today.AddDays(-30), Superset);
            Scheda(2, DateTime.Today.AddDays(-30), DateTime.Today.AddDays(3), Giorno, TuttiIGiorni);
            // Programme 2 is the latest already started, since 1 has ended and 3 starts tomorrow;
            // it ends in three days, so renewal is offered and a repeat request is refused.
            Scheda(3, DateTime.Today.AddDays(1), DateTime.Today.AddDays(60), Superset);

            string schermo = Usa(Accedi(5).Concat(new[] { "menu", "tocca Scheda Personale", "tocca Richiedi rinnovo scheda", "tocca Richiedi rinnovo scheda" }).ToArray());

            Assert.Contains("==== Scheda Personale\n[1] <Richiedi rinnovo scheda>\nimmagine: logo_elite.png\nProgramma n°2\nData Inizio\n" + DateTime.Today.AddDays(-30).ToString("dd/MM/yyyy") +
                "\nData Fine\n" + DateTime.Today.AddDays(3).ToString("dd/MM/yyyy") + "\nObiettivo\nMassa\nSedute\n1\nGiorno 1\nPettorali\nPanca piana Prona Singola \nimmagine: sbarra_6.png\n4x6 Rec. 90\"\n" +
                "Tutti i giorni\nBicipiti\nCurl Supina Singola \n3x12 Rec. 60\"\nIstruttore: Ugo Neri\n", schermo);
            Assert.Contains("*** Richiesta inviata", schermo);
            Assert.Contains("*** Error: Hai già richiesto il rinnovo di questa scheda", schermo);
            Assert.Equal(true, Sql("SELECT Rinnovare FROM Schede WHERE NumeroProgramma=2"));
        }

        [Fact]
        public void LontanoDallaFineIlRinnovoNonSiChiede()
        {
            // Thirty days from the end no renewal button appears.
            Scheda(1, DateTime.Today, DateTime.Today.AddDays(30), Giorno);

            Assert.DoesNotContain("Richiedi rinnovo scheda", Usa(Accedi(5).Concat(new[] { "menu", "tocca Scheda Personale" }).ToArray()));
        }

        [Fact]
        public void LeNotificheSiEliminanoOPortanoAlProgramma()
        {
            Scheda(1, DateTime.Today, new DateTime(2027, 1, 31), Giorno);
            Sql("UPDATE Schede SET Rinnovare=1");

            // Instructor 9 lands on Notifiche, where row 1 is the renewal request.
            string elimina = Usa(Accedi(9).Concat(new[] { "tocca 1", "ELIMINA", "Elimina" }).ToArray());
            // Rinnovare is set again so the second session has a request to follow; Vai a opens
            // the editor for Luca with number 2.
            Sql("UPDATE Schede SET Rinnovare=1");
            string vaiA = Usa(Accedi(9).Concat(new[] { "tocca 1", "Vai a" }).ToArray());

            Assert.Contains("==== Notifiche\n[1] riga: Verdi Luca (Tessera n° 5) chiede il rinnovo della scheda che scade il 31/01/2027\n----", elimina);
            Assert.EndsWith("> Elimina\n\n==== Notifiche\n----\n", elimina);
            Assert.Contains("Luca Verdi\nProgramma n°\n2\n", vaiA);
        }

        [Fact]
        public void IlCambioIstruttoreLoVedeIlSuperadminEPortaAllElenco()
        {
            Tesserato(2, ruolo: "1");
            Sql("UPDATE Tesserati SET RichiestaCambioIstruttore=1 WHERE NumeroTessera=5");

            // The instructor sees no instructor-change request; superadmin 2 does, and Vai a opens
            // the member list.
            Assert.Contains("==== Notifiche\n----", Usa(Accedi(9)));
            Assert.Contains("> Vai a\n\n==== Elenco Tesserati", Usa(Accedi(2).Concat(new[] { "tocca 1", "Vai a" }).ToArray()));
            Usa(Accedi(2).Concat(new[] { "tocca 1", "ELIMINA", "Elimina" }).ToArray());
            // Deleting that notification clears the flag.
            Assert.Equal(false, Sql("SELECT RichiestaCambioIstruttore FROM Tesserati WHERE NumeroTessera=5"));
        }
    }
}
