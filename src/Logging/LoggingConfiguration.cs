/*
 * Holds settings for whether logging must go to a file, and which file.
 */
namespace Starter.Core.Logging;

public class LoggingConfiguration
{
    public bool ForceFileLogging { get; set; }

    public string? LogFilePath { get; set; }
}
