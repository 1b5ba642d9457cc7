/*
 * Plain data holder pairing a service title with its description.
 */
namespace ZenbeRo.Models
{
    public class Servizio
    {
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
    }
}
