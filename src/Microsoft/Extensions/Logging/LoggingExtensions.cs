/*
 * Adds two ILogger extensions that write one error or one information entry inside a logging
 * scope. The scope holds the extra parameters, keyed by the string form of each LogPName value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starter.Core.Logging;

namespace Microsoft.Extensions.Logging;

public static class LoggingExtensions
{
    public static void ReportError(this ILogger logger, Exception exception, params KeyValuePair<LogPName, object>[] dopParams)
    {
        using (logger.BeginScope(LogParamsToDictionary(dopParams)))
        {
            logger.LogError(exception: exception, message: exception.Message);
        }
    }

    public static void ReportMessage(this ILogger logger, string message, params KeyValuePair<LogPName, object>[] dopParams)
    {
        using (logger.BeginScope(LogParamsToDictionary(dopParams)))
        {
            logger.LogInformation(message: message);
        }
    }

    private static Dictionary<string, object> LogParamsToDictionary(params KeyValuePair<LogPName, object>[] logParams)
    {
        // ToDictionary throws ArgumentException on a repeated key, so passing the same LogPName
        // twice fails before anything is logged.
        return logParams.ToDictionary(k => k.Key.ToString(), v => v.Value);
    }
}
