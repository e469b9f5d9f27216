using Starter.Core.Models;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IDownloader
{
    /// <summary>
    /// Reports the size of each block written as it arrives.
    /// </summary>
    Task Download(FileDownload fileDownload, Action<long> bytesReceived);
}
