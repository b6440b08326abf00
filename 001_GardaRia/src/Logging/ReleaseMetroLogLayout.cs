/*
 * Formats a log entry as a multi-line block with CRLF line breaks. Header lines give the time,
 * level, thread and logger. Then come the message, any exception and the session environment as
 * JSON, separated by dashed rules.
 */
using System;
using System.Text;
using MetroLog;
using MetroLog.Layouts;

namespace GardaRia.Logging
{
    public class ReleaseMetroLogLayout : Layout
    {
        public override string GetFormattedString(LogWriteContext context, LogEventInfo info)
        {
            var builder = new StringBuilder();
            builder.Append("\r\nDate/time: ");
            // Shares the single-line layout's format, so times read alike in both layouts.
            builder.Append(info.TimeStamp.LocalDateTime.ToString(SinglelineMetroLogLayout.DateTimeFormatter));
            builder.Append("\r\nLevel: ");
            builder.Append(info.Level.ToString().ToUpper());
            builder.Append("\r\nThread: ");
            builder.Append(Environment.CurrentManagedThreadId);
            builder.Append("\r\nLogger: ");
            builder.Append(info.Logger);
            builder.Append("\r\n------------------------\r\n");
            builder.Append(info.Message);
            if (info.Exception != null)
            {
                builder.Append("\r\n------------------------\r\n");
                // Appending the exception object writes its ToString text, including the stack
                // trace.
                builder.Append(info.Exception);
            }

            builder.Append("\r\n------------------------\r\n");
            builder.Append("Session: ");
            builder.Append(context.Environment.ToJson());
            return builder.ToString();
        }
    }
}
