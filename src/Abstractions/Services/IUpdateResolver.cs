/*
 * Declares a single asynchronous operation that returns a ManifestPair.
 */
using System.Threading.Tasks;
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Services;

public interface IUpdateResolver
{
    Task<ManifestPair> FetchManifests();
}
