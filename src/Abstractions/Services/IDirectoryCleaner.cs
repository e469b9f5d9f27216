/*
 * Deletes old files in relation to an application manifest.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Services;

public interface IDirectoryCleaner
{
    void DeleteOldFiles(ApplicationManifest applicationManifest);
}
