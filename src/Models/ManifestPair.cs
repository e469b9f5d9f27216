/*
 * Bundles the deployment manifest with the application manifest it points to; both are required.
 */
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Models;

public sealed class ManifestPair
{
    public required DeploymentManifest DeploymentManifest { get; init; }

    public required ApplicationManifest ApplicationManifest { get; init; }
}
