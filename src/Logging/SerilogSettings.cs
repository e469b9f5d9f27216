/*
 * Configures Serilog to accept every level from Verbose and enrich events with the client
 * properties. Console output is always on. An asynchronous file sink and an asynchronous
 * ElasticSink each sit behind a condition checked for every event.
 */
using System.Text;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;


using Starter.Core.Logging.Enrichers;
using Starter.Core.Logging.Formatters;
using Starter.Core.Logging.Sinks;

namespace Starter.Core.Logging;

public sealed class SerilogSettings : ILoggerSettings {
    private readonly ElasticSink _elasticSink;
    private readonly ClientPropertiesEnricher _propertiesEnricher;

    /// <summary>
    /// File output needs a log path and is used while the remote sink has no host, or at all times
    /// when ForceFileLogging is set. For example, once InitHost runs, file writing stops unless it
    /// is forced.
    /// </summary>
    private bool NeedWriteToFile
        => !string.IsNullOrEmpty(_logFilePath) && (!_elasticSink.IsInited || _forceFileLogging);

    private readonly bool _forceFileLogging;
    private readonly string? _logFilePath;

    public SerilogSettings(ElasticSink elasticSink, ClientPropertiesEnricher clientPropertiesEnricher,
        IOptions<LoggingConfiguration> options) {
        _propertiesEnricher = clientPropertiesEnricher;
        _elasticSink = elasticSink;
        _forceFileLogging = options.Value.ForceFileLogging;
        _logFilePath = options.Value.LogFilePath;
    }

    public void Configure(LoggerConfiguration loggerConfiguration) {
        loggerConfiguration
            .MinimumLevel.Verbose()
            .Enrich.With(_propertiesEnricher)
            .WriteTo.Console()
            .WriteTo.Conditional(_ => NeedWriteToFile, config => {
                config.Async(cfg => {
                    cfg.File(new FileTextFormatter(), _logFilePath!, encoding: Encoding.UTF8);
                });
            })
            .WriteTo.Conditional(_ => _elasticSink.IsInited, config => {
                config.Async(cfg => { cfg.Sink(_elasticSink); });
            });
    }
}
