/*
 * Calls LoginPage.Login directly and inspects the static State and tesserato it fills.
 */
using System;
using Xunit;

namespace ZenbeRo.Tests
{
    public class LoginTests : Telefono
    {
        [Fact]
        public void UnTesseratoRegistratoAccedeEUnaPasswordSbagliataNo()
        {
            Tesserato(42, ruolo: "4", password: "giusta", istruttore: 7, scadenza: new DateTime(2031, 5, 6));

            // State is static and outlives earlier calls, so it is cleared before each login; a
            // failed login leaves it empty.
            LoginPage.State = "";
            LoginPage.Login("42", "giusta");
            Assert.Equal("Accesso completato", LoginPage.State);
            Assert.Equal(AccountType.istruttore, LoginPage.tesserato.Ruolo);
            Assert.Equal("7", LoginPage.tesserato.Istruttore);
            Assert.Equal(new DateTime(2031, 5, 6), LoginPage.tesserato.ScadenzaAbbonamento);

            LoginPage.State = "";
            LoginPage.Login("42", "sbagliata");
            Assert.Equal("", LoginPage.State);
        }
    }
}
