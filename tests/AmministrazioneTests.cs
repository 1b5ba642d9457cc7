/*
 * Drives the app through scripted input lines and checks both the screen text Usa returns and the
 * rows left in the database. Controls print as bracketed numbers that tocca, scegli and scrivi
 * lines refer to, so every number in an assertion depends on exactly which members each test seeds
 * with Tesserato before logging in.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenbeRo.Tests
{
    // Staff roles, the uploaded images, statistics, notices and services.
    public class AmministrazioneTests : Telefono
    {
        /// <summary>
        /// xUnit builds a fresh instance per test, so member 1, role "2", listed as admin in the
        /// role choice, exists in every test and is the one Admin logs in as.
        /// </summary>
        public AmministrazioneTests()
        {
            Tesserato(1, ruolo: "2", cognome: "Rossi", nome: "Mario");
        }

        static string[] Admin(params string[] righe) => Accedi(1).Concat(righe).ToArray();

        /// <summary>
        /// Roles are stored as strings, and choice index k in the role list saves role k+1: choice
        /// 1 gives "2", choice 3 gives "4".
        /// </summary>
        static string Ruolo(int tessera) => (string)Sql("SELECT Ruolo FROM Tesserati WHERE NumeroTessera=@t", ("@t", tessera));

        [Fact]
        public void LoStaffCambiaRuoloSoloSottoChiLoCambia()
        {
            Tesserato(3, ruolo: "3", cognome: "Gialli", nome: "Sara");
            Tesserato(2, ruolo: "1", cognome: "Bianchi", nome: "Anna");
            Tesserato(5, cognome: "Verdi", nome: "Luca");

            // Mario holds controls 7 to 9, Anna 10 to 12 and Sara 13 to 15. The script saves Sara
            // as superadmin (choice 0), then Sara as admin (choice 1), then Anna as istruttore
            // (choice 3).
            string schermo = Usa(Admin("menu", "tocca Amministrazione", "scegli 13 0", "tocca 14", "scegli 13 1", "tocca 14", "scegli 10 3", "tocca 11"));

            Assert.Contains("Membri Dello Staff\nMario Rossi\n[7] scelta: admin  { (0) superadmin  (1) admin  (2) receptionist  (3) istruttore }\n[8] <Salva>\n[9] <immagine trash.png>\nAnna Bianchi\n[10] scelta: superadmin", schermo);
            Assert.Contains("Sara Gialli\n[13] scelta: receptionist", schermo);
            Assert.DoesNotContain("Luca Verdi", schermo);
            // Counts the message by splitting on it: the first and third saves fail and the middle
            // one succeeds, as the role reads below confirm.
            Assert.Equal(2, schermo.Split("*** Errore: Privilegi insufficienti").Length - 1);
            Assert.Equal("2", Ruolo(3));
            Assert.Equal("1", Ruolo(2));
        }

        [Fact]
        public void IlCestinoRendeTesseratoEToglieLeSueAllieveESchede()
        {
            Tesserato(4, ruolo: "4", cognome: "Neri", nome: "Ugo");
            Tesserato(5, istruttore: 4);
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Istruttore) VALUES (5,1,'2026-01-01','2026-02-01','Massa',3,'4')");

            // Control 9 is Mario's own bin and is refused. Ugo's bin is 12: the first attempt is
            // answered Ok then Annulla, the second Ok twice.
            string schermo = Usa(Admin("menu", "tocca Amministrazione", "tocca 9", "tocca 12", "Ok", "Annulla", "tocca 12", "Ok", "Ok"));

            Assert.Contains("*** Errore: Privilegi insufficienti", schermo);
            Assert.Equal("5", Ruolo(4));
            Assert.Equal(DBNull.Value, Sql("SELECT Istruttore FROM Tesserati WHERE NumeroTessera=5"));
            Assert.Equal(DBNull.Value, Sql("SELECT Istruttore FROM Schede"));
            // The staff list ends at Mario's bin, so Ugo is gone once his role is 5.
            Assert.EndsWith("[9] <immagine trash.png>\n----\n", schermo);
        }

        [Fact]
        public void AggiungiStaffPromuoveUnTesserato()
        {
            Tesserato(5, cognome: "Verdi", nome: "Luca");
            Sql("UPDATE Tesserati SET ImmagineProfilo=X'0102' WHERE NumeroTessera=5");

            // Row 2 is Luca, found by surname prefix, and 3 shows his two-byte profile image.
            // After Promuovi he joins the staff list with no role, so choice 3 saved with 11 gives
            // role "4".
            string schermo = Usa(Admin("menu", "tocca Amministrazione", "tocca Aggiungi staff", "cerca 1 Ver", "tocca 2", "tocca 3", "tocca Chiudi", "tocca Promuovi",
                "scegli 10 3", "tocca 11"));

            Assert.Contains("[2] riga: 5 | Verdi Luca\n", schermo);
            Assert.Contains("> tocca 3\n\n==== Amministrazione\nimmagine: 2 byte\n[1] <Chiudi>", schermo);
            Assert.Contains("Luca Verdi\n[10] scelta: -  {", schermo);
            Assert.Equal("4", Ruolo(5));
        }

        [Theory]
        [InlineData("Promozione", "Promozioni", "Promozioni", "Promozione", "Promozione In Corso")]
        [InlineData("Calendario", "Calendario", "Calendari", "Calendario", "Calendario Di Apertura")]
        [InlineData("Norme Igieniche", "Norme Igienico Sanitarie", "Immagini", "NormeIgieniche", "Norme Igienico Sanitarie")]
        public void LeImmaginiCaricateSiVedonoNelleLoroPagine(string voce, string menu, string tabella, string nome, string titolo)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 9, 8, 7, 6 });

            // Four known bytes let the blob be compared exactly and its size checked on the page;
            // the file path is typed as the line right after the menu entry.
            string schermo = Usa(Admin("menu", "tocca Amministrazione", "tocca " + voce, file, "menu", "tocca " + menu));

            // Each image goes to its own table under Nome; the hygiene image sits in Immagini as
            // NormeIgieniche.
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, Sql("SELECT Immagine FROM " + tabella + " WHERE Nome=@n", ("@n", nome)));
            Assert.EndsWith("==== " + titolo + "\nimmagine: 4 byte\n----\n", schermo);
        }

        [Fact]
        public void LeStatisticheContanoAllieviESchedeDelloStaff()
        {
            Tesserato(4, ruolo: "4", cognome: "Neri", nome: "Ugo");
            Tesserato(5, istruttore: 4);
            Tesserato(6, istruttore: 4);
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute,Istruttore) VALUES (5,1,'2026-01-01','2026-02-01','Massa',3,'4'),(5,2,'2026-02-01','2026-03-01','Massa',3,'1')");

            string schermo = Usa(Admin("menu", "tocca Amministrazione", "tocca Statistiche"));

            // After the name come the members whose Istruttore is that staff member and the
            // programmes they wrote: Mario has none and one, Ugo has members 5 and 6 and one.
            Assert.Contains("[1] riga: Rossi Mario | 0 | 1\n[2] riga: Neri Ugo | 2 | 1\n", schermo);
        }

        [Fact]
        public void GliAvvisiSiAggiungonoESiEliminano()
        {
            Sql("INSERT INTO Avvisi VALUES ('Orari','Aperti fino alle 22')");

            // Deleting with nothing selected fails; the first Carica has only a title and fails;
            // back on the list Natale is row 3, which is selected and deleted with Ok.
            string schermo = Usa(Admin("menu", "tocca Avvisi", "tocca Elimina avviso", "tocca Aggiungi Avviso", "scrivi 1 Natale", "tocca Carica",
                "scrivi 2 Chiusi il 25", "tocca Carica", "indietro", "tocca 3", "tocca Elimina avviso", "Ok"));

            Assert.Contains("*** Errore: Selezionare un elemento dalla lista", schermo);
            Assert.Contains("*** Errore: Il campo non può essere vuoto", schermo);
            Assert.Contains("> indietro\n\n==== Bacheca Avvisi\n[1] <Aggiungi Avviso>\n[2] riga: Orari | Aperti fino alle 22\n[3] riga: Natale | Chiusi il 25\n[4] <Elimina avviso>", schermo);
            Assert.Contains("*** Elimina avviso: Eliminare Natale?", schermo);
            Assert.Equal("Orari", Sql("SELECT GROUP_CONCAT(Nome) FROM Avvisi"));
        }

        [Fact]
        public void IlTesseratoLeggeGliAvvisiSenzaModificarli()
        {
            Tesserato(5);
            Sql("INSERT INTO Avvisi VALUES ('Orari','Aperti fino alle 22')");

            string schermo = Usa(Accedi(5).Concat(new[] { "menu", "tocca Avvisi" }).ToArray());

            // A plain member gets the rows without add or delete controls.
            Assert.EndsWith("==== Bacheca Avvisi\n[1] riga: Orari | Aperti fino alle 22\n----\n", schermo);
        }

        [Fact]
        public void IServiziSiLeggonoAggiungonoModificanoEdEliminano()
        {
            Tesserato(5);
            Sql("INSERT INTO Servizi VALUES ('Sauna','Sauna finlandese')");

            string utente = Usa(Accedi(5).Concat(new[] { "menu", "tocca Servizi", "tocca 1" }).ToArray());
            // Sauna is row 2 and Piscina row 5, each followed by Modifica and Elimina; 3 edits
            // Sauna through a form prefilled with its values and 7 deletes Piscina.
            string admin = Usa(Admin("menu", "tocca Servizi", "tocca Aggiungi Servizio", "scrivi 1 Piscina", "scrivi 2 Vasca da 25 m", "tocca Carica", "indietro",
                "tocca 3", "tocca Modifica", "scrivi 2 Sauna e bagno turco", "tocca Carica", "indietro", "tocca 7", "Ok"));

            Assert.Contains("==== Servizi Offerti\n[1] riga: Sauna\n----", utente);
            Assert.Contains("*** Sauna: Sauna finlandese", utente);
            Assert.Contains("[2] riga: Sauna\n    [3] <Modifica>\n    [4] <Elimina>\n[5] riga: Piscina\n    [6] <Modifica>\n    [7] <Elimina>", admin);
            Assert.Contains("[1] Titolo nuovo servizio: Sauna\n[2] Descrizione nuovo servizio: Sauna finlandese", admin);
            Assert.Contains("*** Elimina servizio: Eliminare Piscina?", admin);
            Assert.Equal("Sauna Sauna e bagno turco", Sql("SELECT GROUP_CONCAT(CONCAT_WS(' ',Nome,Descrizione)) FROM Servizi"));
        }
    }
}
