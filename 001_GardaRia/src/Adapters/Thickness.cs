/*
 * A value-type bundle of four mutable edge values of any type T.
 */
namespace GardaRia.Adapters
{
    public struct Thickness<T>
    {
        public T Left;
        public T Top;
        public T Right;
        public T Bottom;
    }
}
