/*
 * Holds one member's account record as plain settable properties, with no behavior of its own.
 */
using System;

namespace ZenbeRo.MenuItems.Views
{
    public class Tesserato
    {
        public int NumeroTessera { get; set; } 
        public string Cognome { get; set; } 
        public string Nome { get; set; } 
        public string Email { get; set; } 
        public string Password { get; set; } 
        public DateTime DataNascita { get; set; } 
        public string CodiceFiscale { get; set; } 
        public string Telefono { get; set; } 
        public AccountType Ruolo { get; set; } 
        public string Istruttore { get; set; } 
        public byte[] ImmagineProfilo { get; set; } 
        public bool RichiestaCambioIstruttore { get; set; } 
        public DateTime ScadenzaAbbonamento { get; set; } 

        /// <summary>
        /// These three name properties have internal setters, so only code in this assembly can
        /// assign them; nothing here builds them from Nome, Cognome or Istruttore.
        /// </summary>
        public string NomeCompleto { get; internal set; }
        public string NomeCompletoInverso { get; internal set; }
        public string NomeCompletoIstruttore { get; internal set; }

    }
}
