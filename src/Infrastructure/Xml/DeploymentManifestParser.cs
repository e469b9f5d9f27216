/*
 * Reads an XML deployment manifest into a DeploymentManifest, filling only the fields it finds.
 * Version, publisher and product come from root child elements matched by local name regardless of
 * namespace. The dependency element is looked up only in the asm.v2 namespace; it supplies the
 * application manifest path, and the deployment folder is derived from that path.
 */
using System.Linq;
using System.Xml.Linq;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure.Xml;

internal static class DeploymentManifestParser
{
    public static DeploymentManifest FromXml(string xml)
    {
        var deploymentManifest = new DeploymentManifest();
        var doc = XDocument.Parse(xml);

        if (doc.Root == null)
        {
            return deploymentManifest;
        }

        // Only direct children of the root are searched, and the first matching element wins.
        var xElements = doc.Root.Elements().ToList();
        var identity = xElements.FirstOrDefault(e => e.Name.LocalName == "assemblyIdentity");

        var versionAttribute = identity?.Attributes().FirstOrDefault(a => a.Name.LocalName == "version");
        if (versionAttribute is not null)
        {
            deploymentManifest.Version = versionAttribute.Value;
        }

        var desc = xElements.FirstOrDefault(e => e.Name.LocalName == "description");
        if (desc is not null)
        {
            foreach (var attribute in desc.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "publisher":
                        deploymentManifest.Publiher = attribute.Value;
                        break;
                    case "product":
                        deploymentManifest.Product = attribute.Value;
                        break;
                }
            }
        }

        var dependency = doc.Root.Element("{urn:schemas-microsoft-com:asm.v2}dependency");
        if (dependency is not null)
        {
            var dependentAssemblyInfo = DependencyParser.DependentAssembly(dependency, string.Empty);
            deploymentManifest.ApplicationManifestPath = dependentAssemblyInfo.RelativePath;

            // DeploymentPath stays unset when the dependency yields no relative path.
            if (dependentAssemblyInfo.RelativePath is not null)
            {
                deploymentManifest.DeploymentPath = ExtractDeploymentPath(dependentAssemblyInfo.RelativePath);
            }
        }

        return deploymentManifest;
    }

    private static string ExtractDeploymentPath(string manifestPath)
    {
        // Drops the last backslash-separated segment: app\1.0\app.manifest gives app\1.0, and a
        // path without a backslash gives an empty string.
        var parts = manifestPath.Split('\\');
        return parts.Take(parts.Length - 1).Aggregate(string.Empty, (res, part) =>
        {
            res += (string.IsNullOrEmpty(res) ? string.Empty : @"\") + part;
            return res;
        });
    }
}
