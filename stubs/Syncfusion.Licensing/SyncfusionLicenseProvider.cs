// Stand-in for the Syncfusion.Licensing package, which no registry here serves. It keeps the key
// the app registers and validates none: the stand-in controls run as unlicensed ones do, and say
// so once.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static string chiave;
        static bool avvisato;

        public static void RegisterLicense(string licenseKey)
        {
            chiave = licenseKey;
        }

        // Called by every stand-in control when it is built.
        public static bool ValidateLicense()
        {
            if (!avvisato)
            {
                avvisato = true;
                Console.WriteLine("Licenza Syncfusion non valida: i controlli funzionano senza licenza");
            }
            return false;
        }
    }
}
