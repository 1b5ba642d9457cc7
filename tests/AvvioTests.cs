/*
 * Types the login fields by hand from a cold start, so the very first screen is captured, and
 * checks where an admin lands and the messages for wrong or missing credentials.
 */
using Xunit;

namespace ZenbeRo.Tests
{
    public class AvvioTests : Telefono
    {
        [Fact]
        public void LAvvioMostraIlLoginEUnAdminEntraNelleNotifiche()
        {
            Tesserato(1, ruolo: "2", password: "segreta", cognome: "Bianchi", nome: "Anna");

            string schermo = Usa(new[] { "scrivi 1 1", "scrivi 2 segreta", "tocca Login", "menu" });

            Assert.StartsWith("\n==== Palestra Demo", schermo.Replace("\r", ""));
            Assert.Contains("==== Notifiche", schermo);
            Assert.Contains("Carichiamo!\nAnna Bianchi", schermo);
        }

        [Fact]
        public void DatiSbagliatiOCampiVuotiSonoRifiutati()
        {
            Tesserato(1, password: "segreta");

            Assert.Contains("I dati non sono corretti. Riprovare", Usa(Accedi(1, "altra")));
            // Only the card number is filled before Login.
            Assert.Contains("Inserire tuti i campi", Usa("scrivi 1 1", "tocca Login"));
        }
    }
}
