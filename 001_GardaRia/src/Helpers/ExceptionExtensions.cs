/*
 * Classifies exceptions as full-disk I/O errors, judged by a message starting with "Disk full", or
 * as task cancellations.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace GardaRia.Helpers
{
    public static class ExceptionExtensions
    {
        public static bool IsDiskFull(this Exception self)
        {
            if (self is IOException ioException &&
                ioException.Message.StartsWith("Disk full", StringComparison.InvariantCulture))
            {
                return true;
            }

            return false;
        }

        public static bool IsTaskCancellation(this Exception self)
        {
            if (self is OperationCanceledException)
                return true;
            if (self is TaskCanceledException)
                return true;
            // A TimeoutException counts only when its inner exception is a TaskCanceledException;
            // any other timeout returns false.
            if (self is TimeoutException && self.InnerException is TaskCanceledException)
                return true;

            return false;
        }
    }
}
