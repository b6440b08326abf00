/*
 * Produces byte buffers by rotating a seed buffer that is filled with random bytes once, at
 * construction. Each call yields a new arrangement of the same bytes without generating fresh
 * random data.
 */
using System;

namespace GardaRia.Adapters.Diagnostic
{
    public sealed class RandomBufferGenerator : IBufferGenerator
    {
        private const int ByteBufferSize = 10240;

        private readonly byte[] _seedBuffer;

        public RandomBufferGenerator() : this(ByteBufferSize)
        {
        }

        private readonly Random _random = new Random();

        public RandomBufferGenerator(int maxBufferSize)
        {
            _seedBuffer = new byte[maxBufferSize];
            _random.NextBytes(_seedBuffer);
        }

        public byte[] GenerateBufferFromSeed() => GenerateBufferFromSeed(_seedBuffer.Length);

        /// <summary>
        /// The seed tail from a random index goes to the front and the head goes to the back. For
        /// example, size 4 with index 1 gives seed[1..3] followed by seed[0]. A size larger than
        /// the seed length throws.
        /// </summary>
        public byte[] GenerateBufferFromSeed(int size)
        {
            var seedSourceIdx = _random.Next(0, size);
            var buffer = new byte[size];
            Buffer.BlockCopy(_seedBuffer, seedSourceIdx, buffer, 0, size - seedSourceIdx);
            Buffer.BlockCopy(_seedBuffer, 0, buffer, size - seedSourceIdx, seedSourceIdx);
            return buffer;
        }
    }
}
