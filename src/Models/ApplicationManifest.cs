/*
 * Lists the application's dependencies and, separately, the starter's own dependencies; both
 * default to empty lists.
 */
using System.Collections.Generic;

namespace Starter.Core.Models;

public class ApplicationManifest
{
    public IReadOnlyList<Dependency> Dependencies { get; set; } = [];

    public IReadOnlyList<Dependency> StarterDependencies { get; set; } = [];
}
