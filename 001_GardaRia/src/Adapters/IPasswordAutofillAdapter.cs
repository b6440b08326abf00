/*
 * Exposes a single Commit call that takes no arguments and returns nothing.
 */
namespace GardaRia.Adapters
{
    public interface IPasswordAutofillAdapter
    {
        void Commit();
    }
}
