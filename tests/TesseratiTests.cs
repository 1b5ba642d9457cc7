/*
 * Drives the gym app's member screens through scripted touch, write and search commands and checks
 * both the text each screen prints and the rows left in the Tesserati, Schede and Immagini tables.
 * Each test builds a command list, usually prefixed by the login lines from Admin or Accedi, and
 * passes it to Usa, which returns the whole screen transcript. Assertions then match fragments of
 * that transcript and read single values back through Sql. Test data is seeded with Tesserato
 * before the script runs, so the order is always: seed, run the script, then assert.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenbeRo.Tests
{
    // Registration, the members' list, the member's edit page and new members for instructors.
    public class TesseratiTests : Telefono
    {
        /// <summary>
        /// Logs in as member 1, whom the constructor seeds with role "2". The remaining lines are
        /// appended after the login, so every script here begins with "menu".
        /// </summary>
        static string[] Admin(params string[] righe) => Accedi(1).Concat(righe).ToArray();

        /// <summary>
        /// xUnit builds a new instance for each test, so member 1 is re-seeded before every test,
        /// and that is why the count checks below expect exactly one row.
        /// </summary>
        public TesseratiTests()
        {
            Tesserato(1, ruolo: "2", cognome: "Rossi", nome: "Mario");
        }

        [Fact]
        public void LaRegistrazioneInserisceIlTesseratoESvuotaIlModulo()
        {
            string schermo = Usa(Admin("menu", "tocca Registrazione", "scrivi 1 Neri", "scrivi 2 Anna", "scrivi 3 77", "scrivi 4 nrenna90a41h501x",
                "scrivi 5 01/02/1990", "tocca 9", "tocca REGISTRA"));

            // Each screen prints field [10] once. Splitting on its label gives one fragment per
            // screen plus the text before the first, so [^2] is the screen that follows "tocca 9",
            // where the generated password appears, and not the form cleared after REGISTRA. This
            // relies on the password being at least 8 characters long.
            string password = schermo.Split("[10] : ")[^2].Substring(0, 8);
            // The stored value must differ from the shown password, so the password is not saved
            // as typed, yet the login on the next line still succeeds with it.
            Assert.NotEqual(password, Sql("SELECT Password FROM Tesserati WHERE NumeroTessera=77"));
            Assert.Contains("==== Prenota un allenamento", Usa(Accedi(77, password)));
            // The tax code is saved in upper case, and a registered member gets role 5.
            Assert.Equal("Neri Anna NRENNA90A41H501X 5", Sql("SELECT CONCAT_WS(' ',Cognome,Nome,CodiceFiscale,Ruolo) FROM Tesserati WHERE NumeroTessera=77"));
            Assert.Equal(new DateTime(1990, 2, 1), Sql("SELECT DataNascita FROM Tesserati WHERE NumeroTessera=77"));
            // Field 6 was left empty, so the expiry falls back to today.
            Assert.Equal(DateTime.Today, Sql("SELECT ScadenzaAbbonamento FROM Tesserati WHERE NumeroTessera=77"));
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM Tesserati t JOIN Immagini i ON i.Nome='ImmagineProfiloPredefinita' AND t.ImmagineProfilo=i.Immagine WHERE NumeroTessera=77"));
            // Only the text before the last "[7] Email" is checked, so the assertion covers the
            // first six fields of the final, emptied form.
            Assert.EndsWith("[1] Cognome*: \n[2] Nome*: \n[3] Tessera*: \n[4] Codice Fiscale*: \n[5] Data di nascita*: \n[6] Scadenza abbonamento: \n", schermo.Substring(0, schermo.LastIndexOf("[7] Email")));
        }

        [Theory]
        [InlineData("scrivi 3 78", "I campi Nome, Cognome, Tessera, Codice Fiscale, Data di nascita e Password sono obbligatori")]
        [InlineData("scrivi 3 7a", "Il numero di tessera deve essere composto da soli numeri")]
        [InlineData("scrivi 3 99999999999", "Il numero di tessera deve essere composto da soli numeri")]
        [InlineData("scrivi 3 1", "Numero di tessera già registrato")]
        public void LaRegistrazioneRifiutaDatiMancantiOSbagliati(string tessera, string avviso)
        {
            // In the "78" case the password step is replaced by an email. A free card number then
            // fails only because the password is missing.
            bool senzaPassword = tessera.EndsWith("78");

            string schermo = Usa(Admin("menu", "tocca Registrazione", "scrivi 1 Neri", "scrivi 2 Anna", tessera, "scrivi 4 CF", "scrivi 5 01/02/1990",
                senzaPassword ? "scrivi 7 a@b.it" : "tocca 9", "tocca REGISTRA"));

            Assert.Contains("*** Errore: " + avviso, schermo);
            // The single row left is member 1, so no rejected registration is saved. 99999999999
            // is all digits, yet it gets the same message as "7a".
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM Tesserati"));
        }

        [Fact]
        public void LElencoCercaITesseratiConIlLoroIstruttore()
        {
            Tesserato(5, cognome: "Verdi", nome: "Luca", istruttore: 1);
            Tesserato(3, ruolo: "3", cognome: "Gialli", nome: "Sara");
            // Card 99 matches no member, so row 8 prints without the trailing instructor column.
            Tesserato(8, cognome: "Bruni", istruttore: 99); // an instructor no longer on the staff

            string tutti = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 "));
            string perNome = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Luc"));

            // Rows come out as 1, 5, 8. Member 3, whose role is "3", is not listed, and Bruni
            // shows the seeded default first name.
            Assert.Contains("[2] riga: 1 | Rossi Mario | 15/03/1990\n[3] riga: 5 | Verdi Luca | 15/03/1990 | Rossi Mario\n[4] riga: 8 | Bruni Mario | 15/03/1990\n[5] <immagine", tutti);
            Assert.Contains("[2] riga: 5 | Verdi Luca | 15/03/1990 | Rossi Mario\n[3] <immagine", perNome);
        }

        [Fact]
        public void LImmagineDelTesseratoScelto()
        {
            Tesserato(5, cognome: "Verdi");
            Sql("UPDATE Tesserati SET ImmagineProfilo=X'010203' WHERE NumeroTessera=5");

            // Trace: "tocca 2" before any search selects nothing. The empty search lists rows 1
            // and 5 as items [2] and [3], which puts the image at [4]. Member 5 is opened and
            // closed first, then member 1.
            string schermo = Usa(Admin("menu", "tocca Elenco Tesserati", "tocca 2", "cerca 1 ", "tocca 3", "tocca 4", "tocca Chiudi", "tocca 2", "tocca 4"));

            Assert.Contains("*** Selezionare un elemento dalla lista", schermo);
            // A stored blob is described by its size, 3 bytes here, while member 1 shows the
            // default image's file name.
            Assert.Contains("> tocca 4\n\n==== Elenco Tesserati\nimmagine: 3 byte\n[1] <Chiudi>", schermo);
            Assert.Contains("> tocca 4\n\n==== Elenco Tesserati\nimmagine: immagine_profilo_predefinita.png\n[1] <Chiudi>", schermo);
        }

        [Fact]
        public void PrenotaApreLaPrenotazioneDelTesserato()
        {
            Tesserato(5, cognome: "Verdi", scadenza: new DateTime(2031, 1, 2));

            // "Prenota" opens the booking screen for the selected member, not for the logged-in
            // one, as the expiry 02/01/2031 shows.
            string schermo = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Verdi", "tocca 2", "tocca Prenota"));

            Assert.Contains("==== Prenota un allenamento", schermo);
            Assert.Contains("Il tuo abbonamento scade in data: 02/01/2031", schermo);
        }

        [Fact]
        public void EliminaChiedeDueVolteEToglieTesseratoESchede()
        {
            Tesserato(5, cognome: "Verdi");
            // The trigger makes every delete fail with a MySQL SIGNAL, which surfaces as error
            // 1644. The finally block drops it so the second script can delete.
            Sql("CREATE TRIGGER NonEliminare BEFORE DELETE ON Tesserati FOR EACH ROW SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT='bloccato'");
            try
            {
                string fallita = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Verdi", "tocca 2", "tocca Elimina", "Ok", "Ok"));
                Assert.Contains("*** Errore: Error 1644. bloccato", fallita);
                Assert.DoesNotContain("Eliminazione completata", fallita);
                // After the failure the row is still "riga scelta", so the selection survives the
                // error.
                Assert.EndsWith("[2] riga scelta: 5 | Verdi Mario | 15/03/1990\n[3] <immagine immagine_profilo_predefinita.png>\n[4] <Modifica Tesserato>\n[5] <Prenota>\n[6] <Elimina>\n----\n", fallita);
            }
            finally { Sql("DROP TRIGGER NonEliminare"); }
            // The training card for member 5 lets the test check that deleting a member also
            // removes their Schede rows.
            Sql("INSERT INTO Schede (NumeroTessera,NumeroProgramma,DataInizio,DataFine,Obiettivo,NumeroSedute) VALUES (5,1,'2026-01-01','2026-02-01','Massa',3)");

            // Trace: deleting with nothing selected fails. Row 1 (role "2") is refused as staff.
            // Row 5 then needs two confirmations, and "Annulla" on the second one cancels. The
            // retry with "Ok", "Ok" deletes.
            string schermo = Usa(Admin("menu", "tocca Elenco Tesserati", "tocca Elimina", "cerca 1 ", "tocca 2", "tocca Elimina",
                "tocca 3", "tocca Elimina", "Ok", "Annulla", "tocca Elimina", "Ok", "Ok"));

            Assert.Contains("*** Errore: Selezionare un elemento dalla lista", schermo);
            Assert.Contains("*** Errore: Prima di eliminare un membro dello staff bisogna rimuoverlo tramite il menu Amministrazione", schermo);
            Assert.Contains("*** Eliminazione completata", schermo);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Tesserati WHERE NumeroTessera=5") ?? 0L);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Schede"));
            // After deletion the list reloads with only row 1 and no selection.
            Assert.EndsWith("[2] riga: 1 | Rossi Mario | 15/03/1990\n[3] <immagine immagine_profilo_predefinita.png>\n[4] <Modifica Tesserato>\n[5] <Prenota>\n[6] <Elimina>\n----\n", schermo);
        }

        [Fact]
        public void IlReceptionistNonVedeElimina()
        {
            Tesserato(3, ruolo: "3");

            Assert.DoesNotContain("<Elimina>", Usa(Accedi(3).Concat(new[] { "menu", "tocca Elenco Tesserati" }).ToArray()));
        }

        [Fact]
        public void ModificaTesseratoSalvaIDatiEToglieLIstruttore()
        {
            Tesserato(5, cognome: "Verdi", nome: "Luca", istruttore: 1);
            Sql("UPDATE Tesserati SET RichiestaCambioIstruttore=1, ImmagineProfilo=X'01' WHERE NumeroTessera=5");

            // "scegli 10 1" picks option (1), the blank entry, which clears the instructor. The
            // second "Modifica" saves again from the same form, this time under card 55.
            string schermo = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Verdi", "tocca 2", "tocca Modifica Tesserato",
                "tocca Visualizza password", "Ok", "scrivi 2 Bianchi", "scrivi 4 55", "scrivi 7 31/12/2030", "scrivi 9 3331234567", "scegli 10 1", "tocca Modifica",
                "scrivi 2 Neri", "tocca Modifica"));

            Assert.Contains("[2] Cognome*: Verdi\n[3] Nome*: Luca\n[4] Tessera*: 5\n[5] Codice Fiscale*: RSSMRA90C15H501X\n[6] Data di nascita*: 15/03/1990", schermo);
            Assert.Contains("[10] scelta: Rossi Mario  { (0) Rossi Mario  (1)  }", schermo);
            // Even after "Visualizza password" is confirmed, field 12 is not filled with "pw".
            Assert.DoesNotContain("[12] : pw\n", schermo);
            Assert.Contains("*** Modificato", schermo);
            Assert.Contains("==== Prenota un allenamento", Usa(Accedi(55)));
            Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Neri", "tocca 2", "tocca Modifica Tesserato", "tocca Visualizza password", "Ok", "scrivi 12 nuova", "tocca Modifica"));
            Assert.Contains("==== Prenota un allenamento", Usa(Accedi(55, "nuova")));
            // Saving resets RichiestaCambioIstruttore from 1 to 0.
            Assert.Equal("Neri 3331234567 0", Sql("SELECT CONCAT_WS(' ',Cognome,Telefono,RichiestaCambioIstruttore) FROM Tesserati WHERE NumeroTessera=55"));
            Assert.Equal(new DateTime(2030, 12, 31), Sql("SELECT ScadenzaAbbonamento FROM Tesserati WHERE NumeroTessera=55"));
            Assert.Equal(DBNull.Value, Sql("SELECT Istruttore FROM Tesserati WHERE NumeroTessera=55"));
        }

        [Theory]
        [InlineData("scrivi 3  ", "I campi Nome, Cognome, Tessera, Codice Fiscale, Data di nascita e Password sono obbligatori")]
        [InlineData("scrivi 4 5x", "Il numero di tessera deve essere composto da soli numeri")]
        [InlineData("scrivi 4 1", "Numero di tessera già registrato")]
        public void ModificaTesseratoRifiutaDatiSbagliati(string modifica, string avviso)
        {
            Tesserato(5, cognome: "Verdi");
            Sql("UPDATE Tesserati SET ImmagineProfilo=X'01' WHERE NumeroTessera=5");

            string schermo = Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Verdi", "tocca 2", "tocca Modifica Tesserato", modifica, "tocca Modifica"));

            Assert.Contains("*** Errore: " + avviso, schermo);
            Assert.Equal("Verdi", Sql("SELECT Cognome FROM Tesserati WHERE NumeroTessera=5"));
        }

        [Fact]
        public void ModificaFotoSalvaLImmagineDelTesserato()
        {
            Tesserato(5, cognome: "Verdi");
            Sql("UPDATE Tesserati SET ImmagineProfilo=X'01' WHERE NumeroTessera=5");
            // The three-byte temp file is entered as the path after "Modifica Foto", and "Salva"
            // stores its bytes unchanged.
            string foto = Path.GetTempFileName();
            File.WriteAllBytes(foto, new byte[] { 7, 8, 9 });

            Usa(Admin("menu", "tocca Elenco Tesserati", "cerca 1 Verdi", "tocca 2", "tocca Modifica Tesserato", "tocca Modifica Foto", foto, "tocca Salva"));

            Assert.Equal(new byte[] { 7, 8, 9 }, Sql("SELECT ImmagineProfilo FROM Tesserati WHERE NumeroTessera=5"));
        }

        [Fact]
        public void LIstruttorePrendeInCaricoUnNuovoTesserato()
        {
            Tesserato(9, ruolo: "4");
            Tesserato(6, cognome: "Blu", nome: "Ada");

            // Member 9 logs in with role "4", searches the new members for "Bl", selects Blu and
            // confirms.
            string schermo = Usa(Accedi(9).Concat(new[] { "menu", "tocca Nuovi tesserati", "cerca 1 Bl", "tocca 2", "Ok" }).ToArray());

            Assert.Contains("[2] riga: 6 | Blu Ada", schermo);
            Assert.Contains("*** Procedere?: Confermi di prendere in carica Ada Blu?", schermo);
            // After confirming, the list reloads with the search text kept and no rows, because
            // member 6 now has instructor 9.
            Assert.EndsWith("> Ok\n\n==== Nuovi Tesserati\n[1] cerca Cerca: Bl\n Tessera\n Nome\n----\n", schermo);
            Assert.Equal("9", Sql("SELECT Istruttore FROM Tesserati WHERE NumeroTessera=6"));
        }
    }
}
