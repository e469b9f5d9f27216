/*
 * States whether an update is needed and which dependencies to fetch. TotalSize is summed once
 * when the payload is built: sizes 100 and 250 give 350, and an empty list gives 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Starter.Core.Models;

public sealed class UpdatePayload
{
    public UpdatePayload(bool needUpdate, IReadOnlyList<Dependency> filesToDownload)
    {
        NeedUpdate = needUpdate;
        FilesToDownload = filesToDownload;
        TotalSize = FilesToDownload.Sum(f => f.Size);
    }

    public bool NeedUpdate { get; }

    public IReadOnlyList<Dependency> FilesToDownload { get; }

    public double TotalSize { get; }
}
