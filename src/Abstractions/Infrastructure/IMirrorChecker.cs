/*
 * Fetches a mirror's statistics from a URL, or null when none are read.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IMirrorChecker
{
    Task<MirrorStatContract?> GetMirrorStat(string url);
}
