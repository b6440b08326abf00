/*
 * Write-only badge count; the interface has no getter.
 */
namespace GardaRia.Adapters
{
    public interface IBadgeAdapter
    {
        int Badge { set; }
    }
}
