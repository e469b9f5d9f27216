/*
 * Runs delegates so that their exceptions are handled rather than propagated.
 */
namespace Starter.Core.Abstractions.Services;

public interface IErrorManager
{
    void Guard(Action action);

    T Guard<T>(Func<T> func, Func<Exception, T> onException);
}
