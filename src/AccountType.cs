/*
 * Defines the account roles as named enum values, from creator to tesserato.
 */
using Xamarin.Forms;

namespace ZenbeRo
{
    public enum AccountType
    {
        creator,
        superadmin,
        admin,
        receptionist,
        istruttore,
        tesserato
    }
}
