/*
 * Serilog enricher that stamps each event with the executing assembly's version, the configured
 * assembly name and a GUID made once per enricher instance. When an event carries an exception, it
 * also adds the exception's type and its trimmed stack trace.
 */
using Serilog.Core;
using Serilog.Events;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Logging.Enrichers;

public sealed class ClientPropertiesEnricher : ILogEventEnricher {
    private IReadOnlyList<LogEventProperty> DefaultProperties { get; }

    public ClientPropertiesEnricher(ISettingsProvider settingsProvider) {
        var version = System.Reflection
            .Assembly
            .GetExecutingAssembly()
            .GetName()
            .Version?.ToString();

        // The GUID is created once here, so every event passing through this instance shares the
        // same session value.
        var sessionGuid = Guid.NewGuid().ToString("D");

        DefaultProperties = new[]{
            new LogEventProperty("AppVersion", new ScalarValue(version)),
            new LogEventProperty("AssemblyName", new ScalarValue(settingsProvider.AssemblyName)),
            new LogEventProperty("SessionGuid", new ScalarValue(sessionGuid))
        };
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) {
        foreach (var property in DefaultProperties) {
            // AddPropertyIfAbsent lets a property already set on the event take precedence over
            // these defaults.
            logEvent.AddPropertyIfAbsent(property);
        }

        var exception = logEvent.Exception;

        if (exception is not null) {
            logEvent.AddPropertyIfAbsent(
                new LogEventProperty("ExceptionType", new ScalarValue(exception.GetType()))
            );
            logEvent.AddPropertyIfAbsent(
                new LogEventProperty("ExceptionTrace", new ScalarValue(exception.StackTrace?.Trim()))
            );
        }
    }
}
