using System;

namespace GardaRia.Networking
{
    /// <summary>
    /// Progress of one resource upload.
    /// </summary>
    public class ResourceUploadingOperationArgs : EventArgs
    {
        public ResourceUploadingOperationArgs(long bytesSent, long totalBytesExpected)
        {
            BytesSent = bytesSent;
            TotalBytesExpected = totalBytesExpected;
        }

        public long BytesSent { get; }

        public long TotalBytesExpected { get; }

        /// <summary>
        /// From 0 to 1; 0 while the size is unknown.
        /// </summary>
        public double CalculateProgress() => TotalBytesExpected > 0 ? Math.Min(1d, (double)BytesSent / TotalBytesExpected) : 0d;
    }
}
