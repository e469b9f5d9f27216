/*
 * Shields callers from exceptions. Both overloads run the delegate and log any exception it
 * throws. The void form then simply returns, while the generic form returns the fallback that
 * onException builds from the exception.
 */
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Services;

/// <summary>
/// Runs a delegate and logs, rather than rethrows, what it throws.
/// </summary>
internal sealed class ErrorManager : IErrorManager
{
    private readonly ILogger<ErrorManager> _logger;

    public ErrorManager(ILogger<ErrorManager> logger)
    {
        _logger = logger;
    }

    public void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            _logger.ReportError(e);
        }
    }

    public T Guard<T>(Func<T> func, Func<Exception, T> onException)
    {
        try
        {
            return func();
        }
        catch (Exception e)
        {
            _logger.ReportError(e);
            // An exception thrown by onException itself is not caught here.
            return onException(e);
        }
    }
}
