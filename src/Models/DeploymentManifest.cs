/*
 * Top-level manifest with version, Publiher, product, the path to the application manifest, and
 * the deployment path.
 */
namespace Starter.Core.Models;

public class DeploymentManifest
{
    public string? Version { get; set; }

    public string? Publiher { get; set; }

    public string? Product { get; set; }

    public string? ApplicationManifestPath { get; set; }

    public string? DeploymentPath { get; set; }
}
