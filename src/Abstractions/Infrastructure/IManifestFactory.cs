/*
 * Builds deployment and application manifests from a source, or returns null.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IManifestFactory
{
    DeploymentManifest? CreateDeploymentManifest(string source);

    ApplicationManifest? CreateApplicationManifest(string source, string pathPrefix);
}
