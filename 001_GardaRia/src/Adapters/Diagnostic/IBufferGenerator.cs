/*
 * Declares one parameterless method that yields a byte array.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IBufferGenerator
    {
        byte[] GenerateBufferFromSeed();
    }
}
