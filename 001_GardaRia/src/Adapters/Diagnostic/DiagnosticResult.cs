/*
 * Immutable outcome of one diagnostic check. IsOk and IsFailed are independent flags, so a result
 * can be neither passed nor failed; the manual push check uses that combination for its neutral
 * state.
 */
using System;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public sealed class DiagnosticResult
    {
        public static DiagnosticResult Passed() => new DiagnosticResult(true, false, "Passed");
        public static DiagnosticResult Passed(string message) => new DiagnosticResult(true, false, message);
        public static DiagnosticResult Error(string message) => new DiagnosticResult(false, true, message);

        public bool IsOk { get; }

        public bool IsFailed { get; }

        public string Message { get; }

        public DiagnosticResult(bool isOk, bool isFailed, string message)
        {
            IsOk = isOk;
            IsFailed = isFailed;
            // A null message throws ArgumentNullException.
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }
    }
}
