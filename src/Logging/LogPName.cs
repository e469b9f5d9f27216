/*
 * Enumerates ten named members covering request, endpoint, inner-exception, identifier, source and
 * method details.
 */
using Microsoft.Extensions.Logging;
namespace Starter.Core.Logging

{
    public enum LogPName
    {
        DopInfo,
        UrlRequest,
        RequestXGuid,
        DbServiceEndpoint,
        InnerExceptionMessage,
        InnerExceptionType,
        Guid,
        Source,
        DopInfoInt,
        Method,
    }

}
