namespace GardaRia.Models
{
    /// <summary>
    /// The only value of a type that stands for "no data", as in ApiClientResponse&lt;Unit&gt;.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Default = default(Unit);
    }
}
