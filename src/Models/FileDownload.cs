namespace Starter.Core.Models;

/// <summary>
/// Pairs a remote path with its local destination and the size the download is expected to have.
/// </summary>
public class FileDownload(string remotePath, string localPath, long size)
{
    /// <summary>
    /// Gets the path to the remote resource on server.
    /// </summary>
    public string RemotePath { get; } = remotePath;

    /// <summary>
    /// Gets the path to the local resource.
    /// </summary>
    public string LocalPath { get; } = localPath;

    /// <summary>
    /// Gets the size of the resource.
    /// </summary>
    public long ExpectedSize { get; } = size;
}
