using System;

namespace GardaRia.Networking
{
    /// <summary>
    /// Progress of one resource download; TotalBytesExpected is 0 when the size is unknown.
    /// </summary>
    public class ResourceDownloadingOperationArgs : EventArgs
    {
        public ResourceDownloadingOperationArgs(Guid resourceGuid, long bytesReceived, long totalBytesExpected)
        {
            ResourceGuid = resourceGuid;
            BytesReceived = bytesReceived;
            TotalBytesExpected = totalBytesExpected;
        }

        public Guid ResourceGuid { get; }

        public long BytesReceived { get; }

        public long TotalBytesExpected { get; }

        /// <summary>
        /// From 0 to 1; 0 while the size is unknown.
        /// </summary>
        public double CalculateProgress() => TotalBytesExpected > 0 ? Math.Min(1d, (double)BytesReceived / TotalBytesExpected) : 0d;

        /// <summary>
        /// For example "Downloading 12KB of 40KB", or "Downloading 12KB" while the size is unknown.
        /// </summary>
        public string GenerateProgressDescription() => TotalBytesExpected > 0
            ? $"Downloading {FormatBytes(BytesReceived)} of {FormatBytes(TotalBytesExpected)}"
            : $"Downloading {FormatBytes(BytesReceived)}";

        internal static string FormatBytes(long bytes) =>
            bytes < 1024 ? $"{bytes}B"
            : bytes < 1024 * 1024 ? $"{bytes / 1024}KB"
            : $"{bytes / (1024d * 1024):0.#}MB";
    }
}
