/*
 * Declares a contract with one parameterless registration method, Registra.
 */
namespace ZenbeRo.Models
{
   public interface IRegistrationAzureHub
    {
        void Registra();
    }
}
