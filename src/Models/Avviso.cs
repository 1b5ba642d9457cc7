/*
 * Carries two settable string values, Titolo and Descrizione, with no validation.
 */
namespace ZenbeRo.Models
{
    public class Avviso
    {
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
    }
}
