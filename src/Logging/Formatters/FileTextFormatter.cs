/*
 * Formats each Serilog event as one text line. The line holds the time and three-letter level in
 * brackets, the rendered message, then the values of a fixed set of properties, each passed
 * through UrlRegexHelper.CleanDomains.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Serilog.Events;
using Serilog.Formatting;
using Starter.Core.Helpers;

namespace Starter.Core.Logging.Formatters;

public class FileTextFormatter : ITextFormatter {
    private readonly Dictionary<LogEventLevel, string> _upperCaseLevelMap = new() {
        { LogEventLevel.Verbose, "VRB" },
        { LogEventLevel.Debug, "DBG" },
        { LogEventLevel.Information, "INF" },
        { LogEventLevel.Warning, "WRN" },
        { LogEventLevel.Error, "ERR" },
        { LogEventLevel.Fatal, "FTL" }
    };

    private readonly string[] _propsForWrite = [
        nameof(LogPName.UrlRequest),
        nameof(LogPName.Source),
        nameof(LogPName.DopInfo),
        nameof(LogPName.DopInfoInt),
        nameof(LogPName.Method),
        nameof(LogPName.InnerExceptionMessage),
    ];

    public void Format(LogEvent logEvent, TextWriter output) {
        // Example: an Information event at 14:05:09 with UrlRequest set produces [14:05:09 INF],
        // the message, a space and the cleaned URL.
        var sb = new StringBuilder();

        sb.Append('[');
        sb.Append(logEvent.Timestamp.ToString("HH:mm:ss"));
        sb.Append(' ');
        sb.Append(_upperCaseLevelMap[logEvent.Level]);
        sb.Append("] ");

        sb.Append(logEvent.RenderMessage());

        foreach (var prop in logEvent.Properties) {
            // Property names are matched case-insensitively against the list; all other properties
            // are left out of the file output.
            if (_propsForWrite.Contains(prop.Key, StringComparer.InvariantCultureIgnoreCase) is false)
                continue;
            if (IsString(prop.Value, out string? value)) {
                sb.Append(' ');
                sb.Append(UrlRegexHelper.CleanDomains(value));
            }
        }

        output.WriteLine(sb.ToString());
    }

    private bool IsString(LogEventPropertyValue value, [NotNullWhen(true)] out string? text) {
        text = null;
        if (value == null) return false;

        // Scalar strings render inside double quotes, which Trim strips. Blank results return
        // false, so no stray space is written.
        text = value.ToString().Trim('"');

        return string.IsNullOrWhiteSpace(text) is false;
    }
}
